using System;
using Microsoft.Win32;

namespace JobCountManagerNamespace
{
    /// <summary>
    /// Keeps the count in one DWORD value under a subkey of HKEY_CURRENT_USER, so it is per user
    /// and persists across process restarts.
    /// </summary>
    public class JobCountManager
    {
        private static string AGENT_BUSY_PRINTING_KEY = "AgentBusyPrinting";

        private RegistryKey m_oRegKey;
        private string      m_sRegKeyName;
        private object m_RefCounterLock = new object();

        public JobCountManager(string SubKeyToOpen)
        {
            m_sRegKeyName = SubKeyToOpen;
        }


        public void IncrementJobCount()
        {

            int iCount;

            // The lock covers the whole read, change and write of m_oRegKey and the stored count
            // within this instance. Other instances or processes sharing the subkey are not
            // covered by it.
            lock (m_RefCounterLock)
            {
                iCount = 0;
                try
                {
                    m_oRegKey = Registry.CurrentUser.OpenSubKey(m_sRegKeyName, true);

                    if (m_oRegKey == null)
                    {
                        //Since the registry key does not exist we  
                        //need to create it with read/write privs.
                        m_oRegKey = Registry.CurrentUser.CreateSubKey(m_sRegKeyName,
                            RegistryKeyPermissionCheck.ReadWriteSubTree);
                    }

                    // Get the current value
                    iCount = this.GetInt32RegistryValue(AGENT_BUSY_PRINTING_KEY);
                    // The -1 from a missing value restarts the count at 0, so the first increment
                    // stores 1.
                    if (iCount == -1) //No value exists in the registry value yet
                        iCount = 0;

                    // Increment the count
                    iCount++;

                    //Save the new incremented value back to the registry
                    this.SetInt32RegistryValue(AGENT_BUSY_PRINTING_KEY, iCount);

                    //Clean up
                    m_oRegKey.Flush();
                    // The key is closed on success only. If an exception is thrown above, the
                    // handle stays in m_oRegKey until the next call reassigns it.
                    if (Type.GetType("Mono.Runtime") == null) m_oRegKey.Close(); // on Mono, closing it empties the settings' own handle to the key
                }
                catch (Exception exReg)
                {
                    exReg.HelpLink=""; 
                }
            }
        }

        public void DecrementJobCount()
        {
            int iCount;

            lock (m_RefCounterLock)
            {
                iCount = 0;
                
                try
                {
                    m_oRegKey = Registry.CurrentUser.OpenSubKey(m_sRegKeyName, true);

                    if (m_oRegKey == null)
                    {
                        //Since the registry key does not exist we  
                        //need to create it with read/write privs.
                        m_oRegKey = Registry.CurrentUser.CreateSubKey(m_sRegKeyName,
                            RegistryKeyPermissionCheck.ReadWriteSubTree);
                    }

                    // Get the current value
                    iCount = this.GetInt32RegistryValue(AGENT_BUSY_PRINTING_KEY);
                    if (iCount == -1) //No value exists in the registry value yet
                        iCount = 0;

                    // Decrement the count
                    if (iCount > 0)
                        iCount--;

                    //Save the new decremented value back to the registry
                    this.SetInt32RegistryValue(AGENT_BUSY_PRINTING_KEY, iCount);

                    //Clean up
                    m_oRegKey.Flush();
                    if (Type.GetType("Mono.Runtime") == null) m_oRegKey.Close();
                }
                catch (Exception exReg)
                {
                    exReg.HelpLink="";
                }
            }
        }

        public bool NoJobsPending() { 
            lock (m_RefCounterLock)
            {
                int iCount = 0;
                try
                {
                    // The key is opened read-only and never created here, so a missing key reads
                    // as zero jobs.
                    m_oRegKey = Registry.CurrentUser.OpenSubKey(m_sRegKeyName, false);

                    if (m_oRegKey != null)
                    {
                        // Get the current value
                        iCount = this.GetInt32RegistryValue(AGENT_BUSY_PRINTING_KEY);
                        if (iCount == -1) //No value exists in the registry value yet
                            iCount = 0;
                        if (Type.GetType("Mono.Runtime") == null) m_oRegKey.Close();
                    }
                }
                catch (Exception exReg)
                {
                    exReg.HelpLink="";
                }

                // Any nonzero count means pending. A negative value written from outside also
                // counts as pending, since only zero reports idle.
                if (iCount == 0)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Wraps the GetValue method of a RegistryKey object to provide an
        /// Integer return value.
        /// </summary>
        /// <param name="RegFieldName">Name of the Integer registry attribute.</param>
        /// <returns>Integer value of the named registry attribute.</returns>
        /// <remarks>The function will return -1 if the registry does not have a registry entry </remarks>
        public int GetInt32RegistryValue(string RegFieldName)
        {
            Int32 iError = 0;
            // With no open key the method returns 0, not -1, so callers cannot tell "no key" from
            // a zero count.
            if (null != m_oRegKey)
            {
                try
                {
                    // A missing value makes GetValue return null, and the cast then throws, so the
                    // catch maps "not set" to -1. A stored value of another kind also lands on -1.
                    iError = (Int32)m_oRegKey.GetValue(RegFieldName);
                }
                catch (Exception exReg)
                {
                    exReg.HelpLink="";
                    return -1;
                }
            }
            return iError;
        }

        /// <summary>
        /// Wraps the SetValue method of a RegistryKey object to store an
        /// Integer value as a DWORD.
        /// </summary>
        /// <param name="RegFieldName">Name of the Integer registry attribute.</param>
        /// <param name="value">Integer value to store.</param>
        public void SetInt32RegistryValue(string RegFieldName, Int32 value)
        {
            if (m_oRegKey != null)
            {
                try
                {
                    m_oRegKey.SetValue(RegFieldName, value, RegistryValueKind.DWord);
                    m_oRegKey.Flush();
                }
                catch (Exception exReg)
                {
                    throw exReg;
                }
            }
        }

    }
}
