/*
 * Polls an IMAP mailbox for print-job emails. Each job's attachments go into a new folder under
 * the print-job path, the document is passed to PrintManager, and those emails are then marked
 * deleted and expunged. GetEmailSettings must succeed first: it reads account, password and path
 * from SafeDataManager and, probing servers with CheckHostData, fills the host, port and SSL
 * fields the poll connects with. Only emails newer than the stored tracking date whose subject
 * equals a loaded resource string are taken, scanning from newest back. The tracking date moves to
 * the newest email's receipt time before any printing.
 */
using System;
using System.Net.Mail;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;

using EmailAccountDataNamespace;
using Utilities;
using StringResourceLoader;

// Reference the namespace.
using Koolwired.Imap;

#pragma warning disable 1591

  
namespace ZenviBex
{
    /// <summary>
    /// The connection settings live in instance fields that GetEmailSettings rewrites on every poll
    /// before PollEmailForNewJobs uses them.
    /// </summary>
    internal class IMAPEmailManager
    {
        #region Private Consts
        /// <summary>
        /// Mailbox name passed to Select, which opens the mailbox for the changes SetDeleted and
        /// Expunge make; the message count is read first with Examine on "Inbox".
        /// </summary>
        private const string m_sINBOX = "INBOX";
        /// <summary>
        /// An attachment whose name contains this text is still saved to the job folder but is
        /// never chosen as the file to print.
        /// </summary>
        private const string m_sPRINT_TICKET_EXTENSION = ".ticket";
        #endregion

        #region Private Members

        private SafeDataManager m_DataManager;
        private UtilitiesManager m_UtilitiesManager;
        /// <summary>
        /// Host, port and SSL flag stay unset until GetEmailSettings finds a server that accepts
        /// the login.
        /// </summary>
        private string m_ImapHost;
        /// <summary>
        /// Account and password are copied from SafeDataManager on every poll so that CheckHostData
        /// can log in with them.
        /// </summary>
        private string m_ImapAccnt;
        private string m_ImapPsswd;
        private string m_PrintAttachmentPath;
        private int m_ImapPortNum;
        private bool m_ImapUseSSL;
        private PrintManager m_PrintManager;
        /// <summary>
        /// Lookup of known IMAP servers per email domain; one domain can map to several candidate
        /// servers, tried in order.
        /// </summary>
        private EmailAccountDataNamespace.KnownIMAPData m_oIMAPData;

        private StringLoader m_oStringLoader;
        #endregion

        #region Functions
        /// <summary>
        /// Constructor
        /// </summary>
        public IMAPEmailManager(SafeDataManager dataManager, UtilitiesManager utilities, PrintManager printManager)
        {
            m_DataManager = dataManager;
            m_UtilitiesManager = utilities;
            m_PrintManager = printManager;
            m_oIMAPData = new KnownIMAPData();
            m_oStringLoader = new StringLoader();
        }


