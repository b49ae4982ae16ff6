/*
 * Polls a POP3 mailbox for print-job emails. Each email's attachments are saved into a new
 * Guid-named folder under the print-job path, and the document named by its ticket attachment goes
 * to PrintManager. PollEmailForNewJobs first calls OpenConnection, which sets the attachment path
 * and leaves the shared popClient connected to the first known server that accepts the login. It
 * then downloads emails newest first, collects matching ones newer than the tracking date,
 * advances that date, marks them deleted and disconnects before ProcessEmailJob prints each. The
 * constructor also resubmits job folders already on disk.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using EmailAccountDataNamespace;
using Utilities;
using OpenPOP;
using OpenPOP.POP3;
using OpenPOP.MIME;
using OpenPOP.MIME.Header;

using StringResourceLoader;

/// <summary>
/// Summary description for POPEmailManager.
/// </summary>

namespace ZenviBex
{
    /// <summary>
    /// One instance owns one POP3 client, so connecting, polling and validating on the same
    /// instance all share that connection.
    /// </summary>
    public class POPEmailManager
    {
        #region Private Constants
        
        /// <summary>
        /// GetEmailDateTime checks whether the configured domain contains this text, ignoring case,
        /// to decide whether date headers need a leading day added.
        /// </summary>
        private const string m_sEMAIL_DOMAIN_AOL   = "aol.com"; 
        private const string m_sEMAIL_DOMAIN_GMAIL = "gmail.com"; 
        /// <summary>
        /// A ticket attachment's name, minus this extension, names the attachment to print; without
        /// a ticket an email is saved but not printed.
        /// </summary>
        private const string m_sPRINT_TICKET_EXTENSION      = ".ticket";

        #endregion

        #region Private Members
        
        private SafeDataManager         m_DataManager;
        private UtilitiesManager        m_UtilitiesManager;
        /// <summary>
        /// Set by OpenConnection; ProcessEmailJob builds its job folders under it, so it is null
        /// until a connection has been opened.
        /// </summary>
        private string                  m_PrintAttachmentPath;
        private PrintManager            m_PrintManager;
        /// <summary>
        /// Maps an email domain to parallel arrays of candidate POP3 hosts, ports and SSL flags.
        /// </summary>
        private EmailAccountDataNamespace.KnownPOP3Data m_oPOP3Data;
        private StringLoader m_oStringLoader;

        /// <summary>
        /// Created with the instance and reused for every connection; OpenHostConnection connects
        /// it and the callers disconnect it.
        /// </summary>
        readonly OpenPOP.POP3.POPClient popClient = new OpenPOP.POP3.POPClient();

       /// <summary>
       /// Pairs a downloaded message with its 1-based number on the server, which DeleteMessage
       /// needs after the scan has finished.
       /// </summary>
       private struct PopMessage
       {
           /// <summary>
           /// Number of message on the POP3 Server
           /// </summary>
           public int MessageNum;

           /// <summary>
           /// The message itself
           /// </summary>
           public OpenPOP.MIME.Message Message;
       }
       

        /// <summary>
        /// Constructor
        /// </summary>
        public POPEmailManager( SafeDataManager dataManager, UtilitiesManager utilities, PrintManager printManager )
        {
            m_DataManager       = dataManager;
            m_UtilitiesManager  = utilities;
            m_PrintManager      = printManager;
            m_oPOP3Data = new EmailAccountDataNamespace.KnownPOP3Data();

            m_oStringLoader = new StringLoader();
            
            // Each handler only writes a debug line, tracing the client's progress.
            popClient.AuthenticationBegan += this.popClient_AuthenticationBegan;
            popClient.AuthenticationFinished += this.popClient_AuthenticationFinished;
            popClient.CommunicationBegan +=this.popClient_CommunicationBegan;
            popClient.CommunicationOccured += this.popClient_CommunicationOccured;
            popClient.CommunicationLost += this.popClient_CommunicationLost;
            popClient.MessageTransferBegan += this.popClient_MessageTransferBegan;
            popClient.MessageTransferFinished += this.popClient_MessageTransferFinished;

            // Uses m_DataManager, m_UtilitiesManager and m_PrintManager, so it must stay after
            // those assignments; folders left from an earlier run are printed before any poll.
            CheckForExistingPrintJobs();
        }

        /// <summary>
        /// Returns true with popClient still connected and logged in, or false when the domain is
        /// unknown or no server accepts the credentials. Also sets m_PrintAttachmentPath, creating
        /// the folder if needed, and throws ApplicationException if it still doesn't exist.
        /// </summary>
        private bool OpenConnection()
        {

            m_UtilitiesManager.DebugLogMessage("POPEmailManager::OpenConnection(): Entered");
            // Check to see if archive folder exists - create if not
            m_PrintAttachmentPath = m_DataManager.PrintJobPath;
            m_UtilitiesManager.DebugLogMessage("POPEmailManager::OpenConnection(): m_PrintAttachementPath = {0}", m_PrintAttachmentPath );

            if ( !Directory.Exists( m_PrintAttachmentPath ) )
            {
                m_UtilitiesManager.DebugLogMessage("POPEmailManager::OpenConnection(): Creating folder: {0}", m_PrintAttachmentPath );
                Directory.CreateDirectory( m_PrintAttachmentPath );

                if ( !Directory.Exists( m_PrintAttachmentPath ) )
                {
                    m_UtilitiesManager.DebugLogMessage("POPEmailManager::OpenConnection(): Failed to create folder");
                    throw new ApplicationException("Unable to create Print Attachment Path directory.");
                }
             }

            // Logon to POP3 server
            string [] m_EmailPOP3Hosts;
            int [] m_EmailPOP3Ports;
            bool [] m_EmailPOP3SSLs;
            if (m_oPOP3Data.DoesDomainKeyExist(m_DataManager.EmailDomain ))
            {
                m_EmailPOP3Hosts = m_oPOP3Data.GetKnownPOP3Host(m_DataManager.EmailDomain);
                m_EmailPOP3Ports = m_oPOP3Data.GetKnownPOP3Port(m_DataManager.EmailDomain);
                m_EmailPOP3SSLs = m_oPOP3Data.GetKnownPOP3SSL(m_DataManager.EmailDomain);

                // Servers are tried in table order; index j selects the matching host, port and
                // SSL entries.
                for(int j = 0; j < m_EmailPOP3Hosts.Length; j++)
                {
                    if(OpenHostConnection(m_EmailPOP3Hosts[j], m_EmailPOP3Ports[j], m_EmailPOP3SSLs[j], m_DataManager.EmailAddressToPoll,m_DataManager.EmailPassword) == true)
                    {
                        m_UtilitiesManager.DebugLogMessage("POPEmailManager::OpenConnection(): Created a good connection");
                        return true;
                    }
                }
            }
            m_UtilitiesManager.DebugLogMessage("POPEmailManager::OpenConnection(): Exited - no connection");
            return false;
        }

     
        /// <param name="sHost"></param>
        /// <param name="iPort"></param>
        /// <param name="bSSL"></param>
        /// <param name="sEmailAddress"></param>
        /// <param name="sPassword"></param>
        private bool OpenHostConnection(string sHost, int iPort, bool bSSL, string sEmailAddress = null, string sPassword = null)
        {
            if (m_UtilitiesManager != null)
            {
                m_UtilitiesManager.DebugLogMessage("POPEmailManager::OpenHostConnection(): Entered");
            }
            
            bool bRetVal = false;

            // Logon to POP3 server
            try
            {
                if (m_UtilitiesManager != null)
                {
                    m_UtilitiesManager.DebugLogMessage("POPEmailManager::OpenHostConnection(): Host = {0}, Port = {1}, SLL = {2}", sHost, iPort, bSSL);
                }
                popClient.Connect(sHost, iPort, bSSL);
                if(popClient.Connected)
                {
                    if (m_UtilitiesManager != null)
                    {
                        m_UtilitiesManager.DebugLogMessage("POPEmailManager::OpenHostConnection(): connection opened, attempting to authenticate");
                    }
                    if (sEmailAddress != null && sPassword != null)
                    {
                        popClient.Authenticate(sEmailAddress, sPassword);
                        // A count of -1 is taken as the sign that the login was refused.
                        if (popClient.GetMessageCount() != -1)
                        {
                            bRetVal = true;
                        }
                        else
                        {
                            popClient.Disconnect();
                        }
                    }
                }
                else
                {
                    if (m_UtilitiesManager != null)
                    {
                        m_UtilitiesManager.DebugLogMessage("POPEmailManager::OpenHostConnection(): Failed to open connection");
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions from Connect, Authenticate or GetMessageCount end up here, and the
                // result stays false.
                e.HelpLink = "";
            }
            if (m_UtilitiesManager != null)
            {
                m_UtilitiesManager.DebugLogMessage("POPEmailManager::OpenHostConnection(): Exiting with {0}", bRetVal);
            }
            return bRetVal;

        }

        /// <summary>
        ///  Email time is a mess.   Variables examples:  Sat, 02 Nov 2013 02:29:00 +0000 (UTC)  
        ///                                               Fri, 1 Nov 2013 20:29:43 -0600
        ///                                               28 Oct 2013 09:10:10 +0000
        ///  Since all these variables contain the day/month/to be determined time zone we just need to 
        ///  compare that info.  But, there are subtle differences between the email providers and we need
        ///  to help flush out the variables.
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        private System.DateTime GetEmailDateTime(string dateTime)
        {

            string[] pieces = dateTime.Split(new Char[] { ' ', ',', ':' });

            if( m_DataManager.EmailDomain.ToLower().Contains(m_sEMAIL_DOMAIN_AOL) )
            {
                switch( pieces[0] )
                {
                    case "Mon":
                    case "Tue":
                    case "Wed":
                    case "Thu":
                    case "Fri":
                    case "Sat":
                    case "Sun":
                        {
                            return m_UtilitiesManager.GetEmailDateTime( dateTime  );
                        }                        

                    default:
                        {
                            // Add Obrefen flavor.
                            string mDate = "TBD, " + dateTime;
                            return m_UtilitiesManager.GetEmailDateTime( mDate );
                        }
                }                                    
            }
            else
            {
                return m_UtilitiesManager.GetEmailDateTime( dateTime );
            }
        }        
        
        /// <summary>
        /// Scans each subfolder of the print-job path and resubmits it when it holds a ticket file
        /// and at least one file with a listed document extension. The document passed is the last
        /// listed file in GetFiles order, with an empty reply address. Any exception, such as a
        /// missing print-job folder, ends the whole scan without logging.
        /// </summary>
        private void CheckForExistingPrintJobs()
        {
            try
            {
                string[] dirs = Directory.GetDirectories( m_DataManager.PrintJobPath );

                foreach( string dir in dirs )
                {
                    string[] files = Directory.GetFiles( dir + "\\", "*.*" );

                    bool bHasTicket = false;
                    bool bIsOK      = false;
                    string sFilename = null;

                    foreach( string file in files )
                    {
                        string sExtension = m_UtilitiesManager.GetFileExtension( file );

                        // Cases are written without a dot and compared exactly, so a match needs
                        // GetFileExtension to return the bare extension in that letter case; other
                        // files are ignored.
                        switch ( sExtension )
                        {
                            case "ticket":
                            {
                                bHasTicket = true;
                                break;
                            }

                            /*** Supported File Types ***/
                            case "doc":
                            case "docx":
                            case "jpg":
                            case "jpeg":
                            case "pdf":
                            case "png":
                            case "ppt":
                            case "pptx":
                            case "rtf":
                            case "txt":
                            case "xlnk":
                            case "xls":
                            case "xlsx":
                            {
                                bIsOK = true;
                                // Keeps only the name after the last backslash, because
                                // PrintDocument takes the folder and the file name separately.
                                int index = file.LastIndexOf("\\") + 1;
                                sFilename = file.Substring( index );
                                break;
                            }
                        }
                    }

                    // Send PrintJob to PrintManager
                    if ( bIsOK )
                    {
                        if ( bHasTicket )
                        {
                            m_PrintManager.PrintDocument( dir, sFilename, "", false );
                        }                     
                    }
                }
            }
            catch (Exception e)
            {
                e.HelpLink = "";
            }
        }
        
        /// <param name="msg"></param>
        public void ProcessEmailJob(OpenPOP.MIME.Message msg)
        {
            m_UtilitiesManager.DebugLogMessage("POPEmailManager::ProcessEmailJob(): Entered");

            
            if (msg != null)
            {
                string sReplyToAddress;

                if (msg.Headers.From != null)
                {
                    sReplyToAddress = msg.Headers.From.Address;
                }
                else
                {
                    sReplyToAddress = msg.Headers.ReturnPath.Address;
                }
              
                m_UtilitiesManager.DebugLogMessage("POPEmailManager::ProcessEmailJob(): sReplyToAddress = {0}", sReplyToAddress);

                string sFilename        = null;
                string              uniqueFolderPath = null;

                // Create a new folder to store all the attachments from this email
                uniqueFolderPath = m_PrintAttachmentPath + "\\" + System.Guid.NewGuid().ToString();
                m_UtilitiesManager.DebugLogMessage("POPEmailManager::ProcessEmailJob(): uniqueFolderPath = {0}", uniqueFolderPath);

                
                foreach (OpenPOP.MIME.Attachment bodyPart in msg.Attachments)                
                {                     
                    // Attachments whose name contains .eml are skipped before any folder is made,
                    // so an email with only such parts leaves no folder.
                    if (!bodyPart.ContentFileName.Contains(".eml"))
                    {
                        if (!Directory.Exists(uniqueFolderPath))
                        {
                            Directory.CreateDirectory(uniqueFolderPath);
                        }

                        string destinationPath = uniqueFolderPath + "\\" + bodyPart.ContentFileName;

                        // The name is resolved against the job folder; one that lands outside it
                        // is skipped and nothing is written for it.
                        if (!IsPathInsideFolder(uniqueFolderPath, destinationPath))
                        {
                            m_UtilitiesManager.DebugLogMessage("POPEmailManager::ProcessEmailJob(): Skipping attachment with invalid name:  {0}", bodyPart.ContentFileName);
                            continue;
                        }

                        // The ticket's name without its last .ticket becomes the document to
                        // print, so report.pdf.ticket selects report.pdf.
                        if (bodyPart.ContentFileName.Contains(m_sPRINT_TICKET_EXTENSION))
                        {
                            sFilename = bodyPart.ContentFileName;
                            int iFileIndex = sFilename.LastIndexOf(m_sPRINT_TICKET_EXTENSION);
                            sFilename = sFilename.Substring(0, iFileIndex);

                            // Flag the ticket as a tmp - this ticket has some trailing garbage which will prevent the parsing of it.
                            destinationPath += ".tmp";
                        }

                         //bodypart is the attached file in this email
                        m_UtilitiesManager.DebugLogMessage("POPEmailManager::ProcessEmailJob(): Saving attachment:  {0}", destinationPath);
                        // A ticket is written here as its name plus .tmp; every other attachment
                        // goes straight to its final name.
                        bodyPart.SaveToFile(destinationPath);

                        /* 
                         * Special work for Microsoft Settings ... resave the ticket 
                         * without the trailing garbage
                        */
                        if ( bodyPart.ContentFileName.Contains(m_sPRINT_TICKET_EXTENSION) )
                        {
                            // The raw ticket saved as "<name>.ticket.tmp" is copied to
                            // "<name>.ticket" without the bytes before its first '<'. The .tmp
                            // file is left in the folder.
                            System.IO.FileStream inputStream = new System.IO.FileStream(destinationPath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                            // Dropping the .tmp suffix gives the final ticket path, next to the
                            // raw copy.
                            string tFileUri = destinationPath;

                            int index = tFileUri.LastIndexOf(".tmp");
                            tFileUri = tFileUri.Substring(0, index);

                            System.IO.FileStream outputStream = new System.IO.FileStream(tFileUri, System.IO.FileMode.Create);
                            m_UtilitiesManager.DebugLogMessage("POPEmailManager::ProcessEmailJob(): Saving attachment (ticket):  {0}", tFileUri);

                            int lenRead;
                            byte[] buffer = new byte[4096];
                            bool bXmlFound = false;

                            using (inputStream)
                            using (outputStream)
                            {
                                while ((lenRead = inputStream.Read(buffer, 0, 4096)) > 0)
                                {
                                    int pos = 0;

                                    // Until the first '<' is seen, the bytes before it are
                                    // skipped; after that, whole buffers are copied. For a chunk
                                    // holding 3 bytes and then '<', the copy starts at pos 3; a
                                    // file with no '<' produces an empty ticket.
                                    while (!bXmlFound && pos < lenRead && buffer[pos] != Convert.ToByte('<') )
                                    {
                                        ++pos;
                                    }
                                    // Set once pos stopped on a '<' inside this chunk; a chunk
                                    // without one leaves it false and writes nothing.
                                    bXmlFound = pos < lenRead;

                                    outputStream.Write(buffer, pos, lenRead - pos);
                                }

                                inputStream.Close();
                                outputStream.Close();
                            }
                        }                                              
                    }


                   
                }

                // Send PrintJob to PrintManager
                if (sFilename != null)
                {
                    m_UtilitiesManager.DebugLogMessage("POPEmailManager::ProcessEmailJob(): Calling PrintDocument for file {0}", sFilename);
                    m_PrintManager.PrintDocument( uniqueFolderPath, sFilename, sReplyToAddress, false );                     
                }
            }

            m_UtilitiesManager.DebugLogMessage("POPEmailManager::ProcessEmailJob(): Exiting");
        }


        /// <summary>
        /// Does nothing further when no server accepts the login. Otherwise it collects matching
        /// emails, updates the tracking date and deletes them on the server while connected. It
        /// then disconnects before the slower saving and printing.
        /// </summary>
        public void PollEmailForNewJobs()
        {
            m_UtilitiesManager.DebugLogMessage("POPEmailManager::PollEmailForNewJobs(): Entered");

            if ( !OpenConnection() )
            {
                m_UtilitiesManager.DebugLogMessage("POPEmailManager::PollEmailForNewJobs(): Failed to open connection for POP3 server");
                // We need some way to log that we were unable to login/check mail
                return;
            }

            // Should we refactor DataManager to expose TrackingDateTime object instead of using util manager?
            DateTime sLastProcessDateTime = m_UtilitiesManager.GetTrackingDateTime(m_DataManager);

            // POP3 numbers messages from 1 to this count; the loop below treats the highest number
            // as the newest.
            int messageCount = popClient.GetMessageCount();

            m_UtilitiesManager.DebugLogMessage("POPEmailManager::PollEmailForNewJobs(): Found {0} messages on the server", messageCount);
           
            DateTime dtEmailDate;
            List<PopMessage> MessagesToProcess = new List<PopMessage>();

            for (int i = messageCount; i >= 1; i--)
            {
                OpenPOP.MIME.Message m_oMIMEMessage = popClient.GetMessage(i);
                if (m_oMIMEMessage != null)
                {
                    OpenPOP.MIME.Header.MessageHeader headers = m_oMIMEMessage.Headers;
                    m_UtilitiesManager.DebugLogMessage("POPEmailManager::PollEmailForNewJobs(): Email #{0}; Subject = {1}", i, headers.Subject);

                    if (headers != null)
                    {
                        if( headers.Subject != null ) 
                        {
                            if (headers.Subject.CompareTo(m_oStringLoader.GetString("IDS_OBREFEN_PRINT_TITLE")) == 0)
                            {
                                // Only emails with the matching subject have their date checked,
                                // so an old email with another subject does not stop the scan.
                                dtEmailDate = GetEmailDateTime(headers.Date);
                                if (dtEmailDate.CompareTo(sLastProcessDateTime) <= 0)
                                {
                                    m_UtilitiesManager.DebugLogMessage("POPEmailManager::PollEmailForNewJobs(): Found email that is ealier than the tracking date.  Stop here.");
                                    // The first matching email not newer than the tracking date
                                    // ends the scan; those below it are never downloaded.
                                    break;
                                }

                                if (m_oMIMEMessage != null)
                                {
                                    PopMessage m_popMessage;

                                    // Store this POP message
                                    m_popMessage.Message = m_oMIMEMessage;

                                    // Store the email number
                                    m_popMessage.MessageNum = i;

                                    // Add it to our check list
                                    MessagesToProcess.Add(m_popMessage);
                                    m_UtilitiesManager.DebugLogMessage("POPEmailManager::PollEmailForNewJobs(): Found new email print job:  Message # = {0}", i);
                                }
                            }
                        }
                    }
                }
            }

            // Update MessageCount and the print history before we process each of the messages.  That way, if one fails, 
            //      the user can manually reprint it.
            foreach (PopMessage msg in MessagesToProcess)
            {
                // Adding the delete earlier - so that it won't redownload if there's a fail.

                DateTime sIncomingMessageDateTime = GetEmailDateTime(msg.Message.Headers.Date);
                // The list is newest first, so the first entry sets the tracking date and later,
                // older ones fail this test. With a stored 09:00 and emails at 10:05 and 10:00,
                // the date becomes 10:05 and the 10:00 email leaves it unchanged.
                if (sIncomingMessageDateTime.CompareTo(sLastProcessDateTime) > 0)
                {                   
                    // A date later than the local clock is stored as the current time instead, so
                    // a future-dated header doesn't make the next poll skip emails sent before
                    // that time.
                    if (sIncomingMessageDateTime.CompareTo(System.DateTime.Now) > 0)
                    {
                        m_DataManager.TrackingDate = System.DateTime.Now.ToString();                       
                    }
                    else
                    {
                        m_DataManager.TrackingDate = sIncomingMessageDateTime.ToString();
                    }
                    sLastProcessDateTime = sIncomingMessageDateTime;    // an older message of the batch leaves it

                    m_UtilitiesManager.DebugLogMessage("POPEmailManager::PollEmailForNewJobs(): Updating tracking date to {0}", m_DataManager.TrackingDate.ToString());                    
                }

                // Every collected email is marked for deletion, whether or not it advanced the
                // tracking date.
                popClient.DeleteMessage(msg.MessageNum);
            }


            // Disconnect from the server
            popClient.Disconnect();

            // Runs on the copies downloaded earlier; an exception for one email is logged and the
            // rest still run.
            foreach (PopMessage msg in MessagesToProcess)
            {
                try
                {
                    m_UtilitiesManager.DebugLogMessage("POPEmailManager::PollEmailForNewJobs(): Calling ProcessEmailJob for message {0}",msg.MessageNum);
                    ProcessEmailJob(msg.Message);
                }
                catch (Exception e)
                {
                    e.HelpLink = "";
                    m_UtilitiesManager.DebugLogMessage("POPEmailManager::PollEmailForNewJobs(): Failed to process message {0}", msg.MessageNum);
                }
            }

            m_UtilitiesManager.DebugLogMessage("POPEmailManager::PollEmailForNewJobs(): Exited");
        }

        /// <param name="sEmailAddress"></param>
        /// <param name="sUserPassword"></param>
        /// <param name="sEmailDomain"></param>
        public bool ValidateEmailData(string sEmailAddress, string sUserPassword, string sEmailDomain)
        {
            if (m_UtilitiesManager != null)
            {
                m_UtilitiesManager.DebugLogMessage("POPEmailManager::ValidateEmailData(): Entered");
            }
            
            string[] m_EmailPOP3Hosts;
            int [] m_EmailPOP3Ports;
            bool [] m_EmailPOP3SSLs;
            if (m_oPOP3Data.DoesDomainKeyExist(sEmailDomain))
            {
                m_EmailPOP3Hosts = m_oPOP3Data.GetKnownPOP3Host(sEmailDomain);
                m_EmailPOP3Ports = m_oPOP3Data.GetKnownPOP3Port(sEmailDomain);
                m_EmailPOP3SSLs = m_oPOP3Data.GetKnownPOP3SSL(sEmailDomain);
                for(int j = 0; j < m_EmailPOP3Hosts.Length; j++)
                {
                    
                    if(OpenHostConnection(m_EmailPOP3Hosts[j], m_EmailPOP3Ports[j], m_EmailPOP3SSLs[j], sEmailAddress,sUserPassword) == true)
                    {
                        popClient.Disconnect();     // only the login was to be checked
                        if (m_UtilitiesManager != null)
                        {
                            m_UtilitiesManager.DebugLogMessage("POPEmailManager::ValidateEmailData(): Exited:  True");
                        }
                        return true;
                    }
                }
            }
            if (m_UtilitiesManager != null)
            {
                m_UtilitiesManager.DebugLogMessage("POPEmailManager::ValidateEmailData(): Exited:  False");
            }
            return false;
        }

        /// <summary>
        /// Same check as in the IMAP manager: the resolved file path must start with the resolved
        /// folder plus a separator, compared without regard to case.
        /// </summary>
        private static bool IsPathInsideFolder(string folder, string path)
        {
            string root = Path.GetFullPath(folder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// These handlers, hooked up in the constructor, only write a debug line for each client
        /// event.
        /// </summary>
        private void popClient_CommunicationBegan(OpenPOP.POP3.POPClient sender)
        {
            m_UtilitiesManager.DebugLogMessage("POPEmailManager::popClient_CommunicationBegan():  =>POP3:  Connection Opened");
        }
        private void popClient_CommunicationOccured(OpenPOP.POP3.POPClient sender)
        {
            m_UtilitiesManager.DebugLogMessage("POPEmailManager::popClient_CommunicationOccured():  =>POP3:  Communication Occured");
        }
        private void popClient_AuthenticationBegan(OpenPOP.POP3.POPClient sender)
        {
            m_UtilitiesManager.DebugLogMessage("POPEmailManager::popClient_AuthenticationBegan():  =>POP3:  Authentication Began");
        }
        private void popClient_AuthenticationFinished(OpenPOP.POP3.POPClient sender)
        {
            m_UtilitiesManager.DebugLogMessage("POPEmailManager::popClient_AuthenticationFinished()  =>POP3:  Authentication Finished");
        }
        private void popClient_MessageTransferBegan(OpenPOP.POP3.POPClient sender)
        {
            m_UtilitiesManager.DebugLogMessage("POPEmailManager::popClient_MessageTransferBegan()  =>POP3:  Message Transfer Began");
        }
        private void popClient_MessageTransferFinished(OpenPOP.POP3.POPClient sender)
        {
            m_UtilitiesManager.DebugLogMessage("POPEmailManager::popClient_MessageTransferFinished()  =>POP3:  Message Transfer Finished");
        }
        private void popClient_CommunicationLost(OpenPOP.POP3.POPClient sender)
        {
            m_UtilitiesManager.DebugLogMessage("POPEmailManager::popClient_CommunicationLost()  =>POP3:  Connection Closed");
        }

        
        #endregion
    }
}
