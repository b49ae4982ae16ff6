/*
 * Tracks print jobs that arrive as subfolders of one watched folder, and hands each one to
 * PrintManager once its document is in place. A FileSystemWatcher adds every newly created
 * subfolder to a dictionary of job paths with a countdown of 60. The constructor seeds the same
 * dictionary with leftover folders that already hold a ticket and a document. Each call of
 * PrintAvailableDocuments prints the jobs whose ticket names an existing document and counts the
 * rest down. A job whose countdown runs out is dropped with a timeout notification. The watcher's
 * event thread and the polling caller share the dictionary under one lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Utilities;

namespace ZenviBex
{
    /*
     * Class: FolderPrintPathManager
     * Purpose: This class watches a folder for print jobs and prints them periodically
     */
    class FolderPrintPathManager
    {
        #region Private Member Variables

        /// <summary>
        /// Guards m_PrintJobList, which FileEventRaised writes on the watcher's event thread and
        /// PrintAvailableDocuments reads and changes on whatever thread calls it.
        /// </summary>
        private object m_PrintJobLock = new object();


        private string m_FolderPathToWatch;

        /// <summary>
        /// Maps a job folder's full path to the number of further unsuccessful
        /// PrintAvailableDocuments passes the job is allowed before it is dropped; new entries
        /// always start at 60.
        /// </summary>
        private Dictionary<string, int> m_PrintJobList = new Dictionary<string, int>();
    
        private SafeDataManager m_DataManager;

        private UtilitiesManager m_UtilitiesManager;

        private FileSystemWatcher m_Watcher = new FileSystemWatcher();

        /// <summary>
        /// Changed only after EnableRaisingEvents has been assigned without an exception, so it
        /// keeps its old value when starting or stopping fails with an ArgumentException.
        /// </summary>
        private bool m_isWatching;

        private PrintManager m_PrintManager;

        /// <summary>
        /// A ticket file is named after its document with this extension added, e.g.
        /// report.pdf.ticket for report.pdf, and PrintAvailableDocuments relies on that naming to
        /// find the document path.
        /// </summary>
        private const string m_sPRINT_TICKET_FILTER = "*.ticket";

        #endregion Private Member Variables

        #region Public Member Variables
        public bool isWatchingFolder
        {
           get { return this.m_isWatching; }
        }
        #endregion Public Member Variables

        #region Constructors

        /// <summary>
        /// Creates the watched folder if it is missing and scans it for leftover jobs, but does not
        /// start watching; StartWatching must be called before new folders are picked up. The
        /// startup scan runs here without taking the lock, and that holds because the watcher
        /// raises no events before StartWatching enables them.
        /// </summary>
        public FolderPrintPathManager(SafeDataManager dataManager, UtilitiesManager utilities, PrintManager printManager, string FolderPathToWatch)
        {

            // Store the manager's instance
            m_DataManager = dataManager;
            m_UtilitiesManager = utilities;
            m_UtilitiesManager.DebugLogMessage("FolderPrintPathManager::FolderPrintPathManager:  Entered");

            m_PrintManager = printManager;

            // initialize parameters
            m_FolderPathToWatch = FolderPathToWatch;
            m_UtilitiesManager.DebugLogMessage("FolderPrintPathManager::FolderPrintPathManager:  Folder Path = {0}", m_FolderPathToWatch);

            if ((m_FolderPathToWatch) != null)
            {
                if(!Directory.Exists(m_FolderPathToWatch))
                {
                     Directory.CreateDirectory(m_FolderPathToWatch);
                }
            }

            // Watch (GetFullPath gives Mono a path it can watch; on Windows it is the same path)
            m_Watcher.Path = Path.GetFullPath(m_FolderPathToWatch);

            // Watch for changes in directory names, file names and attributes.
            m_Watcher.NotifyFilter = NotifyFilters.DirectoryName;
            // DirectoryName is what makes the creation of a job subfolder raise Created; FileName
            // and Attributes widen the filter, but the handler ignores anything that is not a
            // directory.
            m_Watcher.NotifyFilter |= NotifyFilters.FileName;
            m_Watcher.NotifyFilter |= NotifyFilters.Attributes;

            // Add event handlers.
            m_Watcher.Created += new FileSystemEventHandler(FileEventRaised);

            CheckForExistingPrintJobs();   

            m_UtilitiesManager.DebugLogMessage("FolderPrintPathManager::FolderPrintPathManager:  Exiting");
        }

        #endregion Constructors

        #region Public Methods

        /*
        * Method:       public void StartWatching()
        * Description:  This function makes the FolderPath manager to start watching the folder.
        * Parameters:   NONE
        * Returns:      NONE
        */
        public void StartWatching()
        {
            m_UtilitiesManager.DebugLogMessage("FolderPrintPathManager::StartWatching:  Entered");

            try
            {
                // Begin watching.
                m_Watcher.EnableRaisingEvents = true;
                m_isWatching = true;
            }
            catch(ArgumentException e)
            {
                m_UtilitiesManager.DebugLogMessage("FolderPrintPathManager::StartWatching: ArgumentException = {0}", e.ToString());
            }

            m_UtilitiesManager.DebugLogMessage("FolderPrintPathManager::StartWatching:  Exiting");
        }

        /*
        * Method:       public void StopWatching()
        * Description:  This function makes the FolderPath manager to stop watching the folder.
        * Parameters:   NONE
        * Returns:      NONE
        */
        public void StopWatching()
        {
            m_UtilitiesManager.DebugLogMessage("FolderPrintPathManager::StopWatching:  Entered");

            try
            {
                // Stop watching.
                m_Watcher.EnableRaisingEvents = false;
                m_isWatching = false;
            }
            catch(ArgumentException e)
            {
                m_UtilitiesManager.DebugLogMessage("FolderPrintPathManager::StopWatching: ArgumentException = {0}", e.ToString());
            }

            m_UtilitiesManager.DebugLogMessage("FolderPrintPathManager::StopWatching:  Exiting");
        }

        #endregion Public Methods

        #region Private Methods


        private void StripName(string FileName, ref string JustName, ref string extension)
        {
            char[] delimiter = { '.' };
            String[] words = FileName.Split(delimiter);
            JustName = words[0];
            extension = words[1];
        }
        /*
        * Method:       private void CheckForExistingPrintJobs()
        * Description:  This function checks for existing files in the print folder. The files can be left over from a previous run.
        * Parameters:   None
        * Returns:      NONE
        */
        private void CheckForExistingPrintJobs()
        {
            // Any exception, such as an unreadable subfolder, ends the whole scan silently, so
            // folders after the failing one are not added.
            try
            {
                //Check for existing job/folder
                var directories = Directory.GetDirectories(m_FolderPathToWatch);

                string extension;
                foreach (string dir in directories)
                {
                    // Every file in the subfolder is listed, and the extension string returned for
                    // each is matched against the lowercase, dot-less labels below.
                    string[] existingTicketFiles = Directory.GetFiles(dir + "\\", "*.*");

                    bool foundTicketFile = false;
                    bool foundDocFile = false;
                    foreach (string existingTicketFile in existingTicketFiles)
                    {
                        extension = m_UtilitiesManager.GetFileExtension(existingTicketFile);
                        switch (extension)
                        {
                            case "ticket":
                                foundTicketFile = true;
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
                                foundDocFile = true;
                                break;

                            default:
                                break;
                        }
                    }
                    // A folder counts as a leftover job only when it holds both a ticket and at
                    // least one file of a listed document type; it then gets the full 60-pass
                    // countdown, the same as a freshly created folder.
                    if (foundDocFile)
                    {
                        if (foundTicketFile)
                        {
                            m_PrintJobList.Add(dir, 60);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                e.HelpLink = "";
            }
    }

        /*
        * Method:       public void PrintAvailableDocuments()
        * Description:  This function checks for documents that are available to print in the folder that is been watched
        * Parameters:   None
        * Returns:      NONE
        */
        public void PrintAvailableDocuments()
        {
            // The lock is held for the whole pass, including the PrintManager calls, so
            // FileEventRaised waits while jobs are printing.
            lock (m_PrintJobLock)
            {
                m_UtilitiesManager.DebugLogMessage("FolderPrintPathManager::PrintAvailableDocuments:  Entered");

                // m_PrintJobList cannot be changed while the foreach below enumerates it, so the
                // jobs to print and the jobs to count down are collected here and applied after
                // that loop.
                Dictionary<string, string> jobsToPrint = new Dictionary<string, string>();
                Dictionary<string, int> jobsToRemove = new Dictionary<string, int>();


                if (m_PrintJobList != null)
                {
                    foreach (KeyValuePair<string, int> job in m_PrintJobList)
                    {
                        try
                        {

                            string[] existingTicketFiles = null;

                            // Only the first ticket file found in the job folder is used.
                            existingTicketFiles = Directory.GetFiles(job.Key + "\\", m_sPRINT_TICKET_FILTER);


                            bool JobTransferred = false;

                            if (existingTicketFiles != null && existingTicketFiles.Length > 0)
                            {
                                if (existingTicketFiles[0] != null)
                                {
                                    int dotIndex = existingTicketFiles[0].LastIndexOf('.');
                                    // Cutting at the last dot gives the document the ticket
                                    // belongs to, e.g. C:\jobs\a1\report.pdf.ticket becomes
                                    // C:\jobs\a1\report.pdf; the job counts as ready only once
                                    // that file exists.
                                    string JobPath = existingTicketFiles[0].Remove(dotIndex);

                                    if (JobPath != null && File.Exists(JobPath))
                                    {
                                        string FileName = Path.GetFileName(JobPath);

                                        m_UtilitiesManager.DebugLogMessage("FolderPrintPathManager::PrintAvailableDocuments:  Job {0} Ready for Printing", FileName);

                                        if (FileName != null && FileName.Length > 0)
                                        {
                                            jobsToPrint.Add(job.Key, FileName);
                                        }

                                        JobTransferred = true;
                                    }
                                }

                                // Copy of the file did not complete, reduce the countdown
                            }
                        // A job with no ticket yet, or whose document is not yet present, is
                        // counted down rather than printed.
                        if (!JobTransferred)
                        {
                            jobsToRemove.Add(job.Key, job.Value);
                        }
                        }
                        catch (Exception e)
                        {
                            // An I/O failure while checking a job, such as its folder having gone,
                            // also only counts the job down.
                            jobsToRemove.Add(job.Key, job.Value);
                            e.HelpLink = "";
                        }
                    }

                    // Remove any jobs we didn't find after a while
                    foreach (KeyValuePair <string, int> job in jobsToRemove)
                    {
                        // A job that entered at 60 is decremented on passes 1 to 60 and reaches 0.
                        // On pass 61 it is removed, a timeout notification is sent and its folder
                        // is passed to RemoveJobFromDisk, so a job gets 61 passes in all.
                        if (job.Value == 0)
                        {
                            m_PrintJobList.Remove(job.Key);

                            // Send error notification
                            NotificationManager NMgr = new NotificationManager(m_DataManager, null);
                            NMgr.SendPrintTimeoutErrorNotification(job.Key, m_FolderPathToWatch);
                            m_UtilitiesManager.RemoveJobFromDisk(job.Key);
                        }
                        else
                        {
                            // decrement the counter.
                                m_PrintJobList[job.Key] = job.Value - 1;
                        }
                     }

                    foreach (KeyValuePair<string, string> job in jobsToPrint)
                    {
                        m_UtilitiesManager.DebugLogMessage("FolderPrintPathManager::PrintAvailableDocuments:  Calling Print Manager with {0}", job);
                        // The job folder, the document's file name and the watched folder are
                        // passed on. The job is removed only after PrintDocument returns, so an
                        // exception from that call leaves the job in the dictionary and ends this
                        // pass.
                        m_PrintManager.PrintDocument(job.Key, job.Value, m_FolderPathToWatch, false);
                        // Remove job from job list
                        m_UtilitiesManager.DebugLogMessage("FolderPrintPathManager::PrintAvailableDocuments:  Removing {0} from m_PrintJobList", job.Key);
                        m_PrintJobList.Remove(job.Key);
                        m_UtilitiesManager.DebugLogMessage("FolderPrintPathManager::PrintAvailableDocuments:  m_PrintJobList count remaining = {0}", m_PrintJobList.Count);
                    }
                }
            }

            m_UtilitiesManager.DebugLogMessage("FolderPrintPathManager::PrintAvailableDocuments:  Exiting");
        }




        /*
        * Method:       private void FileEventRaised(object sender, FileSystemEventArgs eArgs)
        * Description:  This function is used to monitor folder events
        * Parameters:   sender - event source, eArgs - file system event arguments
        * Returns:      NONE
        */
        private void FileEventRaised(object sender, FileSystemEventArgs eArgs)
        {

            m_UtilitiesManager.DebugLogMessage("FolderPrintPathManager::FileEvenRaised:  Entered");

            // Specify what is done when a file is created/deleted/changed/etc in the watched folder.
            string fileName = eArgs.Name;
            string fileFullPath = eArgs.FullPath;


            // Only Created does any work; Changed and Deleted are just logged.
            switch(eArgs.ChangeType)
            {
                case WatcherChangeTypes.Created:
                    // Only directories become jobs; a file created directly in the watched folder
                    // is not tracked.
                    if (Directory.Exists(fileFullPath))
                    {
                        lock (m_PrintJobLock)
                        {
                            m_UtilitiesManager.DebugLogMessage(String.Format("FolderPrintPathManager::FileEventRaised:  Folder {0} has been CREATED ==> adding to job dictionary\r\n", fileName));
                            try
                            {
                                // Add throws ArgumentException when the path is already being
                                // tracked, and the catch keeps the existing entry and its
                                // countdown.
                                m_PrintJobList.Add(fileFullPath, 60);
                            }
                            catch (ArgumentException ex)
                            {
                                ex.HelpLink = "";
                            }

                         }
                    }
                    break;
                case WatcherChangeTypes.Changed:
                    m_UtilitiesManager.DebugLogMessage(String.Format("FolderPrintPathManager::FileEventRaised:  File {0} has been MODIFIED\r\n", fileName));
                    break;
                case WatcherChangeTypes.Deleted:
                    m_UtilitiesManager.DebugLogMessage(String.Format("FolderPrintPathManager::FileEventRaised:  File {0} has been DELETED\r\n", fileName));
                    break;

            } 

            m_UtilitiesManager.DebugLogMessage("FolderPrintPathManager::FileEvenRaised:  Exiting");
        }
        #endregion Private Methods
    }
}
