/*
 * Supplies known outgoing SMTP settings per email domain: host names, port numbers and SSL flags
 * in three dictionaries. The constructor fills them, and no other method of this class writes to
 * them. Callers test a domain with DoesDomainKeyExist, then fetch the three arrays with the same
 * key and read them by position. For "aol.com", position 1 is "smtp.aim.com" on port 587 with SSL
 * true.
 */
using System.Collections.Generic;

namespace EmailAccountDataNamespace
{
    public class KnownSMTPData
    {
        #region Declarations
        private Dictionary<string, string[]> m_oSMTPHostDict;
        private Dictionary<string, int[]> m_oSMTPPortNumDict;
        private Dictionary<string, bool[]> m_oSMTPUseSSLDict;
        #endregion

        #region Constructor
        /// <summary>
        /// Each initializer creates a new dictionary, and every host key also gets port and SSL
        /// entries. The getters therefore find all three for any domain that DoesDomainKeyExist
        /// accepts.
        /// </summary>
        public KnownSMTPData()
        {
            InitializeHostDictionaryWithKnownData();
            InitializePortDictionaryWithKnownData();
            InitializeSSLDictionaryWithKnownData();
        }
        #endregion

        #region Initialization Methods
        private void InitializeHostDictionaryWithKnownData()
        {
            m_oSMTPHostDict = new Dictionary<string, string[]>();

            // Obrefen SMTP hosts
            m_oSMTPHostDict.Add("corp.example", new string[] { "mail.corp.example" });

            // External Host Providers
            m_oSMTPHostDict.Add("aol.com", new string[] { "smtp.aol.com", "smtp.aim.com" });
            m_oSMTPHostDict.Add("gmail.com", new string[] { "smtp.gmail.com" });
            m_oSMTPHostDict.Add("hotmail.com", new string[] { "smtp.live.com" });
            m_oSMTPHostDict.Add("live.com", new string[] { "smtp.live.com" });
            m_oSMTPHostDict.Add("msn.com", new string[] { "smtp.live.com" });
            m_oSMTPHostDict.Add("yahoo.com", new string[] { "smtp.mail.yahoo.com", "smtp.mail.yahoo.co.uk", "plus.smtp.mail.yahoo.com" });
        }

        private void InitializePortDictionaryWithKnownData()
        {
            m_oSMTPPortNumDict = new Dictionary<string, int[]>();

            // Obrefen internal ports
            m_oSMTPPortNumDict.Add("corp.example", new int[] { 25 });

            // External Host Providers
            m_oSMTPPortNumDict.Add("aol.com", new int[] { 587, 587 });
            m_oSMTPPortNumDict.Add("gmail.com", new int[] { 587 });
            m_oSMTPPortNumDict.Add("hotmail.com", new int[] { 587 });
            m_oSMTPPortNumDict.Add("live.com", new int[] { 587 });
            m_oSMTPPortNumDict.Add("msn.com", new int[] { 587 });
            // Three entries to match the three hosts listed for this key. This key uses 465, where
            // the other external keys use 587.
            m_oSMTPPortNumDict.Add("yahoo.com", new int[] { 465, 465, 465 });
        }

        /// <summary>
        /// The only false flag belongs to "corp.example", whose port is 25. Every other key holds
        /// true at every position.
        /// </summary>
        private void InitializeSSLDictionaryWithKnownData()
        {
            m_oSMTPUseSSLDict = new Dictionary<string, bool[]>();

            // SMTP on port 25 does not use SSL for Obrefen server
            m_oSMTPUseSSLDict.Add("corp.example", new bool[] { false });

            // External Host Providers
            m_oSMTPUseSSLDict.Add("aol.com", new bool[] { true, true });
            m_oSMTPUseSSLDict.Add("gmail.com", new bool[] { true });
            m_oSMTPUseSSLDict.Add("hotmail.com", new bool[] { true });
            m_oSMTPUseSSLDict.Add("live.com", new bool[] { true });
            m_oSMTPUseSSLDict.Add("msn.com", new bool[] { true });
            m_oSMTPUseSSLDict.Add("yahoo.com", new bool[] { true, true, true });
        }
        #endregion

        #region Check Dictionary
        /// <summary>
        /// Checks only the host table, with an exact, case-sensitive match. Null input throws
        /// ArgumentNullException.
        /// </summary>
        public bool DoesDomainKeyExist(string sDomain)
        {
            return m_oSMTPHostDict.ContainsKey(sDomain);
        }
        #endregion

        #region Getters
        /// <summary>
        /// Unknown domains throw KeyNotFoundException. The stored array is returned rather than a
        /// copy, so edits to it persist in the table.
        /// </summary>
        public string[] GetKnownSMTPHost(string sDomain)
        {
            return m_oSMTPHostDict[sDomain];
        }

        public int[] GetKnownSMTPPort(string sDomain)
        {
            return m_oSMTPPortNumDict[sDomain];
        }

        public bool[] GetKnownSMTPSSL(string sDomain)
        {
            return m_oSMTPUseSSLDict[sDomain];
        }
        #endregion
    }
}
