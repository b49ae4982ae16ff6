/*
 * Finds the user's Dropbox folder, makes a print-queue folder inside it and hands the watching and
 * printing of that folder to a FolderPrintPathManager. The folder it finds is saved in
 * SafeDataManager.DropBoxPrintFolder, so a later construction reuses it without reading the
 * settings file again. Until a folder is known there is no FolderPrintPathManager: StartWatching,
 * StopWatching and PrintAvailableDocuments then do nothing, and isWatchingFolder is false. On
 * first use, GetAndStoreDropboxPrintFolder must therefore run before StartWatching.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;
using Utilities;

namespace ZenviBex
{
    /// <summary>
    /// Watches the "Obrefen PrintBack\Print Queue" folder inside the user's Dropbox folder. The
    /// Dropbox desktop program names its folder in its settings file, info.json.
    /// </summary>
    class DropBoxManager
    {
        /// <summary>
        /// Appended directly to the Dropbox path, so it begins with a separator: "D:\Dropbox" gives
        /// "D:\Dropbox\Obrefen PrintBack\Print Queue".
        /// </summary>
        private const string m_sDROPBOX_PRINT_FOLDER = "\\Obrefen PrintBack\\Print Queue";

        private FolderPrintPathManager m_FolderPrintPathManager;

        private SafeDataManager m_DataManager;
        private UtilitiesManager m_UtilitiesManager;
        private PrintManager m_PrintManager;

        public DropBoxManager(SafeDataManager dataManager, UtilitiesManager utilitiesManager, PrintManager printManager)
        {
            m_DataManager = dataManager;
            m_UtilitiesManager = utilitiesManager;
            m_PrintManager = printManager;

            // Until the print folder is known, GetAndStoreDropboxPrintFolder creates the manager.
            if (!String.IsNullOrEmpty(m_DataManager.DropBoxPrintFolder))
            {
                m_FolderPrintPathManager = new FolderPrintPathManager(m_DataManager, m_UtilitiesManager, m_PrintManager, m_DataManager.DropBoxPrintFolder);
            }
        }

        private static string SettingsFile
        {
            // Found under the local application data folder, so each Windows user has their own
            // file.
            get { return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Dropbox\\info.json"; }
        }

        /// <summary>
        /// Gets a value indicating whether Dropbox is installed on this computer.
        /// </summary>
        public static bool isDropBoxInstalled
        {
            // Checks only that the settings file exists, not that it names a folder.
            get { return File.Exists(SettingsFile); }
        }

        /// <summary>
        /// Stores the print folder inside the Dropbox folder named in the settings file, creating
        /// it when missing, and watches it.
        /// </summary>
        public void GetAndStoreDropboxPrintFolder()
        {
            try
            {
                // info.json is read as an object of accounts, each an object of settings. A file
                // shaped any other way throws, and the catch below only logs it.
                Dictionary<string, Dictionary<string, object>> oAccounts = new JavaScriptSerializer().Deserialize<Dictionary<string, Dictionary<string, object>>>(File.ReadAllText(SettingsFile));
                // The first account found with a "path" is used and the rest are ignored. When no
                // account has one, nothing is stored and no manager is created.
                foreach (Dictionary<string, object> oAccount in oAccounts.Values)
                {
                    if (oAccount.ContainsKey("path"))
                    {
                        string sPrintFolder = (string)oAccount["path"] + m_sDROPBOX_PRINT_FOLDER;
                        Directory.CreateDirectory(sPrintFolder);
                        m_DataManager.DropBoxPrintFolder = sPrintFolder;
                        // The new manager is not started here; StartWatching must still be called
                        // for it.
                        m_FolderPrintPathManager = new FolderPrintPathManager(m_DataManager, m_UtilitiesManager, m_PrintManager, sPrintFolder);
                        m_UtilitiesManager.DebugLogMessage("DropBoxManager::GetAndStoreDropboxPrintFolder: {0}", sPrintFolder);
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                m_UtilitiesManager.DebugLogMessage("DropBoxManager::GetAndStoreDropboxPrintFolder: Exception = {0}", e.ToString());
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

        public bool isWatchingFolder
        {
            get
            {
                return m_FolderPrintPathManager != null && m_FolderPrintPathManager.isWatchingFolder;
            }
        }
    }
}
