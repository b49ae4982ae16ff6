/*
 * Maps an email domain to its known POP3 servers, ports and SSL flags, using three dictionaries
 * that the constructor fills with the same domain keys. A lookup calls DoesDomainKeyExist first,
 * then the three getters with that domain. Each domain's three arrays have equal length and are
 * read by position: for "yahoo.com", position 2 gives "plus.pop.mail.yahoo.com" with port 995 and
 * SSL true.
 */
using System.Collections.Generic;

namespace EmailAccountDataNamespace
{
    public class KnownPOP3Data
    {
        #region Declarations
        private Dictionary<string, string[]> m_oPOP3HostDict;
        private Dictionary<string, int[]> m_oPOP3PortNumDict;
        private Dictionary<string, bool[]> m_oPOP3UseSSLDict;
        #endregion

        #region Constructor
        /// <summary>
        /// Every domain added to the host table is also added to the port and SSL tables. A domain
        /// that passes DoesDomainKeyExist can therefore be passed to all three getters without a
        /// missing key.
        /// </summary>
        public KnownPOP3Data()
        {
            InitializeHostDictionaryWithKnownData();
            InitializePortDictionaryWithKnownData();
            InitializeSSLDictionaryWithKnownData();
        }
        #endregion

        #region Initialization Methods
        private void InitializeHostDictionaryWithKnownData()
        {
            // Dictionary.Add throws ArgumentException on a repeated key, so listing a domain twice
            // in any initializer makes the constructor fail.
            m_oPOP3HostDict = new Dictionary<string, string[]>();

            // Obrefen POP3 hosts
            m_oPOP3HostDict.Add("corp.example", new string[] { "mail.corp.example" });

            // External Host Providers
            m_oPOP3HostDict.Add("aol.com", new string[] { "pop.aol.com" });
            m_oPOP3HostDict.Add("gmail.com", new string[] { "pop.gmail.com" });
            m_oPOP3HostDict.Add("hotmail.com", new string[] { "pop3.live.com" });
            m_oPOP3HostDict.Add("live.com", new string[] { "pop3.live.com" });
            m_oPOP3HostDict.Add("msn.com", new string[] { "pop3.live.com" });
            // Three hosts for one key. The port and SSL arrays for this key also hold three
            // entries, so every host position has a matching port and flag.
            m_oPOP3HostDict.Add("yahoo.com", new string[] { "pop.mail.yahoo.com", "pop.mail.yahoo.co.uk", "plus.pop.mail.yahoo.com" });
        }

        private void InitializePortDictionaryWithKnownData()
        {
            m_oPOP3PortNumDict = new Dictionary<string, int[]>();

            // Obrefen internal ports
            m_oPOP3PortNumDict.Add("corp.example", new int[] { 110 });

            // External Host Providers
            m_oPOP3PortNumDict.Add("aol.com", new int[] { 995 });
            m_oPOP3PortNumDict.Add("gmail.com", new int[] { 995 });
            m_oPOP3PortNumDict.Add("hotmail.com", new int[] { 995 });
            m_oPOP3PortNumDict.Add("live.com", new int[] { 995 });
            m_oPOP3PortNumDict.Add("msn.com", new int[] { 995 });
            m_oPOP3PortNumDict.Add("yahoo.com", new int[] { 995, 995, 995 });
        }

        private void InitializeSSLDictionaryWithKnownData()
        {
            m_oPOP3UseSSLDict = new Dictionary<string, bool[]>();

            // Obrefen internal SSL does not exist
            m_oPOP3UseSSLDict.Add("corp.example", new bool[] { false });

            // External Host Providers
            m_oPOP3UseSSLDict.Add("aol.com", new bool[] { true });
            m_oPOP3UseSSLDict.Add("gmail.com", new bool[] { true });
            m_oPOP3UseSSLDict.Add("hotmail.com", new bool[] { true });
            m_oPOP3UseSSLDict.Add("live.com", new bool[] { true });
            m_oPOP3UseSSLDict.Add("msn.com", new bool[] { true });
            m_oPOP3UseSSLDict.Add("yahoo.com", new bool[] { true, true, true });
        }
        #endregion

        #region Check Dictionary
        /// <summary>
        /// Checks the host table only, with an exact, case-sensitive match. A null domain throws
        /// ArgumentNullException.
        /// </summary>
        public bool DoesDomainKeyExist(string sDomain)
        {
            return m_oPOP3HostDict.ContainsKey(sDomain);
        }
        #endregion

        #region Getters
        /// <summary>
        /// Indexes the dictionary directly, so an unknown domain throws KeyNotFoundException. The
        /// returned array is the stored one, so writing to it alters later results for that domain.
        /// </summary>
        public string[] GetKnownPOP3Host(string sDomain)
        {
            return m_oPOP3HostDict[sDomain];
        }

        public int[] GetKnownPOP3Port(string sDomain)
        {
            return m_oPOP3PortNumDict[sDomain];
        }

        public bool[] GetKnownPOP3SSL(string sDomain)
        {
            return m_oPOP3UseSSLDict[sDomain];
        }
        #endregion
    }
}
