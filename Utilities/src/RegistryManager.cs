/*
 * Keeps one writable key under HKEY_CURRENT_USER open for typed reads and writes: the constructor
 * opens or creates it, the get, set and delete methods use it, and Close flushes and releases it.
 * If both opening and creating fail, the key field stays null and every later call does nothing,
 * so getters return their starting defaults. The string and integer getters log read errors and
 * return null or -1, while the Boolean getter, the setters and delete log and rethrow. Each setter
 * flushes right after its write.
 */
using System;


using System.Web;





using System.Security;

using Microsoft.Win32;


using System.Security.Principal;

using System.Security.AccessControl;



///////////////////////////////////////////////////////

// RegistryManager

// The class that contains the methods to access the registry

//////////////////////////////////////////////////////

namespace Utilities
{
    public class RegistryManager {
		
		/// <summary>
		/// Null only when the constructor could neither open nor create the key; every method
		/// checks it before touching the registry.
		/// </summary>
		private RegistryKey m_oRegKey;
        private UtilitiesManager m_oUtilitiesManager;

        public RegistryManager(string SubKeyToOpen, UtilitiesManager utilities)
        {
            m_oUtilitiesManager = utilities;

            m_oUtilitiesManager.DebugLogMessage("RegistryManager::RegistryManager(): Entered");
			
			try
			{
                // The second argument asks for write access, which the setters and
                // DeleteRegistryValue need on this same handle.
                m_oRegKey = Registry.CurrentUser.OpenSubKey(SubKeyToOpen, true);


                if (m_oRegKey == null)
				{
                    m_oUtilitiesManager.DebugLogMessage("RegistryManager::RegistryManager(): Failed to open key HKCU\\{0}, try to create it", SubKeyToOpen);

                    // CreateSubKey also creates any missing intermediate keys along the path.
                    m_oRegKey = Registry.CurrentUser.CreateSubKey(SubKeyToOpen, RegistryKeyPermissionCheck.ReadWriteSubTree);
				}

			}
			catch (Exception e) {
                m_oUtilitiesManager.DebugLogMessage("RegistryManager::RegistryManager(): Exception: {0}", e.ToString());

				// Forces the null state so later calls become no-ops instead of using a half-set
				// handle.
				m_oRegKey=null;
			}
        m_oUtilitiesManager.DebugLogMessage("RegistryManager::RegistryManager(): Exiting");
		}

        /// <summary>
        /// The finalizer does nothing, so the key is released only through Close.
        /// </summary>
        ~RegistryManager()
        {
        }

		public void Close() {
            m_oUtilitiesManager.DebugLogMessage("RegistryManager::Close(): Entering");
			if (m_oRegKey!=null) {
				// Flush runs before Close so pending writes reach the registry before the handle
				// goes away.
				m_oRegKey.Flush();
				m_oRegKey.Close();
			}
            m_oUtilitiesManager.DebugLogMessage("RegistryManager::Close(): Exiting");
		}

		public string GetStringRegistryValue( string RegFieldName) {
			// Returns "" when the key is unavailable, but null when the key exists and the value
			// is missing.
			string	regString="";

			if (m_oRegKey!=null) {
				try{
					regString=(string )m_oRegKey.GetValue(RegFieldName);
				}
				catch (Exception e){
                    m_oUtilitiesManager.DebugLogMessage("RegistryManager::GetStringRegistryValue(): Exception: {0}", e.ToString());
					e.HelpLink="";
					return null;
				}
			}

			return (regString);
		}

		public bool GetBooleanRegistryValue( string RegFieldName) {
			bool BoolRegVal = false;

			string stringvar = "";

			if (m_oRegKey!=null) {
				try{
					// A value stored as anything but a string makes this cast throw, and the
					// exception goes to the caller after logging.
					stringvar = (string)m_oRegKey.GetValue(RegFieldName);

					// A missing value makes stringvar null and reads as false, as does any text
					// other than exactly "True".
					if ("True".Equals(stringvar))
					{
						BoolRegVal = true;
					}
					else
					{
						BoolRegVal = false;
					}
				}

				catch (Exception e){
                    m_oUtilitiesManager.DebugLogMessage("RegistryManager::GetBooleanRegistryValue(): Exception: {0}", e.ToString());
					throw e;
				}
			}

			return (BoolRegVal);
		}

