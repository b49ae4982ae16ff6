// Stand-in for the POP3 client of the OpenPOP library, which NuGet does not serve: the members
// POPEmailManager calls, handed on to MailKit's Pop3Client. Message numbers are 1-based, as in POP3.
using MailKit.Net.Pop3;
using MailKit.Security;

namespace OpenPOP.POP3
{
    /// <summary>
    /// Signature of every POPClient event.
    /// </summary>
    public delegate void POPClientEventHandler(POPClient sender);

    /// <summary>
    /// A POP3 session with one server at a time.
    /// </summary>
    public class POPClient
    {
        private readonly Pop3Client m_Client = new Pop3Client();

        public event POPClientEventHandler CommunicationBegan;
        public event POPClientEventHandler CommunicationOccured;
        public event POPClientEventHandler CommunicationLost;
        public event POPClientEventHandler AuthenticationBegan;
        public event POPClientEventHandler AuthenticationFinished;
        public event POPClientEventHandler MessageTransferBegan;
        public event POPClientEventHandler MessageTransferFinished;

        public POPClient()
        {
            m_Client.Disconnected += (sender, e) => CommunicationLost?.Invoke(this);
        }

        public bool Connected
        {
            get { return m_Client.IsConnected; }
        }

        /// <summary>
        /// Opens a session; one still open from an earlier attempt is ended first.
        /// </summary>
        public void Connect(string host, int port, bool useSsl)
        {
            Disconnect();
            m_Client.Connect(host, port, useSsl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
            CommunicationBegan?.Invoke(this);
        }

        /// <summary>
        /// A login the server refuses leaves the session unauthenticated, and GetMessageCount then
        /// answers -1.
        /// </summary>
        public void Authenticate(string user, string password)
        {
            AuthenticationBegan?.Invoke(this);
            // Without SASL mechanisms MailKit signs in with the USER and PASS commands.
            m_Client.AuthenticationMechanisms.Clear();
            try
            {
                m_Client.Authenticate(user, password);
            }
            catch (AuthenticationException)
            {
            }
            AuthenticationFinished?.Invoke(this);
        }

        /// <summary>
        /// The number of messages in the maildrop, or -1 without an authenticated session.
        /// </summary>
        public int GetMessageCount()
        {
            if (!m_Client.IsAuthenticated)
            {
                return -1;
            }
            int count = m_Client.GetMessageCount();
            CommunicationOccured?.Invoke(this);
            return count;
        }

        /// <summary>
        /// Downloads message number messageNumber (1 to GetMessageCount()), or null when the
        /// server refuses it.
        /// </summary>
        public OpenPOP.MIME.Message GetMessage(int messageNumber)
        {
            MessageTransferBegan?.Invoke(this);
            try
            {
                return new OpenPOP.MIME.Message(m_Client.GetMessage(messageNumber - 1));
            }
            catch (Pop3CommandException)
            {
                return null;
            }
            finally
            {
                MessageTransferFinished?.Invoke(this);
            }
        }

        /// <summary>
        /// Marks message number messageNumber for deletion; the server removes it at Disconnect.
        /// </summary>
        public void DeleteMessage(int messageNumber)
        {
            m_Client.DeleteMessage(messageNumber - 1);
            CommunicationOccured?.Invoke(this);
        }

        /// <summary>
        /// Ends the session with QUIT, which commits the deletions.
        /// </summary>
        public void Disconnect()
        {
            if (m_Client.IsConnected)
            {
                m_Client.Disconnect(true);
            }
        }
    }
}