        /// <summary>
        /// Refreshes credentials and the attachment path and makes sure the path exists. It then
        /// tries each known server for the configured domain and keeps the first one that
        /// authenticates. Returns false when the domain is unknown or no server accepts the login,
        /// and throws ApplicationException when the folder can't be created.
        /// </summary>
        private bool GetEmailSettings()
        {
            m_UtilitiesManager.DebugLogMessage("IMAPEmailManager::OpenConnection: Entered");

            // Settings from Configuration
            m_ImapAccnt = m_DataManager.EmailAddressToPoll;
            m_ImapPsswd = m_DataManager.EmailPassword;
            m_PrintAttachmentPath = m_DataManager.PrintJobPath;

            // Check to see if archive folder exists - create if not
            m_UtilitiesManager.DebugLogMessage("IMAPEmailManager::ProcessEmails: m_PrintAttachementPath = {0}", m_PrintAttachmentPath);

            if (!Directory.Exists(m_PrintAttachmentPath))
            {
                m_UtilitiesManager.DebugLogMessage("IMAPEmailManager::ProcessEmails: Creating folder: {0}", m_PrintAttachmentPath);
                Directory.CreateDirectory(m_PrintAttachmentPath);

                // Checked again after creation; if the folder is still missing, the whole poll
                // stops with an ApplicationException.
                if (!Directory.Exists(m_PrintAttachmentPath))
                {
                    m_UtilitiesManager.DebugLogMessage("IMAPEmailManager::ProcessEmails: Failed to create folder");
                    throw new ApplicationException("Unable to create Print Attachment Path directory.");
                }
            }

            string domain = m_DataManager.EmailDomain;

            if (m_oIMAPData.DoesDomainKeyExist(domain))
            {
                // The three lookups return parallel arrays: entry j of each describes one server,
                // and array order decides which server is tried first.
                string[] m_EmailImapHosts = m_oIMAPData.GetKnownIMAPHost(domain);
                int[] m_EmailImapPorts = m_oIMAPData.GetKnownIMAPPort(domain);
                bool[] m_EmailImapSSLs = m_oIMAPData.GetKnownIMAPSSL(domain);

                for (int j = 0; j < m_EmailImapHosts.Length; j++)
                {
                    // CheckHostData opens and closes its own connection, so each try is a full
                    // connect and login; the poll then connects again to the chosen host.
                    if (CheckHostData(m_EmailImapHosts[j], m_EmailImapPorts[j], m_EmailImapSSLs[j]) == true)
                    {
                        // Settings translated from IMAP for printing
                        m_ImapHost = m_EmailImapHosts[j];
                        m_ImapPortNum = m_EmailImapPorts[j];
                        m_ImapUseSSL = m_EmailImapSSLs[j];
                        m_UtilitiesManager.DebugLogMessage("IMAPEmailManager::OpenConnection: Exited");
                        return true;
                    }
                }
            }
            
            m_UtilitiesManager.DebugLogMessage("IMAPEmailManager::OpenConnection: Exited");
            return false;
        }

