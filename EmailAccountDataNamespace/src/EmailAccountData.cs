/*
 * Holds one mail account's address, password, port and SSL flag as a serializable value object.
 * Each field has a paired Get and Set method, and neither validates nor transforms the value it
 * stores.
 */
using System;
namespace EmailAccountDataNamespace
{
    [Serializable]
    public class EmailAccountData
    {
        #region Declarations
        private string m_sEmailAddress;
        private string m_sEmailPassword;
        private int m_iIncomingPort; // Only relevant for incoming connections.
        private bool m_bUsesSSL; // Only relevant for incoming connections.
        #endregion

        #region Constructor
        /// <summary>
        /// Starts every field at an empty or zero value, so the getters return empty strings rather
        /// than null until a setter or the other constructor supplies something else.
        /// </summary>
        public EmailAccountData()
        {
            this.m_sEmailAddress = "";
            this.m_sEmailPassword = "";
            this.m_iIncomingPort = 0;
            this.m_bUsesSSL = false;
        }


        /// <summary>
        /// Stores the arguments exactly as given, with no checks: a null address, a negative port
        /// or a port above 65535 is kept as is.
        /// </summary>
        public EmailAccountData(string sEmailAddress, string sEmailPassword, int iPortNumber, bool bUsesSSL)
        {
            this.m_sEmailAddress = sEmailAddress;
            this.m_sEmailPassword = sEmailPassword;
            this.m_iIncomingPort = iPortNumber;
            this.m_bUsesSSL = bUsesSSL;
        }
        #endregion

        #region Getters
        public string GetEmailAddress()
        {
            return m_sEmailAddress;
        }

        public string GetEmailPassword()
        {
            return m_sEmailPassword;
        }

        /// <summary>
        /// Reads the incoming-port field, which SetPortNumber and both constructors write.
        /// </summary>
        public int GetPortNumber()
        {
            return m_iIncomingPort;
        }

        public bool GetUsesSSL()
        {
            return m_bUsesSSL;
        }
        #endregion

        #region Setters
        public void SetEmailAddress(string sEmailAddress)
        {
            m_sEmailAddress = sEmailAddress;
        }

        public void SetEmailPassword(string sEmailPassword)
        {
            m_sEmailPassword = sEmailPassword;
        }

        public void SetPortNumber(int iPortNumber)
        {
            m_iIncomingPort = iPortNumber;
        }

        public void SetUsesSSL(bool bUsesSSL)
        {
            m_bUsesSSL = bUsesSSL;
        }
        #endregion
    }
}