		public Int32 GetInt32RegistryValue(string RegFieldName){
			Int32	dwordRegVal=0;

			if (m_oRegKey!=null) {
				try{
					// A missing value makes GetValue return null, and unboxing null throws, as
					// does a non-DWORD value, so both return -1, the same as a stored -1.
					dwordRegVal=(Int32 )m_oRegKey.GetValue(RegFieldName);
				}
				catch (Exception e){
                    m_oUtilitiesManager.DebugLogMessage("RegistryManager::GetInt32RegistryValue(): Exception: {0}", e.ToString());
					e.HelpLink="";
					return -1;
				}
			}

			return (dwordRegVal);
		}

		public Int64 GetLongRegistryValue(string RegFieldName){
			Int64	dwordRegVal=0;

			if (m_oRegKey!=null) {
				try{
					// The value must be a QWORD; a DWORD comes back boxed as Int32 and will not
					// unbox to Int64, so it also yields -1.
					dwordRegVal=(Int64)m_oRegKey.GetValue(RegFieldName);
				}
				catch (Exception e){
                    m_oUtilitiesManager.DebugLogMessage("RegistryManager::GetInt32RegistryValue(): Exception: {0}", e.ToString());
					e.HelpLink="";
					return -1;
				}
			}

			return (dwordRegVal);
		}

		public void SetStringRegistryValue( string RegFieldName, string value) {
			if (m_oRegKey!=null) {
				try{
					m_oRegKey.SetValue(RegFieldName, value, RegistryValueKind.String);
					m_oRegKey.Flush();
				}
                catch (Exception e)
                {
                    m_oUtilitiesManager.DebugLogMessage("RegistryManager::SetStringRegistryValue(): Exception: {0}", e.ToString());
					throw e;
				}

			}

			return;
		}

		public void SetBooleanRegistryValue( string RegFieldName, bool value) {
			if (m_oRegKey!=null) {
				try{
					// bool.ToString writes "True" or "False", and only "True" reads back as true
					// in GetBooleanRegistryValue.
					m_oRegKey.SetValue(RegFieldName, value.ToString(), RegistryValueKind.String);
					m_oRegKey.Flush();
				}
                catch (Exception e)
                {
                    m_oUtilitiesManager.DebugLogMessage("RegistryManager::SetBooleanRegistryValue(): Exception: {0}", e.ToString());
					throw e;
				}


			}

			return;
		}


		public void SetInt32RegistryValue(string RegFieldName,Int32 value) {
			if (m_oRegKey!=null) {
				try{
					m_oRegKey.SetValue(RegFieldName, value, RegistryValueKind.DWord);
					m_oRegKey.Flush();
				}
                catch (Exception e)
                {
                    m_oUtilitiesManager.DebugLogMessage("RegistryManager::SetInt32RegistryValue(): Exception: {0}", e.ToString());
					throw e;
				}
			}

			return;
		}

		public void SetLongRegistryValue(string RegFieldName,Int64 value) {
			if (m_oRegKey!=null) {
				try{
					m_oRegKey.SetValue(RegFieldName, value, RegistryValueKind.QWord);
					m_oRegKey.Flush();
				}
                catch (Exception e)
                {
                    m_oUtilitiesManager.DebugLogMessage("RegistryManager::SetInt32RegistryValue(): Exception: {0}", e.ToString());
					throw e;
				}
			}

			return;
		}

		public void SetUInt32RegistryValue(string RegFieldName,UInt32 value) {
			if (m_oRegKey!=null) {
				try{
					// The unchecked cast keeps the bit pattern, so 4294967295 is stored as DWORD
					// 0xFFFFFFFF and reads back through GetInt32RegistryValue as -1.
					m_oRegKey.SetValue(RegFieldName, unchecked((Int32)value), RegistryValueKind.DWord);
					m_oRegKey.Flush();
				}
                catch (Exception e)
                {
                    m_oUtilitiesManager.DebugLogMessage("RegistryManager::SetUInt32RegistryValue(): Exception: {0}", e.ToString());
					throw e;
				}
			}

			return;
		}

		public void DeleteRegistryValue(string RegFieldName) {

			if (m_oRegKey!=null) {

				try{
					// Passing false means deleting a value that does not exist raises no
					// exception.
					m_oRegKey.DeleteValue(RegFieldName, false);
				}
                catch (Exception e)
                {
                    m_oUtilitiesManager.DebugLogMessage("RegistryManager::DeleteRegistryValue(): Exception: {0}", e.ToString());
					throw e;
				}
			}

			return;
		}
	}


}
