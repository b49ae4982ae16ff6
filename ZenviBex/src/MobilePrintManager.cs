/*
 * Drives mobile printing through a MobilePrintClient. The constructor restores a saved session
 * string, and each PollMobilePrintForJobs call either registers, downloads pending print commands
 * or authenticates. Each command is written into a fresh GUID-named folder under the print job
 * path as a document plus a .ticket file holding the print options, and is then passed to
 * PrintManager, which reports status back through UpdateStatus. State between calls lives in
 * SafeDataManager: the session string, MobilePrintAuthChanged, which asks the next poll to
 * register, and MobilePrintStopPolling, which is set on a 401 during authentication.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Utilities;
using MobilePrintAPI;

namespace ZenviBex
{
    /*
     * Class: MobilePrintManager
     * Purpose: This class takes care of Mobile Print Registration
     */
    public class MobilePrintManager
    {
        #region Public Data Types
        /// <summary>
        /// Has the same signature as UpdateStatus, which the constructor hands to PrintManager as
        /// its status callback.
        /// </summary>
        public delegate void MobilePrintUpdateStatusDelegateMethod(Guid commandID, MobilePrintAPI.StatusReasonEnumList reason, MobilePrintAPI.StatusEnumList status, string message);
        #endregion Public Data Types
        #region Private Member Variables

        /// <summary>
        /// Created in the constructor; every server call goes through it, and it holds the session
        /// and error state that GetErrorDetails and GetErrorResult read back.
        /// </summary>
        private MobilePrintAPI.MobilePrintClient m_oClient;

        /// <summary>
        /// private member for the manager's data instance
        /// </summary>
        private SafeDataManager m_DataManager;

        /// <summary>
        /// private member for the manager's utilities instance
        /// </summary>
        private UtilitiesManager m_UtilitiesManager;

        private PrintManager m_PrintManager;

        /// <summary>
        /// Read once at construction; every job folder created by polling goes under this path, so
        /// a later change to PrintJobPath in SafeDataManager does not affect this instance.
        /// </summary>
        private string m_PrintJobPath;

        #endregion Private Member Variables

        #region Constructors
        /*
         * Constructor
         * initial values are sent in and stored for later use
         * additional setup is performed to create a client instance for use by the other methods
         */
        public MobilePrintManager(SafeDataManager dataManager, UtilitiesManager utilitiesManager, PrintManager printManager)
        {
            m_DataManager = dataManager;
            m_UtilitiesManager = utilitiesManager;
            m_PrintManager = printManager;
            m_UtilitiesManager.DebugLogMessage("MobilePrintManager::Constructor: Entering");

            // create the MobilePrintClient instance
            m_oClient = new MobilePrintAPI.MobilePrintClient(m_DataManager, m_UtilitiesManager);

            // check if there is an existing result session string
            string authResult = m_DataManager.MobilePrintResult;
            // Loading the session string that DoAuthentication saved on an earlier run lets the
            // client reuse that session; a null or empty value is not passed on.
            if (authResult != null && authResult.Length > 0)
            {
                m_oClient.SetSessionAuthResultStr(authResult);
            }

            m_PrintJobPath = m_DataManager.PrintJobPath;

			if (null != m_PrintManager)
			{
				// Registers UpdateStatus so that PrintManager can report job status by command ID;
				// without a PrintManager no status is sent from here.
				m_PrintManager.SetMobilePrintUpdateStatusCallback(UpdateStatus);
			}


            m_UtilitiesManager.DebugLogMessage("MobilePrintManager::Constructor: Exiting");
        }
        #endregion Constructors

        #region Public Methods
        /*
         * Method:      GetErrorDetails
         * Description: gets the error details if an exception is thrown
         * Parameters:  none
         * Returns:     error text as a string
         */
        public string GetErrorDetails()
        {
            // Returns the client's text for its last error, or null when there is no client.
            if (null == m_oClient)
            {
                return null;
            }
            return m_oClient.GetErrorDetails();
        }

        public void UpdateStatus(Guid commandID, StatusReasonEnumList reason, StatusEnumList status, string message)
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintManager::UpdateStatus: Entering");
            if (null == m_oClient)
            {
                return;
            }
            // Allows up to three attempts with doubling waits: the first failure sleeps 5000 ms,
            // the second 10000 ms and the third 20000 ms before giving up. An update that keeps
            // failing therefore blocks the calling thread for about 35 seconds and is then
            // dropped, and no error reaches the caller.
            int retry = 3;
            int retryTime = 5000;
            
            UpdateJobInfo updatedJob = new UpdateJobInfo();
            updatedJob.CommandId = commandID;
            updatedJob.Reason = reason;
            updatedJob.Status = status;
            updatedJob.Message = message;

            while (retry > 0)
            {
                try
                {
                    m_oClient.UpdateJob(updatedJob);
                    // Setting the counter to zero is what ends the loop after a successful send.
                    retry = 0;
                }
                catch (Exception e)
                {
                    e.HelpLink = "";
                    System.Threading.Thread.Sleep(retryTime);
                    retry--;
                    retryTime *= 2;
                }
            }
            m_UtilitiesManager.DebugLogMessage("MobilePrintManager::UpdateStatus: Exiting");

        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Runs email-based authentication with the address, server and UI parameters stored in
        /// SafeDataManager. Only when the last step completes is the session string saved and
        /// MobilePrintAuthChanged set, and that flag makes the next PollMobilePrintForJobs register
        /// the application.
        /// </summary>
        private void DoAuthentication()
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintManager::DoAuthentication: Entering");

            Dictionary<string, string> authParameters = m_DataManager.MobliePrintAuthParameters;
            // Without stored UI parameters the final step cannot be fed, so nothing is attempted.
            if (null == authParameters)
            {
                return;
            }

            MobilePrintAPI.EmailLookupRequest emailAuthRequest = new MobilePrintAPI.EmailLookupRequest();
            emailAuthRequest.Email = m_DataManager.MobilePrintEmailAddress;
            emailAuthRequest.EnableNewUser = false;
            emailAuthRequest.NewUser = false;
            emailAuthRequest.EnableResetCompanyCode = false;
            emailAuthRequest.ResetCompanyCode = false;

            try
            {
                bool continueAuthentication = m_oClient.StartAuthentication(emailAuthRequest, m_DataManager.MobilePrintServerAddress);
                // A true result returns before SetUIParameters and the last step, so this call
                // stores nothing and leaves MobilePrintAuthChanged unchanged.
                if (continueAuthentication)
                {
                    return;
                }
                m_oClient.SetUIParameters(authParameters);
                m_oClient.AuthenticationLastStep();

                // store the string for session authentication string for the next run
                m_DataManager.MobilePrintResult = m_oClient.GetSessionAuthResultStr();

                // Post authentication cleanup tasks.
                m_DataManager.MobilePrintAuthChanged = true;
            }
            catch (Exception ex)
            {
                ex.HelpLink = "";
                try
                {
                    // If the client id was not a valid client id, then stop polling.
                    MobilePrintAPI.ErrorResult error = m_oClient.GetErrorResult();
                    // Setting MobilePrintStopPolling makes later polls skip all server work until
                    // MobilePrintAuthChanged is set again and registration succeeds; reading the
                    // error sits in its own try because it can fail too.
                    if (null != error && error.Code.Contains("401"))
                    {
                        m_DataManager.MobilePrintStopPolling = true;
                    }
                }
                catch (Exception e)
                {
                    e.HelpLink = "";
                }
            }
            m_UtilitiesManager.DebugLogMessage("MobilePrintManager::DoAuthentication: Exiting");
        }

        /*
        * Method:      PollMobilePrintForJobs
        * Description: Polls the MobilePrint server for jobs and starts the print process.
        *              If Session String is not available, it starts the authentication process
        * Parameters:  None
        * Returns:     NONE
        */
        public void PollMobilePrintForJobs()
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintManager::PollMobilePrintForJobs: Entering");

            try
            {
                if (null != m_oClient)
                {

                    // Do we need to register the job application again.
                    if (m_DataManager.MobilePrintAuthChanged)
                    {
                        // When a new session has been stored, it is loaded into the client and the
                        // application registers with the MIME types from GetRegistration, which
                        // also clears any stop-polling state.
                        string authResult = m_DataManager.MobilePrintResult;
                        if (authResult != null && authResult.Length > 0)
                        {
                            m_oClient.SetSessionAuthResultStr(authResult);
                            m_oClient.Register(GetRegistration());
                            m_DataManager.MobilePrintStopPolling = false;
                        }
                        // The flag is cleared even when no session string is stored. If Register
                        // throws, this line is skipped, the flag stays set, and the next poll
                        // tries the registration again.
                        m_DataManager.MobilePrintAuthChanged = false;
                    }

                    if (!m_DataManager.MobilePrintStopPolling)
                    {
                        // When the client is authenticated but not registered, neither branch
                        // runs, and registration waits until MobilePrintAuthChanged is set.
                        if (m_oClient.IsAuthenticated() && m_oClient.IsRegistered())
                        {
                            // Commands are handled in order with a 5 second pause after each one,
                            // so n commands hold the polling thread for about 5n seconds. An
                            // exception on any command skips the rest of the batch and goes to the
                            // catch below.
                            System.Collections.Generic.List<MobilePrintAPI.WorkerPrintCommand> commands = m_oClient.GetCommands();

                            // Write commands to jobs folder and print

                            foreach (WorkerPrintCommand command in commands)
                            {
                                // Each command gets its own new GUID folder, so two commands with
                                // the same display name never write into the same place.
                                String dir = m_PrintJobPath + "\\" + Guid.NewGuid().ToString();
                                if (!Directory.Exists(dir))
                                {
                                    Directory.CreateDirectory(dir);

                                }
                                String jobFileName = GetFileName(command);
                                String jobFilePath = dir + "\\" + jobFileName;
                                byte[] jobPdfBytes = m_oClient.GetDocument(command.CommandId);
                                File.WriteAllBytes(jobFilePath, jobPdfBytes);

                                String ticket = command.PrintOptions;
                                // The ticket is written beside the document as name.ext.ticket,
                                // the naming that FolderPrintPathManager strips at the last dot;
                                // e.g. folder\report.pdf gets folder\report.pdf.ticket, holding
                                // the PrintOptions text as UTF-8 bytes.
                                File.WriteAllBytes(jobFilePath + "." + "ticket", new System.Text.UTF8Encoding().GetBytes(ticket));
                                // Here the third argument is the command ID as a string, whereas
                                // FolderPrintPathManager passes its watched folder path in that
                                // position.
                                m_PrintManager.PrintDocument(dir, jobFileName, command.CommandId.ToString(), false);

                                // pause for a little before retrieving next file.
                                System.Threading.Thread.Sleep(5000);
                            }
                        }
                        else if (!m_oClient.IsAuthenticated())
                        {
                            // Authentication is tried only when the client reports no valid
                            // session. A successful run sets MobilePrintAuthChanged, so
                            // registration follows on the next poll rather than in this one.
                            DoAuthentication();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                e.HelpLink = "";
                try
                {
                    MobilePrintAPI.ErrorResult error = m_oClient.GetErrorResult();
                    // A 401 error while the client reports itself registered triggers a new
                    // DoAuthentication within this same call; any failure during that attempt is
                    // swallowed.
                    if (null != error && error.Code.Contains("401") && m_oClient.IsRegistered())
                    {
                        DoAuthentication();
                    }
                }
                catch (Exception e2)
                {
                    e2.HelpLink = "";
                }

            }
            m_UtilitiesManager.DebugLogMessage("MobilePrintManager::PollMobilePrintForJobs: Exiting");
        }

        /*
        * Method:        GetFileExtension(String mimeType)
        * Description:   Returns the file extension based on the document type.
        * Parameters:    mimetype - mime type of the document
        * Returns:       File extension
        */
        private String GetFileExtension(String mimeType)
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintManager::GetFileExtension: Entering");

            String fileExtension = null;
            // Every type offered in GetRegistration has a case here. Any other type, including
            // null, falls to the default and is saved as .pdf, and two spellings each map to .jpg
            // and to .png.
            switch (mimeType)
            {
                case "application/vnd.openxmlformats-officedocument.wordprocessingml.document":
                    fileExtension = ".docx";
                    break;
                case "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet":
                    fileExtension = ".xlsx";
                    break;
                case "application/vnd.openxmlformats-officedocument.presentationml.presentation":
                    fileExtension = ".pptx";
                    break;
                case "application/msword":
                    fileExtension = ".doc";
                    break;
                case "application/vnd.ms-excel":
                    fileExtension = ".xls";
                    break;
                case "application/vnd.ms-powerpoint":
                    fileExtension = ".ppt";
                    break;
                case "text/plain":
                    fileExtension = ".txt";
                    break;
                case "application/rtf":
                    fileExtension = ".rtf";
                    break;
                case "application/pdf":
                    fileExtension = ".pdf";
                    break;
                case "application/jpg":
                case "image/jpeg":
                    fileExtension = ".jpg";
                    break;
                case "application/png":
                case "image/png":
                    fileExtension = ".png";
                    break;
                default:
                    fileExtension = ".pdf";
                    break;
            }
            m_UtilitiesManager.DebugLogMessage("MobilePrintManager::GetFileExtension: Exiting with extension = {0}", fileExtension);
            return fileExtension;
        }


        /*
        * Method:       GetFileNameWithoutExtension(String fileNameWithExtension)
        * Description:  Get only filename from full name with extension
        * Parameters:  fileNameWithExtension - full filename with extension
        * Returns:      lower case filename without extension, or null on error
        */
        String GetFileNameWithoutExtension(String fileNameWithExtension)
        {
            try
            {
                char[] delimiter = { '.' };
                string[] splitName = fileNameWithExtension.Split(delimiter);
                // Joins every dot-separated part except the last, so only the final extension is
                // dropped: "Q3.Report.PDF" becomes "q3.report". A name without a dot, such as
                // "notes", stays whole because Math.Max keeps at least one part, and a null name
                // throws inside the try and gives null.
                string fileName = String.Join(".", splitName, 0, Math.Max(1, splitName.Length - 1));
                return fileName.ToLower();
            }
            catch (Exception e)
            {
                e.HelpLink = "";
                return null;
            }
        }

        /*
        * Method:       GetFileName(WorkerPrintCommand command)
        * Description:  Gets the filename from command
        * Parameters:  command - WorkerCommand object
        * Returns:      filename with extension
        */
        private String GetFileName(WorkerPrintCommand command)
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintManager::GetFileName: Entering");
            m_UtilitiesManager.DebugLogMessage("MobilePrintManager::GetFileName: command Values:");

            m_UtilitiesManager.DebugLogMessage("MobilePrintManager::GetFileName: \tCommandId = {0}", command.CommandId);
            m_UtilitiesManager.DebugLogMessage("MobilePrintManager::GetFileName: \tDisplayName = {0}", command.DisplayName);
            m_UtilitiesManager.DebugLogMessage("MobilePrintManager::GetFileName: \tMimeType = {0}", command.MimeType);
            m_UtilitiesManager.DebugLogMessage("MobilePrintManager::GetFileName: \tPrintOptions = \r\n{0}", command.PrintOptions);
            m_UtilitiesManager.DebugLogMessage("MobilePrintManager::GetFileName: \tQueueName = {0}", command.QueueName);
            m_UtilitiesManager.DebugLogMessage("MobilePrintManager::GetFileName: \tRegistrationId = {0}", command.RegistrationId);

            String fileName = command.DisplayName;
            // The extension always comes from the MIME type, not from the display name:
            // "Budget.XLSX" sent with the spreadsheet type gives "budget" + ".xlsx" =
            // "budget.xlsx". A null display name leaves only the extension, e.g. ".pdf".
            fileName = GetFileNameWithoutExtension(fileName);

            String ext = GetFileExtension(command.MimeType);
            fileName += ext;

            m_UtilitiesManager.DebugLogMessage("MobilePrintManager::GetFileName: Exiting with fileName = {0}", fileName);
            return fileName;
        }

        /// <summary>
        /// Returns the installed Word version as a number by starting Word through COM, reading its
        /// Version string and quitting it. Any failure, including running on Mono, yields 0, and
        /// GetRegistration then adds no Word types.
        /// </summary>
        private float GetWordVersion()
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintManager::GetWordVersion: Entering");

            Object oMissing = Type.Missing;
            float version = 0;
            try
            {
                if (Type.GetType("Mono.Runtime") != null) throw new PlatformNotSupportedException(); // no COM on Mono: activation would end the process
                Guid applicationClsid = new Guid("000209FF-0000-0000-C000-000000000046");
                Microsoft.Office.Interop.Word.Application objWord = (Microsoft.Office.Interop.Word.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(applicationClsid));

                objWord.Visible = false;

                // Parsing with the invariant culture reads a version such as "16.0" as 16 whatever
                // the machine's locale. The cast to _Application that follows is needed because
                // Application also has an event named Quit.
                version = float.Parse(objWord.Version, System.Globalization.CultureInfo.InvariantCulture);
                ((Microsoft.Office.Interop.Word._Application)objWord).Quit(ref oMissing, ref oMissing, ref oMissing);
            }
            catch (Exception e)
            {
                e.HelpLink = "";
            }

            m_UtilitiesManager.DebugLogMessage("MobilePrintManager::GetWordVersion: Exiting");
            return version;
        }

        /// <summary>
        /// Uses the same approach as GetWordVersion for Excel, and returns 0 on any failure.
        /// </summary>
        private float GetExcelVersion()
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintManager::GetExcelVersion: Entering");

            float version = 0;
            try
            {
                if (Type.GetType("Mono.Runtime") != null) throw new PlatformNotSupportedException(); // no COM on Mono: activation would end the process
                Guid applicationClsid = new Guid("00024500-0000-0000-C000-000000000046");
                Microsoft.Office.Interop.Excel.Application objExcel = (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(applicationClsid));

                objExcel.Visible = false;

                version = float.Parse(objExcel.Version, System.Globalization.CultureInfo.InvariantCulture);
                objExcel.Quit();
            }
            catch (Exception e)
            {
                e.HelpLink = "";
            }

            m_UtilitiesManager.DebugLogMessage("MobilePrintManager::GetExcelVersion: Exiting");
            return version;
        }

        /// <summary>
        /// Reports whether any process named POWERPNT is running, comparing names
        /// case-insensitively; only whether the count is zero matters.
        /// </summary>
        private bool IsProcessOpen()
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintManager::IsProcessOpen: Entering");

            string name = "POWERPNT";
            int cnt = 0;
            System.Diagnostics.Process[] AllProcesses = System.Diagnostics.Process.GetProcesses();
            foreach (System.Diagnostics.Process clsProcess in AllProcesses)
            {
                if (clsProcess.ProcessName.ToLower().Equals(name.ToLower()))
                {
                    cnt++;
                }
            }
            m_UtilitiesManager.DebugLogMessage("MobilePrintManager::IsProcessOpen: Exiting");
            if (cnt > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Works like GetWordVersion for PowerPoint, but first checks for a running POWERPNT
        /// process. The automated window is minimized only when no such process existed beforehand,
        /// and Quit is called in either case; any failure returns 0.
        /// </summary>
        private float GetPowerPointVersion()
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintManager::GetPowerPointVersion: Entering");

            float version = 0;

            try
            {
                bool isOpenPowerPoint = IsProcessOpen();

                if (Type.GetType("Mono.Runtime") != null) throw new PlatformNotSupportedException(); // no COM on Mono: activation would end the process
                Guid applicationClsid = new Guid("91493441-5A91-11CF-8700-00AA0060263B");
                Microsoft.Office.Interop.PowerPoint.Application objPowerPoint = (Microsoft.Office.Interop.PowerPoint.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(applicationClsid));

                if (!isOpenPowerPoint)
                {
                    objPowerPoint.WindowState = Microsoft.Office.Interop.PowerPoint.PpWindowState.ppWindowMinimized;
                }

                version = float.Parse(objPowerPoint.Version, System.Globalization.CultureInfo.InvariantCulture);
                objPowerPoint.Quit();
            }
            catch (Exception e)
            {
                e.HelpLink = "";
            }

            m_UtilitiesManager.DebugLogMessage("MobilePrintManager::GetPowerPointVersion: Exiting");
            return version;
        }

        /// <summary>
        /// Builds the registration that PollMobilePrintForJobs sends: one queue with Color, Plex
        /// and Stapling all false, five MIME types that are always present, and Office types that
        /// depend on the detected versions. Word, Excel and PowerPoint are each started in turn
        /// through COM, so a call can take a while.
        /// </summary>
        public MobilePrintAPI.Registration GetRegistration()
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintManager::GetRegistration: Entering");

            MobilePrintAPI.Registration registration = new MobilePrintAPI.Registration();
            registration.Name = "PrintBack Client";
            registration.Queues = new List<LocalQueue>();

            registration.Queues.Add(new MobilePrintAPI.LocalQueue
            {
                Name = "PrintBack Queue",
                PrintCapabilities = new MobilePrintAPI.PrintCapabilities
                {
                    Color = false,
                    Plex = false,
                    Stapling = false
                }
            });

            registration.SupportedMimeTypes = new System.Collections.Generic.List<string>();
            registration.SupportedMimeTypes.Add(@"application/pdf");
            registration.SupportedMimeTypes.Add(@"application/jpg");
            registration.SupportedMimeTypes.Add(@"application/png");
            registration.SupportedMimeTypes.Add(@"text/plain");
            registration.SupportedMimeTypes.Add(@"application/rtf");

            float version = GetWordVersion();
            // The same thresholds apply to each application. A version of 12 or higher adds both
            // the legacy type and the Open XML type, 11 up to 12 adds only the legacy type, and
            // anything lower, including the 0 returned on failure, adds neither. For example, Word
            // reporting "16.0" adds application/msword and the wordprocessingml type.
            if (version >= 12)
            {
                registration.SupportedMimeTypes.Add(@"application/msword");
                registration.SupportedMimeTypes.Add(@"application/vnd.openxmlformats-officedocument.wordprocessingml.document");
            }
            else if (version >= 11)
            {
                registration.SupportedMimeTypes.Add(@"application/msword");
            }

            version = GetExcelVersion();
            if (version >= 12)
            {
                registration.SupportedMimeTypes.Add(@"application/vnd.ms-excel");
                registration.SupportedMimeTypes.Add(@"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
            }
            else if (version >= 11)
            {
                registration.SupportedMimeTypes.Add(@"application/vnd.ms-excel");
            }

            version = GetPowerPointVersion();
            if (version >= 12)
            {
                registration.SupportedMimeTypes.Add(@"application/vnd.ms-powerpoint");
                registration.SupportedMimeTypes.Add(@"application/vnd.openxmlformats-officedocument.presentationml.presentation");
            }
            else if (version >= 11)
            {
                registration.SupportedMimeTypes.Add(@"application/vnd.ms-powerpoint");
            }

            m_UtilitiesManager.DebugLogMessage("MobilePrintManager::GetRegistration: Adding the following mimeTypes:");
            foreach (String mimeType in registration.SupportedMimeTypes)
            {
                m_UtilitiesManager.DebugLogMessage("Type: {0}", mimeType);
            }

            m_UtilitiesManager.DebugLogMessage("MobilePrintManager::GetRegistration: Exiting");
            return registration;
        }
        #endregion Private Methods
    }
}
