// Stand-in for the connection and login classes of the Koolwired.Imap library, which NuGet does
// not serve: the members IMAPEmailManager calls, handed on to MailKit's ImapClient.
using System;
using MailKit.Net.Imap;
using MailKit.Security;

namespace Koolwired.Imap
{
    public enum ConnectionState
    {
        Closed,
        Connected,
        Authenticated
    }

    /// <summary>
    /// LOGIN is the IMAP LOGIN command with a plain user name and password.
    /// </summary>
    public enum LoginType
    {
        LOGIN
    }

    /// <summary>
    /// The connection to one IMAP server, port 143 without SSL unless set before Open.
    /// </summary>
    public class ImapConnect : IDisposable
    {
        private readonly string m_Host;

        internal readonly ImapClient Client = new ImapClient();

        public ImapConnect(string host)
        {
            m_Host = host;
            Port = 143;
        }

        public int Port { get; set; }

        public bool SSL { get; set; }

        public LoginType LoginType { get; set; }

        public ConnectionState State
        {
            get
            {
                if (!Client.IsConnected)
                {
                    return ConnectionState.Closed;
                }
                return Client.IsAuthenticated ? ConnectionState.Authenticated : ConnectionState.Connected;
            }
        }

        /// <summary>
        /// Connects, and answers false when the server cannot be reached or does not speak IMAP.
        /// </summary>
        public bool Open()
        {
            try
            {
                Client.Connect(m_Host, Port, SSL ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Close()
        {
            if (Client.IsConnected)
            {
                Client.Disconnect(true);
            }
        }

        public void Dispose()
        {
            Client.Dispose();
        }
    }

    /// <summary>
    /// Signs in to and out of an ImapConnect.
    /// </summary>
    public class ImapAuthenticate
    {
        private readonly ImapConnect m_Connect;
        private readonly string m_User;
        private readonly string m_Password;

        public ImapAuthenticate(ImapConnect connect, string user, string password)
        {
            m_Connect = connect;
            m_User = user;
            m_Password = password;
        }

        /// <summary>
        /// A login the server refuses leaves the connection in the Connected state.
        /// </summary>
        public void Login()
        {
            // Without SASL mechanisms MailKit signs in with the LOGIN command.
            m_Connect.Client.AuthenticationMechanisms.Clear();
            try
            {
                m_Connect.Client.Authenticate(m_User, m_Password);
            }
            catch (AuthenticationException)
            {
            }
        }

        /// <summary>
        /// Sends LOGOUT and closes the connection.
        /// </summary>
        public void Logout()
        {
            m_Connect.Close();
        }
    }
}
