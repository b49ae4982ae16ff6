using System;
using System.IO;
using Utilities;

namespace ZenviBex
{
    /// <summary>
    /// Watches the AirPrint subfolder of the print job path for print jobs.
    /// </summary>
    class AirPrintManager
    {
        #region Private Data Members

        /// <summary>
        /// Stays null when PrintJobPath is missing at construction; every pass-through method then
        /// does nothing.
        /// </summary>
        private FolderPrintPathManager m_FolderPrintPathManager;

        private SafeDataManager m_DataManager;
        private UtilitiesManager m_UtilitiesManager;
        private PrintManager m_PrintManager;

        private String m_AirPrintFolderPath;

        #endregion Private Data Members

        #region Constructors

        /// <summary>
        /// Creates an instance of the AirPrintManager class. 
        /// </summary>
        public AirPrintManager(SafeDataManager dataManager, UtilitiesManager utilitiesManager, PrintManager printManager)
        {
            m_DataManager = dataManager;
            m_UtilitiesManager = utilitiesManager;
            m_PrintManager = printManager;

            // The AirPrint subfolder sits directly under the configured print job path.
            m_AirPrintFolderPath = m_DataManager.PrintJobPath + "\\AirPrint";

            // Checked once, and only for PrintJobPath, not the AirPrint subfolder. If the folder
            // is created later, a new instance is needed to start watching.
            if (DefaultFolderExists)
            {
                m_FolderPrintPathManager = new FolderPrintPathManager(m_DataManager, m_UtilitiesManager, m_PrintManager, m_AirPrintFolderPath );
            }
            
        }

        #endregion Constructors

        /// <summary>
        /// Gets a value indicating whether the AirPrint is installed on this computer.
        /// </summary>
        public bool isAirPrintInstalled
        {
            // Always false.
            get { return false; }
        }

        /// <summary>
        /// Does the Obrefen PrintBack folder exist on the pc?
        /// </summary>
        public bool DefaultFolderExists
        {
            get 
            {
                if (System.IO.Directory.Exists(m_DataManager.PrintJobPath))
                {
                    return true;
                }

                return false;
            }
        }

        public void StartWatching()
        {
            if (m_FolderPrintPathManager != null)
            {
                m_FolderPrintPathManager.StartWatching();
            }
        }

        public void StopWatching()
        {
            if (m_FolderPrintPathManager != null)
            {
                m_FolderPrintPathManager.StopWatching();
            }
        }

        public void PrintAvailableDocuments()
        {
            if (m_FolderPrintPathManager != null)
            {
                m_FolderPrintPathManager.PrintAvailableDocuments();
            }
        }

        /// <summary>
        /// Does the Obrefen AirPrint folder exist on the pc and this feature is enabled?
        /// </summary>
        public bool isWatchingFolder
        {
            // False whenever no folder manager was created, whatever the folder state.
            get 
            {
                if (m_FolderPrintPathManager != null && m_FolderPrintPathManager.isWatchingFolder)
                {
                    return true;
                }
                return false;
            }
        }
    }
}
