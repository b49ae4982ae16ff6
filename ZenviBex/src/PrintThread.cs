/*
 * Carries one submitted print job through the native applications that can print it, then reports
 * the outcome and cleans up. The constructor derives the job file path, the ".out" result file
 * path and a per-job log file. RunThread holds the caller's lock for the whole job, tries each
 * application entry in turn, and launches it once per copy. For entries that wait for a response
 * it polls the result file for a "success" or "failure <type>" line until the entry's timeout. The
 * first entry that prints every copy ends the search; then a success or failure notification goes
 * out, the job directory is removed and the job count is decremented.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.IO;
using PrintJobSettings;
using Utilities;
using BoxRestLibrary;

namespace ZenviBex
{
    class PrintThread
    {
        /// <summary>
        /// The result file's first word is one of the two status values below; after "failure" the
        /// second word is one of the failure types, which pick the notification sent.
        /// </summary>
        private const string m_sOUTFILE_EXTENSION               = ".out";
        private const string m_sOUTFILE_STATUS_SUCCESS          = "success";
        private const string m_sOUTFILE_STATUS_FAILURE          = "failure";
        private const string m_sOUTFILE_STATUS_FAILURE_NO_APP   = "noapp";
        private const string m_sOUTFILE_STATUS_FAILURE_OPEN     = "open";
        private const string m_sOUTFILE_STATUS_FAILURE_MARGIN   = "margin";
        private const string m_sOUTFILE_STATUS_FAILURE_UNKNOWN  = "unknown";
        private const string m_sLOGFILE_EXTENSION               = ".log";
        /// <summary>
        /// Per-job logs go here, named after the part of the job file name before its first dot.
        /// </summary>
        private const string m_sLOGFILE_PATH = "c:\\Obrefen\\ObrefenMobileLogs\\JobLogs";

        /// <summary>
        /// Both callbacks stay null unless their setters run before RunThread, and each reaches
        /// NotificationManager only when the data manager enables that service.
        /// </summary>
        private MobilePrintManager.MobilePrintUpdateStatusDelegateMethod m_MobilePrintUpdateStatusCallback;
        private BoxNetManager.BoxUpdateHistoryLogDelegateMethod m_BoxNetUpdateHistoryLogCallback;


        /// <summary>
        /// Caller-supplied lock held for the whole of RunThread, so threads given the same object
        /// run their jobs one after another.
        /// </summary>
        private object              m_ApplicationLock;
        private string              m_FilePath;
        private string              m_sFileName;
        private string              m_DestPath;
        private string              m_sSendStatusTo;
        private UtilitiesManager    m_UtilitiesManager;
        private SafeDataManager     m_oDataManager;
        private JobSettings         m_oJobSettings;

	    private string                          m_OutputFilePath;
        private DocumentNativeApplicationInfo[] m_DocNativeAppInfo;
        /// <summary>
        /// Bounds the outer loop in RunThread in place of the array's length.
        /// </summary>
        private int                             m_NumDocNativeApps;

        public PrintThread( SafeDataManager oDataManager, int numApplications, DocumentNativeApplicationInfo[] docNativeAppInfo, string destPath, string fileName, 
                            object applicationLock, JobSettings oJobSettings)
        {
            m_oDataManager = oDataManager;
            m_oJobSettings = oJobSettings;
	        // Read once here; an empty address suppresses the success notification but not the
	        // failure ones.
	        m_sSendStatusTo = m_oJobSettings.GetReplyToAddress();

            m_ApplicationLock = applicationLock;
            m_DestPath = destPath;
            m_sFileName = fileName;
            m_FilePath = destPath + "\\" + fileName;
            m_DocNativeAppInfo = docNativeAppInfo;
            m_NumDocNativeApps = numApplications;

            // Change job file extension from the file extension to ".out"
            char[] sep = { '.' };
            // Only the extension is replaced, as AutomationOutput.OutputFile does. Example: destPath
            // "C:\jobs\42" and fileName "doc.pdf" give m_FilePath "C:\jobs\42\doc.pdf" and
            // m_OutputFilePath "C:\jobs\42\doc.out".
            m_OutputFilePath = Path.ChangeExtension( m_FilePath, m_sOUTFILE_EXTENSION );

            // Example: fileName "my.report.pdf" splits into "my", "report", "pdf", giving the log
            // name "\my.log".
            string[] sFilePathParts = fileName.Split( sep ); //extract only the first part of the submitted files name
            string sLogFileName = "\\" + sFilePathParts[0] + m_sLOGFILE_EXTENSION;

            m_UtilitiesManager = new UtilitiesManager( m_sLOGFILE_PATH, sLogFileName );

        }

        public void SetMobilePrintUpdateStatusCallback(MobilePrintManager.MobilePrintUpdateStatusDelegateMethod callback)
        {
            m_MobilePrintUpdateStatusCallback = callback;
        }

        public void SetBoxNetHistoryLogCallback(BoxNetManager.BoxUpdateHistoryLogDelegateMethod callback)
        {
            m_BoxNetUpdateHistoryLogCallback = callback;
        }

        /// <summary>
        /// Must be called after any callback setters; the whole job, including the early exit for a
        /// bad entry, runs inside the lock.
        /// </summary>
        public void RunThread()
        {
            m_UtilitiesManager.DebugLogMessage("PrintThread::RunThread: Entered");
            lock (m_ApplicationLock)
            {
                // Set once an entry prints every copy: it stops the outer loop and selects the
                // success notification.
                bool bCancel = false;
                FileStream outFileStream = null;
                // Holds the second word of the last "failure" result; left "" when no entry
                // reported a failure, which selects the default error notification.
                string sFailureType = "";
                // Entries act as fallbacks: when one does not print every copy, the next one is
                // tried.
                for ( int i = 0; !bCancel && ( i < m_NumDocNativeApps ); i++ )
                {
                    // A bad entry ends the job at once: files removed and count decremented, but
                    // no notification is sent.
                    if ( m_DocNativeAppInfo == null || m_DocNativeAppInfo[ i ].Application == null || m_DocNativeAppInfo[i].CommandLine == null ) {
                        m_UtilitiesManager.RemoveJobFromDisk( m_DestPath );
                        m_oDataManager.DecrementJobCount();
                        m_UtilitiesManager.DebugLogMessage("PrintThread::RunThread: Exiting with Error: invalid m_DocnNativeAppInfo structure");
                        return;
                    }

                    string sApp = m_DocNativeAppInfo[i].Application;
                    string sCommandLine = m_DocNativeAppInfo[i].CommandLine;
                    int nCopies = m_DocNativeAppInfo[i].Copies;
                    int nNumSuccess = 0;
                    // Counts down over the copies; a "failure" result sets j to 0 to skip the
                    // remaining copies of this entry.
                    for ( int j = nCopies; j > 0; j-- ) {
                        m_UtilitiesManager.DebugLogMessage(@"PrintThread::RunThread: Calling App = {0}", sApp);
                        m_UtilitiesManager.DebugLogMessage(@"PrintThread::RunThread:     with Params =  {0}", sCommandLine);
                        try {
                            // For an application that writes a result file, the file or the
                            // timeout decides the outcome of a failed launch.
                            Process.Start( Type.GetType( "Mono.Runtime" ) != null ? sApp.Trim( '"' ) : sApp, sCommandLine ); // Mono refuses a quoted program name
                        } catch ( Exception ex ) {
                            ex.HelpLink = "";
                            // When no result file is awaited, a copy whose launch threw is skipped
                            // without being counted.
                            if ( !m_DocNativeAppInfo[ i ].WaitForResponse )
                                continue;   // a copy whose application did not start is not printed
                        }

                        // The deadline runs from this copy's launch; for example a Timeout of
                        // 30000 allows about 30 seconds of polling.
                        DateTime timeoutTime = DateTime.Now.AddMilliseconds( m_DocNativeAppInfo[i].Timeout ); //DocNativeAppinfo.Timeout is in milliseconds

                        // bRunning starts as WaitForResponse, so only entries that wait for a
                        // response enter the polling loop below.
                        Boolean bRunning = m_DocNativeAppInfo[i].WaitForResponse;
                        // Applications that give no result file count as printed after a one
                        // second pause, once started.
                        if ( !bRunning ) {
                            nNumSuccess++;
                            Thread.Sleep( 1000 );
                        }

                        // Each pass tries to read the result file; if it is absent, locked or
                        // holds neither status, the pass sleeps a second and checks the deadline.
                        while ( bRunning ) {
                            try {
                                // Open the file and examine the contents
                                string sTmpFile = m_OutputFilePath.Substring( m_OutputFilePath.LastIndexOfAny( new char[] { '\\', '/' } ) );
                                m_UtilitiesManager.DebugLogMessage( @"PrintThread::RunThread: Check for output file {0}", sTmpFile );
                                // FileMode.Open throws when the application has not written the
                                // file yet, which is handled as a retry below.
                                outFileStream = new FileStream( m_OutputFilePath, FileMode.Open );
                                // Only the first 256 bytes are read; the unused bytes decode to
                                // NUL characters, so a status word compares equal only when a
                                // space or carriage return follows it.
                                byte[] bytes = new byte[ 256 ];
                                outFileStream.Read( bytes, 0, bytes.Length );
                                outFileStream.Close();

                                // Decode the file contents and split by delimiter ' '
                                string sResults = System.Text.Encoding.UTF8.GetString( bytes );
                                char[] sep = new char[] { ' ', '\r' };
                                string[] sArgs = sResults.Split( sep );

                                // Handle RESULT field in output file
                                if ( sArgs[ 0 ].Equals( m_sOUTFILE_STATUS_SUCCESS ) ) {
                                    // The result file is deleted so the next copy's poll does not
                                    // see this result.
                                    nNumSuccess++;
                                    File.Delete( m_OutputFilePath );    // the next copy waits for its own result
                                    bRunning = false;                                        
                                    // Skips the sleep and the deadline check; with bRunning false
                                    // the polling loop ends.
                                    continue;
                                }
                                else if ( sArgs[ 0 ].Equals( m_sOUTFILE_STATUS_FAILURE ) ) {
                                    // Example: "failure margin\r\n" gives sArgs[1] "margin", which
                                    // later selects the margins notification.
                                    j = 0; //to force the loop to terminate
                                    sFailureType = sArgs[ 1 ];
                                    File.Delete( m_OutputFilePath );
                                    bRunning = false;
                                    continue;                                        
                                }
                            }
                            catch ( System.IO.IOException )
                            {
                                // Can't access the file right now.  Try again.
                                string sFile = m_OutputFilePath.Substring( m_OutputFilePath.LastIndexOfAny( new char[] { '\\', '/' } ) );
                                // A missing result file also lands here, since
                                // FileNotFoundException is an IOException, so absence is retried
                                // like a locked file.
                                m_UtilitiesManager.DebugLogMessage( @"PrintThread::RunThread: \r\n\tIOException = Cannot Access File {0}", sFile );
                                if ( outFileStream != null )
                                    outFileStream.Close();
                            }
                            catch ( System.UnauthorizedAccessException accessException )
                            {
                                m_UtilitiesManager.DebugLogMessage( "PrintThread::RunThread: UnauthorizedAccessException = {0}", accessException.Message);
                                // Can't access the file right now.  Try again.
                                if ( outFileStream != null )
                                    outFileStream.Close();
                            }

                            // Sleep a bit and Check for timeout
                            if ( m_DocNativeAppInfo[ i ].WaitForResponse ) {
                                // A result file whose first word is neither status stays in place
                                // and is read again on the next pass.
                                Thread.Sleep( 1000 ); // sleep for a second - We will wait until the designated timeout
                                if ( DateTime.Now.Ticks > timeoutTime.Ticks ) {
                                    // We have timed out
                                    m_UtilitiesManager.DebugLogMessage( "PrintThread::RunThread: Waiting for output file timed out" );
                                    // A timed-out copy is not counted and leaves sFailureType
                                    // unchanged; the next copy is still launched.
                                    bRunning = false;
                                }
                            }
                        }
                    }

                    // nNumSuccess starts again at 0 for each entry; with Copies 0 the copy loop
                    // never runs and 0 equals 0, so the entry counts as printed.
                    if ( nNumSuccess == nCopies ) {
                        bCancel = true;
                    }
                }

                // Send notification
                NotificationManager oNotificationManager = new NotificationManager( m_oDataManager, m_oJobSettings );
                // Callbacks are attached only for the services the data manager has enabled.
                if (m_oDataManager.UseBoxNet)
                    oNotificationManager.SetBoxNetHistoryLogCallback(m_BoxNetUpdateHistoryLogCallback);
                if (m_oDataManager.UseMobilePrint)
                    oNotificationManager.SetMobilePrintUpdateStatusCallback(m_MobilePrintUpdateStatusCallback);

                if ( bCancel ) {
                    if (m_sSendStatusTo.Length > 0) {
                        oNotificationManager.SendPrintSuccessNotification(m_sFileName, m_sSendStatusTo);
                    }

                    //success
                } else {
                    // Runs when no entry printed every copy; timeouts and launch failures with no
                    // "failure" result leave sFailureType empty and reach the default case.
                    switch ( sFailureType ) {
                        case m_sOUTFILE_STATUS_FAILURE_NO_APP:
                            m_UtilitiesManager.DebugLogMessage(@"PrintThread::RunThread: SendPrintErrorNoAppNotification; \r\n\tm_sFileName = {0}, \r\n\tm_sSendStatusTo = {1}", m_sFileName, m_sSendStatusTo);
                            oNotificationManager.SendPrintErrorNoAppNotification( m_sFileName, m_sSendStatusTo );
                            break;

                        case m_sOUTFILE_STATUS_FAILURE_OPEN:
                        case m_sOUTFILE_STATUS_FAILURE_UNKNOWN:
                            m_UtilitiesManager.DebugLogMessage(@"PrintThread::RunThread: SendPrintErrorNotification(1); \r\n\tm_sFileName = {0}, \r\n\tm_sSendStatusTo = {1}, \r\n\tsFailureType = {2}", m_sFileName, m_sSendStatusTo, sFailureType);
                            oNotificationManager.SendPrintErrorNotification( m_sFileName, m_sSendStatusTo );
                            break;

                        case m_sOUTFILE_STATUS_FAILURE_MARGIN:
                            m_UtilitiesManager.DebugLogMessage(@"PrintThread::RunThread: SendPrintErrorMarginsNotification; \r\n\tm_sFileName = {0}, \r\n\tm_sSendStatusTo = {1}", m_sFileName, m_sSendStatusTo);
                            oNotificationManager.SendPrintErrorMarginsNotification( m_sFileName, m_sSendStatusTo );
                            break;

                        default:
                            m_UtilitiesManager.DebugLogMessage(@"PrintThread::RunThread: SendPrintErrorNotification(2); \r\n\tm_sFileName = {0}, \r\n\tm_sSendStatusTo = {1}, \r\n\tsFailureType = default", m_sFileName, m_sSendStatusTo);
                            oNotificationManager.SendPrintErrorNotification( m_sFileName, m_sSendStatusTo );
                            break;
                    }
                }

                // Remove the job files that were uploaded from the client.

                m_UtilitiesManager.RemoveJobFromDisk( m_DestPath );
                // Runs after both success and failure, matching the early exit for a bad entry.
                m_oDataManager.DecrementJobCount();
                m_UtilitiesManager.DebugLogMessage("PrintThread::RunThread: Exiting");
            }
        }
    }
}
