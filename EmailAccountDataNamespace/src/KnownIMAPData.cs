/*
 * Looks up IMAP connection settings for an email domain in three dictionaries filled by the
 * constructor: host names, port numbers and SSL flags, all keyed by the domain string. Callers
 * test a domain with DoesDomainKeyExist, which reads only the host table, before calling a getter,
 * because the getters index the dictionaries directly.
 */
using System.Collections.Generic;

namespace EmailAccountDataNamespace
{
    public class KnownIMAPData
    {
        #region Declarations
        private Dictionary<string, string[]> m_oIMAPHostDict;
        private Dictionary<string, int[]> m_oIMAPPortNumDict;
        private Dictionary<string, bool[]> m_oIMAPUseSSLDict;
        #endregion

        #region Constructor
        /// <summary>
        /// Each initializer creates a new dictionary, so all three tables exist once construction
        /// returns.
        /// </summary>
        public KnownIMAPData()
        {
            InitializeHostDictionaryWithKnownData();
            InitializePortDictionaryWithKnownData();
            InitializeSSLDictionaryWithKnownData();
        }
        #endregion

        #region Initialization Methods
        private void InitializeHostDictionaryWithKnownData()
        {
            m_oIMAPHostDict = new Dictionary<string, string[]>();

            // This is the only host entry, so DoesDomainKeyExist returns true only for
            // "corp.example". Keys that appear only in the port and SSL tables report false.
            m_oIMAPHostDict.Add("corp.example", new string[] { "mail.corp.example" });
        }

        private void InitializePortDictionaryWithKnownData()
        {
            m_oIMAPPortNumDict = new Dictionary<string, int[]>();

            // Obrefen internal ports
            m_oIMAPPortNumDict.Add("corp.example", new int[] { 143 });

            // External Host Providers
            m_oIMAPPortNumDict.Add("aol.com", new int[]{993, 993});
            m_oIMAPPortNumDict.Add("gmail.com", new int[] { 993 });
        }

        private void InitializeSSLDictionaryWithKnownData()
        {
            m_oIMAPUseSSLDict = new Dictionary<string, bool[]>();

            // Obrefen internal server does not use SSL
            m_oIMAPUseSSLDict.Add("corp.example", new bool[] { false });

            // External Host Providers
            m_oIMAPUseSSLDict.Add("aol.com", new bool[] { true, true });
            m_oIMAPUseSSLDict.Add("gmail.com", new bool[] { true });
        }
        #endregion

        #region Check Dictionary
        /// <summary>
        /// Matches exactly and case-sensitively with the default string comparer, so "Corp.Example"
        /// returns false and a null domain throws ArgumentNullException.
        /// </summary>
        public bool DoesDomainKeyExist(string sDomain)
        {
            return m_oIMAPHostDict.ContainsKey(sDomain);
        }
        #endregion

        #region Getters
        /// <summary>
        /// Throws KeyNotFoundException for an absent domain. The stored array itself is returned,
        /// so changing its elements changes later lookups.
        /// </summary>
        public string[] GetKnownIMAPHost(string sDomain)
        {
            return m_oIMAPHostDict[sDomain];
        }

        public int[] GetKnownIMAPPort(string sDomain)
        {
            return m_oIMAPPortNumDict[sDomain];
        }

        public bool[] GetKnownIMAPSSL(string sDomain)
        {
            return m_oIMAPUseSSLDict[sDomain];
        }
        #endregion
    }
}
