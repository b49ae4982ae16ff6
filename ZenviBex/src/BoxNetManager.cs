/*
 * Connects the agent to a Box account and uses a Box folder as a print queue. Sign-in works in
 * three steps: StartAuthentication opens the browser, a local HttpListener catches the redirect
 * code, and FinishAuthentication exchanges that code for tokens. GetFolderIDs then finds or
 * creates a top-level folder with Print Queue, Documents and Photos subfolders, and stores their
 * IDs in the shared SafeDataManager. PollBoxNetForPrintJobs refreshes the tokens when they are
 * near expiry, picks the first queue subfolder that holds both a ticket and a document, downloads
 * both into a new local folder, prints them through PrintManager and deletes the job folder on
 * Box. During printing, PrintManager calls back into UpdateHistoryLog and CopyDocumentToBox.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Utilities;
using EmailAccountDataNamespace;
using PrintJobSettings;

namespace ZenviBex
{
    /// <summary>
    /// Class that polls Box for print jobs through BoxRESTManager
    /// </summary>
    public class BoxNetManager
    {
        #region Constants

        /// <summary>
        /// Appended to the local ApplicationData path; each downloaded job gets its own GUID-named
        /// subfolder under the resulting folder.
        /// </summary>
        private const string m_sTEMP_XEROXPRINT_FILE_PATH = "\\temp\\Obrefen\\Obrefen PrintBack";
        /// <summary>
        /// Appended to the roaming ApplicationData path; FinishInitialization creates this folder
        /// and PollBoxNetForPrintJobs hands it to PrintDocument as the history log location.
        /// </summary>
        private const string m_sXEROXPRINT_HISTORY_PATH = "\\Obrefen PrintBack\\Box";

        /// <summary>
        /// Sent as client_id in the authorize URL, passed to BoxRESTManager's constructor, and sent
        /// with API_SECRET on token requests and refreshes.
        /// </summary>
        private const string API_KEY = "YOUR_BOX_CLIENT_ID";
        private const string API_SECRET = "YOUR_BOX_CLIENT_SECRET";

        #endregion

        #region Private Data Members

        /// <summary>
        /// Root for the per-job download folders. It is set only in FinishInitialization, so it
        /// stays null if an exception occurs before that assignment.
        /// </summary>
        private string m_sBasePrintJobPath;
        private string m_sHistoryLogPath;

        /// <summary>
        /// True only when FinishInitialization ran to its end without an exception.
        /// </summary>
        private bool m_bIsInitialized;

        private BoxRESTManager m_oBoxRESTManager;

        /// <summary>
        /// Static so that the static ListenerCallback can store the auth code. Each constructor
        /// call replaces it, so the callback writes to the data manager of the most recently built
        /// instance.
        /// </summary>
        private static SafeDataManager m_DataManager;

        private UtilitiesManager m_UtilitiesManager;
        private PrintManager m_PrintManager;

        private BrowserLauncher m_oBrowserLauncher;

        /// <summary>
        /// Static for the same reason as m_DataManager. AbortListener closes it and sets it back to
        /// null.
        /// </summary>
        private static System.Net.HttpListener m_listener;

        /// <summary>
        /// Shared with BrowserLauncher, which starts and closes the process. ListenerCallback kills
        /// it once the redirect arrives, so OpenUrl's wait loop ends early.
        /// </summary>
        public static System.Diagnostics.Process m_BrowserProcess;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public BoxNetManager(SafeDataManager dataManager, UtilitiesManager utilitiesManager, PrintManager printManager)
        {
            m_UtilitiesManager = utilitiesManager;
            m_UtilitiesManager.DebugLogMessage("BoxNetManager::Constructor: Enter");

            m_DataManager = dataManager;

            m_PrintManager = printManager;

            // Everything that can fail runs inside FinishInitialization, whose catch keeps the
            // constructor from throwing; callers check IsInitialized to learn whether setup
            // worked.
            FinishInitialization();

            m_UtilitiesManager.DebugLogMessage("BoxNetManager::Constructor: Exiting");
        }

        #endregion

        private void FinishInitialization()
        {
            m_UtilitiesManager.DebugLogMessage("BoxNetManager::FinishInitialization: Enter");

            try
            {
                m_oBoxRESTManager = new BoxRESTManager(API_KEY, m_UtilitiesManager, m_DataManager);

                if (m_oBoxRESTManager != null)
                {
                    m_UtilitiesManager.DebugLogMessage("BoxNetManager::FinishInitialization: m_oBoxManager created, Create m_oBrowserLauncher");

                    m_oBrowserLauncher = new BrowserLauncher( this );

                    m_UtilitiesManager.DebugLogMessage("BoxNetManager::FinishInitialization: Check if Authenticated");

                    // The stored token must be handed to BoxRESTManager before GetFolderIDs runs,
                    // because that method lists folders through it. Without a token from an
                    // earlier sign-in, no folder lookup happens here.
                    if (IsAuthenticated())
                    {
                        m_oBoxRESTManager.setAuthToken(m_DataManager.BoxNetAccessToken);
                        GetFolderIDs();
                    }

                    m_UtilitiesManager.DebugLogMessage("BoxNetManager::FinishInitialization: Set attachment folder path");

                    m_sBasePrintJobPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + m_sTEMP_XEROXPRINT_FILE_PATH;

                    m_UtilitiesManager.DebugLogMessage("BoxNetManager::FinishInitialization: Set history log file path");

                    m_sHistoryLogPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + m_sXEROXPRINT_HISTORY_PATH;

                    m_UtilitiesManager.DebugLogMessage("BoxNetManager::FinishInitialization: call CreateDirectory(m_sHistoryLogPath)");

                    // CreateDirectory does nothing when the folder already exists. If it throws,
                    // m_bIsInitialized stays false.
                    System.IO.Directory.CreateDirectory(m_sHistoryLogPath);

                    m_bIsInitialized = true;
                }
            }
            catch (Exception e)
            {
                m_UtilitiesManager.DebugLogMessage("BoxNetManager::FinishInitialization: Exception = {0}", e.ToString());
                e.HelpLink = "";
            }

            m_UtilitiesManager.DebugLogMessage("BoxNetManager::FinishInitialization: Exiting");
        }

        /// <summary>
        /// Is the BoxNetManager Initialized?
        /// </summary>
        /// <returns></returns>
        public bool IsInitialized()
        {
            m_UtilitiesManager.DebugLogMessage("BoxNetManager::IsInitialized: Enter");
            if (!m_bIsInitialized)
            {
                m_UtilitiesManager.DebugLogMessage("BoxNetManager::IsInitialized: Exiting: returning False");
                return false;
            }

            m_UtilitiesManager.DebugLogMessage("BoxNetManager::IsInitialized: Exiting:  returning True");
            return true;
        }

        /// <summary>
        /// PrintManager calls UpdateHistoryLog through this signature; PollBoxNetForPrintJobs
        /// registers the callback before each print.
        /// </summary>
        public delegate void BoxUpdateHistoryLogDelegateMethod(String pathToHistoryLog);

        /// <summary>
        /// Uploads into the print queue folder, passing the ID of the log file already there
        /// (empty when there is none). Exceptions are dropped without logging.
        /// </summary>
        public void UpdateHistoryLog( String pathToHistoryLog )
        {
            m_UtilitiesManager.DebugLogMessage("BoxNetManager::UpdateHistoryLog: Enter");
            if ( m_oBoxRESTManager != null )
            {
                try
                {
                    // Takes the text after the last backslash, so "C:\logs\a.log" gives "a.log". A
                    // path with no backslash gives LastIndexOf of -1, which plus one is 0, so the
                    // whole string is used.
                    String fileName = pathToHistoryLog.Substring(pathToHistoryLog.LastIndexOf("\\") + 1);
                    // The log uploaded by the previous job is updated as a new version.
                    m_DataManager.BoxNetLogFileID = GetFileID(m_DataManager.BoxNetPrintQueueID, fileName);

                    m_oBoxRESTManager.UploadFile( pathToHistoryLog, fileName, m_DataManager.BoxNetPrintQueueID, m_DataManager.BoxNetLogFileID );
                }
                catch (Exception e)
                {
                    e.HelpLink = "";
                }
            }
            m_UtilitiesManager.DebugLogMessage("BoxNetManager::UpdateHistoryLog: Exiting");
        }

        /// <summary>
        /// Lists parentId's items and compares each name with fileToFind using case-sensitive
        /// String.Equals. If several entries match, the last one in the listing wins; with no match
        /// or a null listing, the result is an empty string.
        /// </summary>
        public String GetFileID( String parentId, String fileToFind )
        {
            String fileID = "";

            BoxFolderItems folderItems = m_oBoxRESTManager.GetFolderItems(parentId);
            if (folderItems != null && folderItems.entries.Count > 0)
            {
                foreach (BoxEntry entry in folderItems.entries)
                {
                    if (entry.name.Equals(fileToFind))
                    {
                        fileID = entry.id;
                    }
                }
            }

            return fileID;
        }

        /// <summary>
        /// PrintManager calls CopyDocumentToBox through this signature to upload a copy of a
        /// printed file.
        /// </summary>
        public delegate void BoxCopyDocumentsDelegateMethod(String pathToDocument, bool isImage);

        public void CopyDocumentToBox(String pathToDocument, bool isImage)
        {
            m_UtilitiesManager.DebugLogMessage("BoxNetManager::CopyDocumentToBox: Enter - pathToDocument = \r\n\t" + pathToDocument);
            if ( m_oBoxRESTManager != null )
            {
                try
                {
                    String fileName = pathToDocument.Substring( pathToDocument.LastIndexOf( "\\" ) + 1 );
                    // Images go to the Photos folder and all other files go to the Documents
                    // folder. Both folder IDs come from GetFolderIDs.
                    if (isImage)
                    {
                        m_UtilitiesManager.DebugLogMessage("BoxNetManager::CopyDocumentToBox: Upload " + pathToDocument + "to " + m_DataManager.BoxNetPhotosID.ToString() + " with file name = " + fileName);
                        // Passes the ID of a same-named file already in that folder to UploadFile,
                        // or an empty string when there is none.
                        String fileID = GetFileID( m_DataManager.BoxNetPhotosID, fileName );
                        m_oBoxRESTManager.UploadFile(pathToDocument, fileName, m_DataManager.BoxNetPhotosID, fileID);
                    }
                    else
                    {
                        m_UtilitiesManager.DebugLogMessage("BoxNetManager::CopyDocumentToBox: Upload " + pathToDocument + "to " + m_DataManager.BoxNetDocumentsID.ToString() + " with file name = " + fileName);
                        String fileID = GetFileID( m_DataManager.BoxNetDocumentsID, fileName );
                        m_oBoxRESTManager.UploadFile(pathToDocument, fileName, m_DataManager.BoxNetDocumentsID, fileID );
                    }
                }
                catch (Exception e)
                {
                    e.HelpLink = "";
                    m_UtilitiesManager.DebugLogMessage("BoxNetManager::CopyDocumentToBox: Exception = \r\n" + e.ToString());
                }
            }
            m_UtilitiesManager.DebugLogMessage("BoxNetManager::CopyDocumentToBox: Exiting");

        }


        /// <summary>
        /// Needs both the authenticated flag and a non-empty access token. It is false when
        /// BoxRESTManager was never created.
        /// </summary>
        public bool IsAuthenticated()
        {
            m_UtilitiesManager.DebugLogMessage("BoxNetManager::IsAuthenticated: Enter");
            if ( m_oBoxRESTManager != null )
            {
                m_UtilitiesManager.DebugLogMessage("BoxNetManager::IsAuthenticated: Exiting - returning {0}", (m_DataManager.BoxNetAuthenticated && !m_DataManager.BoxNetAccessToken.Equals("")));
                return ( m_DataManager.BoxNetAuthenticated && !m_DataManager.BoxNetAccessToken.Equals("") );
            }
            m_UtilitiesManager.DebugLogMessage("BoxNetManager::IsAuthenticated: Exiting - returning False");
            return false;
        }

        /// <summary>
        /// Runs when the browser hits the local redirect URI. It stores the value of the URL's last
        /// query parameter as the auth code, then kills the browser and closes the listener.
        /// </summary>
        public static void ListenerCallback(IAsyncResult result)
        {
            try
            {
                System.Net.HttpListener listener = (System.Net.HttpListener)result.AsyncState;

                // A closed listener reports false here, so a callback that fires after
                // AbortListener returns without calling EndGetContext.
                if (listener.IsListening)
                {
                    // Call EndGetContext to complete the asynchronous operation.
                    HttpListenerContext context = listener.EndGetContext(result);

                    string sURL = context.Request.RawUrl;

                    // find access_code|error index: the last parameter, after '&' or, alone, '?'
                    int index = sURL.LastIndexOfAny(new char[] { '&', '?' });
                    int urlLen = sURL.Length;
                    String sSubstring = "";
                    // For RawUrl "/oauth2callback/?state=s&code=abc", LastIndexOfAny finds '&',
                    // and the loop collects "&code" and stops on '='. Substring(index + 1) then
                    // yields "abc". With no '&' or '?', index is -1 and nothing is stored; with no
                    // '=' after it, index ends at urlLen and neither branch runs.
                    while (index >= 0 && index < urlLen && sURL[index] != '=')
                    {
                        sSubstring += sURL[index];
                        index++;
                    }

                    if (index < urlLen && sSubstring.Contains("code"))
                    {
                        string accessCode = sURL.Substring(index + 1);
                        m_DataManager.BoxNetAuthCode = accessCode;
                    }
                    else if (index < urlLen && sSubstring.Contains("error"))
                    {
                        string accessCode = sURL.Substring(index + 1);
                        m_DataManager.BoxNetAuthCode = accessCode;
                    }

                    // Killing the browser lets BrowserLauncher.OpenUrl see that the process is
                    // gone and go on to FinishAuthentication.
                    if (!m_BrowserProcess.HasExited)
                    {
                        m_BrowserProcess.Kill();
                    }

                    AbortListener();
                }
            }

            catch (Exception e)
            {
                e.HelpLink = "";
            }
        }

        /// <summary>
        /// Called both by ListenerCallback and by BrowserLauncher after its wait. The null check
        /// and the reset make the second call do nothing.
        /// </summary>
        public static void AbortListener()
        {
            if (m_listener != null)
            {
                m_listener.Close();
                m_listener = null;
            }
        }

        /// <summary>
        /// Launches the browser prompting the user to authenticate and allow our app to access their box.com account
        /// </summary>
        /// <returns></returns>
        public void StartAuthentication()
        {
            m_UtilitiesManager.DebugLogMessage("BoxNetManager::StartAuthentication: Enter");
            if (m_oBoxRESTManager != null && m_oBrowserLauncher != null)
            {
                try
                {
                    // Used both as the listener prefix and as the redirect_uri in the authorize
                    // URL. HttpListener requires prefixes to end in '/'.
                    String redirect_uri = "http://localhost/oauth2callback/";
 
                    // Clearing the token makes IsAuthenticated return false, so
                    // PollBoxNetForPrintJobs skips its work while sign-in is under way.
                    m_DataManager.BoxNetAccessToken = "";

                    m_listener = new System.Net.HttpListener();
                    m_listener.Prefixes.Add(redirect_uri);
                    m_listener.Start();
                    // Listening starts before the browser opens, so the redirect cannot arrive
                    // while nothing is listening.
                    m_listener.BeginGetContext(ListenerCallback, m_listener);

                    // Construct redirect url
                    String redirectURL = "https://www.box.com/api/oauth2/authorize?";
                    redirectURL += "response_type=code";
                    redirectURL += "&client_id=" + API_KEY;
                    redirectURL += "&redirect_uri=" + redirect_uri;

                    // OpenUrl blocks for up to 120 seconds while the browser is open and then
                    // calls FinishAuthentication itself. This method therefore returns only after
                    // the whole sign-in has run.
                    m_oBrowserLauncher.OpenUrl(redirectURL);
                                   
                }
                catch (Exception e)
                {
                    e.HelpLink = "";
                }
            }
            m_UtilitiesManager.DebugLogMessage("BoxNetManager::StartAuthentication: Exiting");

        }


        /// <summary>
        /// Is the user access Denied?
        /// </summary>
        /// <returns></returns>
        public bool IsAccessDenied()
        {
            // Throws if BoxNetAuthCode is null; FinishAuthentication checks for null before it
            // calls here.
            return ( m_DataManager.BoxNetAuthCode.Contains( "access_denied" ) );
        }

        /// <summary>
        /// Gets the authentication tokens.
        /// </summary>
        /// <returns></returns>
        public void FinishAuthentication()
        {
            m_UtilitiesManager.DebugLogMessage("BoxNetManager::FinishAuthentication: Enter");
            if (m_oBoxRESTManager != null)
            {
                try
                {
                    if (m_DataManager.BoxNetAuthCode != null && m_DataManager.BoxNetAuthCode.Length > 0 && !IsAccessDenied())
                    {
                        // Stores whether the token exchange succeeded. IsAuthenticated also needs
                        // a non-empty access token, so this flag alone does not enable polling.
                        m_DataManager.BoxNetAuthenticated = m_oBoxRESTManager.GetAuthenticationTokens(m_DataManager.BoxNetAuthCode, API_KEY, API_SECRET);
                    }
                }
                catch (Exception e)
                {
                    e.HelpLink = "";
                }
            }
            m_UtilitiesManager.DebugLogMessage("BoxNetManager::FinishAuthentication: Exiting");
        }

        /// <summary>
        /// Find "Obrefen PrintBack" folder ID and "Print Queue" ID.
        /// If folder doesn't exist, Create one and retrieve the ID. 
        /// </summary>
        private void GetFolderIDs()
        {
            m_UtilitiesManager.DebugLogMessage("BoxNetManager::GetFolderIDs: Enter");
            try
            {
                if (m_oBoxRESTManager != null)
                {
                    // "0" is the ID Box gives the account's root folder, so the search starts at
                    // the top level.
                    BoxFolderItems boxFolderItems = m_oBoxRESTManager.GetFolderItems("0");

                    if (boxFolderItems != null)
                    {
                        // All IDs are cleared first, so IDs from a deleted or renamed folder do
                        // not survive the rescan.
                        m_DataManager.BoxNetPrintBackID = "";
                        m_DataManager.BoxNetPrintQueueID = "";
                        m_DataManager.BoxNetDocumentsID = "";
                        m_DataManager.BoxNetPhotosID = "";
                        m_DataManager.BoxNetLogFileID = "";

                        // foreach evaluates boxFolderItems.entries once, so reassigning the
                        // variable inside the loop does not change what this loop walks.
                        foreach (BoxEntry item in boxFolderItems.entries)
                        {
                            if (item.name.Equals("Obrefen PrintBack"))
                            {
                                m_DataManager.BoxNetPrintBackID = item.id;
                                boxFolderItems = m_oBoxRESTManager.GetFolderItems(item.id);
                                if (boxFolderItems != null)
                                {
                                    foreach (BoxEntry subItem in boxFolderItems.entries)
                                    {
                                        if (subItem.name.Equals("Print Queue"))
                                        {
                                            m_DataManager.BoxNetPrintQueueID = subItem.id;

                                            // Check to see if we have a log file in the print queue to use
                                            String logID = GetFileID(m_DataManager.BoxNetPrintQueueID, "Obrefen PrintBack.log");
                                            if (logID.Length > 0)
                                            {
                                                m_DataManager.BoxNetLogFileID = logID;
                                            }
                                        }
                                        else if (subItem.name.Equals("Documents"))
                                        {
                                            m_DataManager.BoxNetDocumentsID = subItem.id;
                                        }
                                        else if (subItem.name.Equals("Photos"))
                                        {
                                            m_DataManager.BoxNetPhotosID = subItem.id;
                                        }
                                    }
                                }
                            }
                        }

                        // Missing folders are created in this order because the three subfolders
                        // need the parent's ID. If the parent could not be found or created, they
                        // are skipped.
                        if (m_DataManager.BoxNetPrintBackID.Length == 0)
                        {
                            BoxObjectInfo folder = m_oBoxRESTManager.CreateFolder("Obrefen PrintBack", "0");

                            m_DataManager.BoxNetPrintBackID = folder.id;
                        }
                        if (m_DataManager.BoxNetPrintQueueID.Length == 0 && m_DataManager.BoxNetPrintBackID.Length > 0)
                        {
                            BoxObjectInfo folder = m_oBoxRESTManager.CreateFolder("Print Queue", m_DataManager.BoxNetPrintBackID);

                            m_DataManager.BoxNetPrintQueueID = folder.id;
                        }
                        if (m_DataManager.BoxNetDocumentsID.Length == 0 && m_DataManager.BoxNetPrintBackID.Length > 0)
                        {
                            BoxObjectInfo folder = m_oBoxRESTManager.CreateFolder("Documents", m_DataManager.BoxNetPrintBackID);

                            m_DataManager.BoxNetDocumentsID = folder.id;
                        }
                        if (m_DataManager.BoxNetPhotosID.Length == 0 && m_DataManager.BoxNetPrintBackID.Length > 0)
                        {
                            BoxObjectInfo folder = m_oBoxRESTManager.CreateFolder("Photos", m_DataManager.BoxNetPrintBackID);

                            m_DataManager.BoxNetPhotosID = folder.id;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                e.HelpLink = "";
            }
            m_UtilitiesManager.DebugLogMessage("BoxNetManager::GetFolderIDs: Exiting");
        }

        /// <summary>
        /// Describes one queued job: the Box folder holding it, its document and ticket files, and
        /// the local folder they are downloaded into. printJobReady is set only when both files
        /// were found.
        /// </summary>
        private struct PrintJob
        {
            public string jobBasePath;

            public string jobFolderName;
            public string jobFolderID;

            public string documentID;
            public string documentName;

            public string ticketID;
            public string ticketName;
            public bool printJobReady;

        }

        /// <summary>
        /// Treats each entry in the queue as a job folder and lists it. The first folder in which
        /// both a ticket and a recognised document have been seen is returned at once. If none
        /// qualifies, the result has printJobReady false.
        /// </summary>
        private PrintJob GetNextAvailablePrintJob(BoxFolderItems folderItems)
        {
            m_UtilitiesManager.DebugLogMessage("BoxNetManager::GetNextAvailablePrintJob: Enter");
            String sExtension = null;

            PrintJob printJob = new PrintJob();
            printJob.printJobReady = false;

            foreach (BoxEntry item in folderItems.entries)
            {
                bool bHaveTicketFile = false;
                bool bHaveDocumentFile = false;

                BoxFolderItems boxFolderItems = m_oBoxRESTManager.GetFolderItems(item.id);

                if (boxFolderItems != null && boxFolderItems.entries.Count > 0)
                {
                    foreach (BoxEntry subItem in boxFolderItems.entries)
                    {
                        sExtension = m_UtilitiesManager.GetFileExtension(subItem.name);

                        // The extension must equal one of these strings exactly. Files with other
                        // extensions are ignored and do not block the job.
                        switch (sExtension)
                        {
                            case "ticket":
                                bHaveTicketFile = true;
                                printJob.ticketID = subItem.id;
                                printJob.ticketName = subItem.name;
                                break;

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
                                bHaveDocumentFile = true;
                                printJob.documentID = subItem.id;
                                printJob.documentName = subItem.name;
                                break;
                        }

                        // Checked after every file, so the job is returned as soon as the folder
                        // has shown both kinds. With files doc1, doc2 and ticket, doc2 is the
                        // document that gets returned.
                        if (bHaveDocumentFile)
                        {
                            if (bHaveTicketFile)
                            {
                                // A new GUID per job keeps the downloads of separate jobs in
                                // separate local folders.
                                printJob.jobBasePath = m_sBasePrintJobPath + "\\" + System.Guid.NewGuid().ToString();
                                printJob.printJobReady = true;
                                printJob.jobFolderName = item.name;
                                printJob.jobFolderID = item.id;
                                return printJob;
                            }
                        }
                    }
                }
            }

            m_UtilitiesManager.DebugLogMessage("BoxNetManager::GetNextAvailablePrintJob: Exiting - returning {0}", printJob);
            return printJob;
        }

        /// <summary>
        /// Returns true once the current time is within 6,000,000,000 ticks of the stored
        /// expiration. At 100 ns per tick that is 600 seconds, which is the ten-minute margin.
        /// </summary>
        private bool TimeToRefreshToken()
        {
            bool bRefresh = false;

            if (DateTime.Now.Ticks >= (m_DataManager.BoxNetAccessTokenExpiration - 6000000000))  // 10 minutes early to be safe
            {

                bRefresh = true;
            }

            return bRefresh;
        }


        /// <summary>
        /// Polls Box.com for print job. If it finds one, downloads it, prints it, and deletes from Box.com server.
        /// </summary>
        public void PollBoxNetForPrintJobs()
        {
            m_UtilitiesManager.DebugLogMessage("BoxNetManager::PollBoxNetForPrintJobs: Enter");
            try
            {
                // The refresh comes before the IsAuthenticated check, so a token about to expire
                // is replaced before it is used.
                if (TimeToRefreshToken())
                {
                    m_oBoxRESTManager.RefreshAuthenticationTokens(m_DataManager.BoxNetRefreshToken, API_KEY, API_SECRET);
                }

                if (IsAuthenticated())
                {
                    // A null listing is handled below by rescanning the folders; an empty queue
                    // does nothing.
                    BoxFolderItems boxFolderItems = m_oBoxRESTManager.GetFolderItems(m_DataManager.BoxNetPrintQueueID);

                    if (boxFolderItems != null && boxFolderItems.entries.Count > 0)
                    {
                        PrintJob printJob = GetNextAvailablePrintJob(boxFolderItems);

                        if (printJob.printJobReady)
                        {
                            System.IO.Directory.CreateDirectory(printJob.jobBasePath);

                            // A NotFound result decrements retries and sleeps 2 s. Four NotFound
                            // results in a row give four attempts and 8 s of sleep before the loop
                            // ends. Any other status ends the loop at once.
                            int retries = 4;

                            // if we just authenticated the Obrefen Printback Agent, sometimes the document is not yet visible due to a slight delay
                            // just retry a few times before giving up
                           
                            HttpStatusCode result;
                            do
                            {
                                result = m_oBoxRESTManager.DownloadFile( printJob.documentID, printJob.jobBasePath, printJob.documentName );
                                if ( result == HttpStatusCode.NotFound )
                                {
                                    retries--;
                                    Thread.Sleep( 2000 );
                                }

                            } while (result == HttpStatusCode.NotFound && retries > 0);
                            // result is reused for the ticket download, so the document's status
                            // is kept here for the check below.
                            HttpStatusCode documentResult = result;

                            retries = 4;
                            do
                            {
                                result = m_oBoxRESTManager.DownloadFile( printJob.ticketID, printJob.jobBasePath, printJob.ticketName );
                                if (result == HttpStatusCode.NotFound)
                                {
                                    retries--;
                                    Thread.Sleep( 2000 );
                                }
                            }
                            while (result == HttpStatusCode.NotFound && retries > 0);

                            // A job whose files did not both arrive stays on Box for a later poll.
                            if (documentResult != HttpStatusCode.OK || result != HttpStatusCode.OK)
                            {
                                // Partial downloads are removed so the next poll starts from an
                                // empty folder.
                                m_UtilitiesManager.RemoveJobFromDisk(printJob.jobBasePath);
                            }
                            else
                            {
                                // Both callbacks are registered just before PrintDocument, so
                                // PrintManager can upload the history log and copies to Box while
                                // it prints.
                                m_PrintManager.SetBoxNetHistoryLogCallback( new BoxUpdateHistoryLogDelegateMethod(UpdateHistoryLog) );
                                m_PrintManager.SetBoxNetCopyDocumentsCallback (new BoxCopyDocumentsDelegateMethod(CopyDocumentToBox));
                                m_PrintManager.PrintDocument( printJob.jobBasePath, printJob.documentName, m_sHistoryLogPath, false );

                                // Delete print job from Box.com
                                m_oBoxRESTManager.Delete(printJob.jobFolderID, BoxDeleteType.Folder);
                            }
                        }
                    }
                    // get sub folders failed - possibly it was deleted
                    else if (boxFolderItems == null)
                    {
                        // Rediscovers or recreates the folders so the next poll uses valid IDs.
                        GetFolderIDs();
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure ends this poll after logging. The next call starts again from the
                // token check.
                m_UtilitiesManager.DebugLogMessage("BoxNetManager::PollBoxNetForPrintJobs: Exception\r\n" + e.ToString());
                e.HelpLink = "";
            }
            m_UtilitiesManager.DebugLogMessage("BoxNetManager::PollBoxNetForPrintJobs: Exiting");
        }
    }
}