        /// <summary>
        /// Resolves both paths to full form and checks that the file path starts with the folder
        /// plus one separator, ignoring case. For folder C:\jobs\a and attachment name ..\x.pdf,
        /// the full path is C:\jobs\x.pdf, which lacks the prefix C:\jobs\a\, so the result is
        /// false. The added separator also keeps C:\jobs\ab\x.pdf from matching.
        /// </summary>
        private static bool IsPathInsideFolder(string folder, string path)
        {
            string root = Path.GetFullPath(folder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns true only when the connection opens and the state is Authenticated after Login;
        /// the connection is closed on both outcomes. It uses m_ImapAccnt and m_ImapPsswd, so these
        /// must be set before it is called.
        /// </summary>
        private bool CheckHostData(string sHost, int iPort, bool bSSL)
        {
            ImapConnect iCon = new ImapConnect(sHost);                               // Just provides the URL or IP to connect to
            ImapAuthenticate auth = new ImapAuthenticate(iCon, m_ImapAccnt, m_ImapPsswd);  // Need credentials as well as to provide connection info
            ImapCommand comm = new ImapCommand(iCon);                                // Provides specific messages
            iCon.Port = iPort;
            iCon.SSL = bSSL;

            if (iCon.Open() && iCon.State == ConnectionState.Connected)
            {
                iCon.LoginType = LoginType.LOGIN;
                auth.Login();

                if (iCon.State == ConnectionState.Authenticated)
                {
                    iCon.Close();
                    return true;
                }
            }
            iCon.Close();
            return false;
        }

        /// <summary>
        /// Returns true once the login succeeds, even when no email is new or some jobs fail to
        /// save. Returns false when no server could be chosen or when the connection or login
        /// fails. Exceptions while saving an attachment are caught per part; other exceptions are
        /// not caught here.
        /// </summary>
        public bool PollEmailForNewJobs()
        {
            m_UtilitiesManager.DebugLogMessage("IMAPEmailManager::PollEmailForNewJobs: Entered");

            bool bRetVal = false;

            

            if (!GetEmailSettings())
            {
                return false;
            }

            ImapConnect iCon = new ImapConnect(m_ImapHost);                                // Just provides the URL or IP to connect to
            ImapAuthenticate ImapAuth = new ImapAuthenticate(iCon, m_ImapAccnt, m_ImapPsswd);  // Need credentials as well as to provide connection info
            ImapCommand ImapComm = new ImapCommand(iCon);                                  // Provides specific messages

            iCon.Port = m_ImapPortNum;
            iCon.SSL = m_ImapUseSSL;

            if (iCon.Open() && iCon.State == ConnectionState.Connected)
            {
                m_UtilitiesManager.DebugLogMessage("IMAPEmailManager::PollEmailForNewJobs: Connection Open");

                iCon.LoginType = LoginType.LOGIN;
                ImapAuth.Login();

                if (iCon.State == ConnectionState.Authenticated)
                {
                    m_UtilitiesManager.DebugLogMessage("IMAPEmailManager::PollEmailForNewJobs: Authentication Successful");

                    bRetVal = true;

                    // Examine opens the mailbox read-only just to read the message count; when it
                    // is zero, nothing else is fetched or expunged.
                    ImapMailbox box = ImapComm.Examine("Inbox");
                    int tMessageCount = box.Exist;
                    m_UtilitiesManager.DebugLogMessage("IMAPEmailManager::PollEmailForNewJobs: {0} total messages in mailbox", tMessageCount);

                    if (tMessageCount > 0)
                    {
                        List<int> msgsToProcess = new List<int>();

                        // Emails received at or before this stored time count as already handled.
                        DateTime sLastProcessDateTime = m_UtilitiesManager.GetTrackingDateTime(m_DataManager);

                        // Select reopens the mailbox writable, as SetDeleted and Expunge need, and
                        // Fetch loads the message list indexed from 0.
                        box = ImapComm.Select(m_sINBOX);
                        box = ImapComm.Fetch(box);

                        //we iterate from latest backwards until we find one that we have already processed
                        for (int i = tMessageCount - 1; i >= 0; i--)
                        {
                            ImapMailboxMessage msg = box.Messages[i];
                            DateTime dt = msg.Received;

                            if (dt.CompareTo(sLastProcessDateTime) <= 0)
                            {
                                break; //stop processing
                            }

                            // Make sure it's a PrintRelease message
                            if (msg.Subject != null && msg.Subject.CompareTo(m_oStringLoader.GetString("IDS_OBREFEN_PRINT_TITLE")) == 0)
                            {
                                m_UtilitiesManager.DebugLogMessage("IMAPEmailManager::PollEmailForNewJobs: Found email {0} as valid print job.", i);
                                msgsToProcess.Add(i);
                            }
                        }

                        // The tracking time becomes the newest email's receipt time whatever its
                        // subject. It is saved before printing, so a job that fails below is not
                        // picked up again by date.
                        ImapMailboxMessage newestMsg = box.Messages[tMessageCount-1];
                        DateTime newTime = newestMsg.Received;
                       
                        m_DataManager.TrackingDate = newTime.ToString();

                        //iterate all new matching messages and process (print) each one
                        foreach (int i in msgsToProcess)
                        {
                            ImapMailboxMessage msg = box.Messages[i];
                            string sFilename = null;
                            string uniqueFolderPath = null;
                            // Taken before msg is replaced by the result of FetchBodyStructure.
                            string sReplyToAddress = msg.ReplyTo.Address;

                            msg = ImapComm.FetchBodyStructure(msg);
                            // Each email gets a Guid-named folder; it is created only when the
                            // first attachment is saved, so an email without attachments leaves no
                            // folder.
                            uniqueFolderPath = m_PrintAttachmentPath + "\\" + System.Guid.NewGuid().ToString();

                            bool bSaved = true;

                            // fetch the email body content using the body structure (it does not fetch all the attachments at once)
                            for (int j = 0; j < msg.BodyParts.Count; j++)
                            {
                                // Parts are downloaded one at a time by index, and msg is replaced
                                // by the result before the part is read.
                                msg = ImapComm.FetchBodyPart(msg, j);
                                ImapMessageBodyPart bodyPart = msg.BodyParts[j];

                                if (bodyPart.Attachment && bodyPart.FileName != null)
                                {
                                    try
                                    {
                                        if (!Directory.Exists(uniqueFolderPath))
                                        {
                                            Directory.CreateDirectory(uniqueFolderPath);
                                        }
                                        string destFilename = uniqueFolderPath + "\\" + bodyPart.FileName;

                                        if (!IsPathInsideFolder(uniqueFolderPath, destFilename))
                                        {
                                            m_UtilitiesManager.DebugLogMessage("IMAPEmailManager::PollEmailForNewJobs: Skipping attachment with invalid name: {0}", bodyPart.FileName);
                                            // Only this part is skipped; bSaved stays true, so the
                                            // email can still be printed and deleted.
                                            continue;
                                        }

                                        // Save BLOB to disk
                                        System.IO.FileStream toDOS = new System.IO.FileStream(destFilename, System.IO.FileMode.Create);
                                        m_UtilitiesManager.DebugLogMessage("IMAPEmailManager::PollEmailForNewJobs: Saving Attachment: {0}", destFilename);

                                        // Wow  ...  *Big* tradeoff: Direct save vs. User encoded buffer.  This took forever to "fix" and prevent the content from 
                                        //      writing out as Base64 encoded text strings for Edge 24Bit.
                                        
                                        using (toDOS)
                                        {
                                            // Base64 parts are decoded from their text form before
                                            // writing; any other encoding writes DataBinary as it
                                            // is.
                                            if (bodyPart.ContentEncoding == BodyPartEncoding.BASE64)
                                            {
                                                Byte[] charData = System.Convert.FromBase64String(bodyPart.Data);
                                                toDOS.Write(charData, 0, charData.Length);
                                                toDOS.Close();
                                            }
                                            else
                                            {
                                            toDOS.Write(bodyPart.DataBinary, 0, bodyPart.DataBinary.Length);
                                            toDOS.Close();
                                            }
                                        }
                                        // With several non-ticket attachments, the last one saved
                                        // becomes the file to print.
                                        if (!bodyPart.FileName.Contains(m_sPRINT_TICKET_EXTENSION))
                                        {
                                            sFilename = bodyPart.FileName;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        m_UtilitiesManager.DebugLogMessage("IMAPEmailManager::PollEmailForNewJobs: Exception: {0}", e.ToString());
                                        // One failed part marks the whole email as unsaved, but
                                        // the loop still goes on through the remaining parts.
                                        bSaved = false;
                                    }
                                }
                            }

                            // A message whose attachments could not all be saved is not printed and stays in the mailbox.
                            if (!bSaved)
                            {
                                m_UtilitiesManager.RemoveJobFromDisk(uniqueFolderPath);
                                continue;
                            }

                            // An email with no non-ticket attachment prints nothing but is still
                            // marked deleted below.
                            if (sFilename != null)
                            {
                                m_PrintManager.PrintDocument(uniqueFolderPath, sFilename, sReplyToAddress, false);
                            }

                            // Queue up for deletion - Deletion won't occur until Expunge() is run.
                            ImapComm.SetDeleted(i + 1, true);
                        }

                        m_UtilitiesManager.DebugLogMessage("IMAPEmailManager::PollEmailForNewJobs: Expunge deleted emails");

                        // Runs after every collected email has been handled, including when none
                        // matched.
                        ImapComm.Expunge(); // Expunge the messages that have been set to be deleted
                    }

                    m_UtilitiesManager.DebugLogMessage("IMAPEmailManager::PollEmailForNewJobs: Logout.");
                    ImapAuth.Logout();
                }
                m_UtilitiesManager.DebugLogMessage("IMAPEmailManager::PollEmailForNewJobs: Close Connection");
                iCon.Close();
            }

            m_UtilitiesManager.DebugLogMessage("IMAPEmailManager::PollEmailForNewJobs: Dispose");
            // Reached on every path after GetEmailSettings succeeds, including a failed open or
            // login.
            iCon.Dispose();

            m_UtilitiesManager.DebugLogMessage("IMAPEmailManager::PollEmailForNewJobs: Exiting with Imap Success of {0}", bRetVal);
            return bRetVal;
        }
        #endregion

    }
}

#pragma warning restore 1591
