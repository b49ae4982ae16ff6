/*
 * Takes a job folder that holds a document and its ".ticket" companion, reads the ticket, and then
 * rejects the job, holds it in the held-jobs store, saves copies of it, or hands it to an external
 * helper program that prints it. PrintDocument is the entry point and runs under one lock. It
 * checks, in order, that the ticket parsed, that its version is supported and that its service
 * password matches, then routes by save state and finally by file extension. Printing runs on its
 * own thread: each Print* method describes one or more helper command lines and starts a
 * PrintThread on a new thread, so the entry point returns while printing goes on. A job counter in
 * the data manager is raised on entry and lowered on the rejection, hold, save-only,
 * unsupported-type and failed-link paths, while the print paths leave it raised when PrintThread
 * takes over.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Net;
using System.Drawing;
using System.Windows.Forms;


namespace ZenviBex
{
    /// <summary>
    /// Instances hold no per-job state. Each job's data lives in locals and its JobSettings object,
    /// so concurrent jobs share only the lock objects, the callbacks, the install path and the data
    /// manager.
    /// </summary>
    public class PrintManager
    {

        /// <summary>
        /// Save-location entries are matched with Contains anywhere in the string, not as a prefix,
        /// so an entry is recognised by these markers wherever they appear.
        /// </summary>
        private const String m_sFILE = "file:";
        private const String m_sDROPBOX = "dropbox:";
        /// <summary>
        /// "dropbox:" itself contains "box:", so every Dropbox entry also matches this marker;
        /// which cloud service receives a copy is decided by the data manager flags in
        /// SaveDocument, not by which marker matched.
        /// </summary>
        private const String m_sBox = "box:";

        /// <summary>
        /// Appended to the whole document name, not in place of its extension: "report.pdf" has its
        /// ticket at "report.pdf.ticket" in the same job folder.
        /// </summary>
        private const String m_sPRINTTICKET_EXTENSION = ".ticket";

        private Utilities.SafeDataManager m_oDataManager;
        private Utilities.UtilitiesManager m_UtilitiesManager;

        /// <summary>
        /// Receives jobs whose ticket asks for hold printing; a job that comes back through
        /// PrintDocument with bJobFromHeldQueue true skips this store and is processed normally.
        /// </summary>
        private HoldPrintManager m_oHoldPrintManager;

        /// <summary>
        /// These delegates stay null until their setters run, and are copied into each notifier or
        /// print thread at creation, so objects made earlier keep whatever value was current then.
        /// </summary>
        private MobilePrintManager.MobilePrintUpdateStatusDelegateMethod m_MobilePrintUpdateStatusCallback;
        private BoxNetManager.BoxUpdateHistoryLogDelegateMethod m_BoxNetUpdateHistoryLogCallback;
        private BoxNetManager.BoxCopyDocumentsDelegateMethod m_BoxNetCopyDocumentsCallback;

        private String m_sDownloadsPath = (Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Downloads");
        /// <summary>
        /// Ends with a directory separator so helper file names can be appended directly; it stays
        /// null if the constructor cannot read the assembly location, and because null concatenates
        /// as an empty string the helper paths then become bare file names.
        /// </summary>
        private String m_sInstallPath;

        /// <summary>
        /// The helper executables below are all prefixed with m_sInstallPath when launched;
        /// write.exe is the only name used without that folder.
        /// </summary>
        private const String m_sEXECUTABLE_FILE_NAME_IMAGE_RESIZER = "Obrefen_Photo_Resizer.exe";
        private const String m_sEXECUTABLE_FILE_NAME_IMAGE_PRINTER = "Obrefen_Photo_Printer.exe";
        private const String m_sEXECUTABLE_FILE_NAME_WORD_PRINTER = "Obrefen_Word_Printer.exe";
        private const String m_sEXECUTABLE_FILE_NAME_WORD03_PRINTER = "Obrefen_Word03_Printer.exe";
        private const String m_sEXECUTABLE_FILE_NAME_WORDPAD = "write.exe";
        private const String m_sEXECUTABLE_FILE_NAME_POWERPOINT_PRINTER = "Obrefen_PowerPoint_Printer.exe";
        private const String m_sEXECUTABLE_FILE_NAME_POWERPOINT03_PRINTER = "Obrefen_PowerPoint03_Printer.exe";
        private const String m_sEXECUTABLE_FILE_NAME_EXCEL_PRINTER = "Obrefen_Excel_Printer.exe";
        private const String m_sEXECUTABLE_FILE_NAME_EXCEL03_PRINTER = "Obrefen_Excel03_Printer.exe";
        private const String m_sEXECUTABLE_FILE_NAME_PDF_PRINTER = "Obrefen_PDF_Printer.exe";

        private Object m_PrintWordLock = new Object();
        private Object m_PrintExcelLock = new Object();
        private Object m_PrintPowerPointLock = new Object();
        private Object m_PrintPDFLock = new Object();
        /// <summary>
        /// The lock object handed to every PrintThread created in this class, whatever the document
        /// type.
        /// </summary>
        private Object m_PrintImageLock = new Object();
        /// <summary>
        /// Held for the whole of PrintDocument, so ticket parsing, validation, holding and saving
        /// run for one job at a time; the print threads started inside it run on after the lock is
        /// released.
        /// </summary>
        private Object m_PrintManagerLock = new Object();

        [System.Runtime.InteropServices.DllImport("coredll.dll", SetLastError = true)]
        static extern int GetLastError();

        /// <summary>
        /// The HoldPrintManager is built on the same data manager, so held jobs and live jobs see
        /// the same settings and job count.
        /// </summary>
        public PrintManager(Utilities.SafeDataManager dataManager, Utilities.UtilitiesManager utilitiesManager)
        {
            m_oDataManager = dataManager;
            m_UtilitiesManager = utilitiesManager;

            m_oHoldPrintManager = new HoldPrintManager(dataManager);
            try
            {
                // Location of the running assembly, used so helpers are found beside this program
                // rather than in the current working directory.
                System.Reflection.Assembly objAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                m_sInstallPath = System.IO.Path.GetDirectoryName(objAssembly.Location) + System.IO.Path.DirectorySeparatorChar;    // Mono runs a program named with a backslash from the wrong folder
            }
            catch (Exception err)
            {
                // A failure is shown in a message box instead of being thrown, so construction
                // still succeeds with m_sInstallPath left null.
                System.Windows.Forms.MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Should be called before jobs arrive; only jobs processed after this call pass the new
        /// callback on to their notifiers and print threads.
        /// </summary>
        public void SetMobilePrintUpdateStatusCallback(MobilePrintManager.MobilePrintUpdateStatusDelegateMethod callback)
        {
            m_MobilePrintUpdateStatusCallback = callback;
        }

        public void SetBoxNetHistoryLogCallback(BoxNetManager.BoxUpdateHistoryLogDelegateMethod callback)
        {
            m_BoxNetUpdateHistoryLogCallback = callback;
        }

        /// <summary>
        /// Needed whenever UseBoxNet is on and UseDropBox is off and a ticket names a box save
        /// location: SaveDocument invokes this delegate without a null check, so an unset callback
        /// throws NullReferenceException there.
        /// </summary>
        public void SetBoxNetCopyDocumentsCallback(BoxNetManager.BoxCopyDocumentsDelegateMethod callback)
        {
            m_BoxNetCopyDocumentsCallback = callback;
        }

        /// <summary>
        /// File.Delete does not throw for a missing file, so the first two calls tolerate a partly
        /// removed job; Directory.Delete throws DirectoryNotFoundException if the job folder itself
        /// is already gone.
        /// </summary>
        public void CancelJob(String sDestPath, String sFileName)
        {
            String sPrintTicketFileName = sFileName + m_sPRINTTICKET_EXTENSION;
            File.Delete(sDestPath + "\\" + sPrintTicketFileName);
            File.Delete(sDestPath + "\\" + sFileName);
            Directory.Delete(sDestPath, true);      // delete all contents of directory
        }

        /// <summary>
        /// sDestPath is the job folder holding sFileName and its ticket; sSendStatusTo is the reply
        /// address used for error notices, and bJobFromHeldQueue marks a job released from the hold
        /// store, which skips holding again and lets a password mismatch through. A malformed
        /// version string makes float.Parse throw out of this method; the lock statement still
        /// releases the lock.
        /// </summary>
        public void PrintDocument(String sDestPath, String sFileName, String sSendStatusTo = "", Boolean bJobFromHeldQueue = false)
        {
            lock (m_PrintManagerLock)
            {
                // The early return and the reject, hold, save-only and unsupported branches below
                // each pair this with a DecrementJobCount; the print branches leave the increment
                // standing when they hand the job to a print thread.
                m_oDataManager.IncrementJobCount();
                m_UtilitiesManager.DebugLogMessage("PrintManager::PrintDocument: Entered");

                String sExtension = m_UtilitiesManager.GetFileExtension(sFileName);
                String sPrintTicket = sFileName + m_sPRINTTICKET_EXTENSION;
                // Example: sDestPath "jobs\7" and sFileName "photo.jpg" give the ticket path
                // "jobs\7\photo.jpg.ticket".
                String sPrintTicketPath = sDestPath + "\\" + sPrintTicket;

                PrintTicketParser oPrintTicketParser = new PrintTicketParser(sPrintTicketPath, m_oDataManager);
                PrintJobSettings.JobSettings oJobSettings = oPrintTicketParser.ParsePrintTicket();
                // A null result means the ticket could not be used: the sender is told, the job
                // folder is deleted and the count restored, and no version or password check runs.
                if (oJobSettings == null)
                {
                    NotificationManager oNotificationManager = new NotificationManager(m_oDataManager);
                    if (m_oDataManager.UseBoxNet)
                    {
                        oNotificationManager.SetBoxNetHistoryLogCallback(m_BoxNetUpdateHistoryLogCallback);
                    }
                    if (m_oDataManager.UseMobilePrint)
                    {
                        oNotificationManager.SetMobilePrintUpdateStatusCallback(m_MobilePrintUpdateStatusCallback);
                    }
                    m_UtilitiesManager.DebugLogMessage("PrintManager::PrintDocument: SendPrintErrorNotification; sFileName = {0}, sSendStatusTo = {1}", sFileName, sSendStatusTo);
                    oNotificationManager.SendPrintErrorNotification(sFileName, sSendStatusTo);
                    // Retry budget traced: iRetries starts at 10 and drops only after a failed
                    // delete while the folder still exists, so the tenth such failure takes it to
                    // 0 and ends the loop. At most ten attempts are made, each failure followed by
                    // a one-second pause, about ten seconds in all.
                    Boolean bRetry = true;
                    int iRetries = 10;
                    while (bRetry)
                    {
                        try
                        {
                            Directory.Delete(sDestPath, true);
                            bRetry = false;
                        }
                        catch (Exception err)
                        {
                            err.HelpLink = "";
                            bRetry = Directory.Exists(sDestPath) && --iRetries > 0;    // a missing or locked folder ends the wait
                            Thread.Sleep(1000);     // let any outstanding threads finish
                        }
                    }
                    m_oDataManager.DecrementJobCount();
                    return;
                }
                else
                {
                    // set this now so we can use it for errors                   
                    oJobSettings.SetReplyToAddress(sSendStatusTo);
                }

                // An empty version string counts as 0.0, which the next test treats as supported.
                // Both strings parse with the invariant culture, so "1.5" reads as one and a half
                // whatever the system locale.
                float fPrintJobVersion = (oJobSettings.GetVersion().Length > 0) ? float.Parse(oJobSettings.GetVersion(), System.Globalization.CultureInfo.InvariantCulture) : 0.0f;
                float fSupportVersion = float.Parse(m_oDataManager.SupportVersion, System.Globalization.CultureInfo.InvariantCulture);
                
                // Example: ticket version "2.1" against support version "2.0" fails 2.0 >= 2.1 and
                // takes the unsupported branch; "2.0" against "2.0" passes, as does any ticket
                // with no version.
                if (fPrintJobVersion == 0.0f || fSupportVersion >= fPrintJobVersion)
                {
                    // A false result has already sent the wrong-password notice inside
                    // ValidateServicePassword, so the else branch only cleans up.
                    if (ValidateServicePassword(oJobSettings, bJobFromHeldQueue, sSendStatusTo) == true)
                    {
                        // seperate this because not all jobs with IsHoldPrintSet set as true are actually held jobs
                        if ((oJobSettings.IsHoldPrintSet() == true) && (bJobFromHeldQueue == false))
                        {
                            // The held record keeps the job's folder and file name so the document
                            // can be found again on release; the folder stays on disk.
                            oJobSettings.SetFilePath(sDestPath);
                            oJobSettings.SetFileName(sFileName);

                            // Local time, formatted as a 12-hour clock with an AM/PM marker
                            // followed by month/day/year.
                            String sHeldDateTime = String.Format("{0:hh:mm:ss tt MM/dd/yyyy}", DateTime.Now);
                            oJobSettings.SetHeldDateTime(sHeldDateTime);

                            m_oHoldPrintManager.AddJobToHeldJobsFile(oJobSettings);
                            m_oDataManager.DecrementJobCount();     // counted again when released
                        }
                        else
                        {
                            PrintJobSettings.JobSettings.PrintJobSaveStates iSaveState = oJobSettings.GetSaveState();
                            switch (iSaveState)
                            {
                                // Print only; the job count is left for the print path to settle.
                                case PrintJobSettings.JobSettings.PrintJobSaveStates.None:
                                    {
                                        PrintUsingDocNativeApp(sDestPath, sFileName, sExtension, oJobSettings);
                                        break;
                                    }

                                // The job is finished once saved, so its folder is removed and the
                                // count restored straight away.
                                case PrintJobSettings.JobSettings.PrintJobSaveStates.SaveOnly:
                                    {
                                        SaveDocument(sDestPath, sFileName, oJobSettings);
                                        m_UtilitiesManager.RemoveJobFromDisk(sDestPath);
                                        m_oDataManager.DecrementJobCount();
                                        break;
                                    }

                                // The save runs first, while the document is still in the job
                                // folder, because some print paths end by removing that folder.
                                case PrintJobSettings.JobSettings.PrintJobSaveStates.PrintAndSave:
                                    {
                                        SaveDocument(sDestPath, sFileName, oJobSettings);
                                        PrintUsingDocNativeApp(sDestPath, sFileName, sExtension, oJobSettings);

                                        break;
                                    }
                            }
                        }
                    }
                    else
                    {
                        // Wrong password: the notice was sent already, so only the folder and the
                        // count are handled here.
                        m_UtilitiesManager.RemoveJobFromDisk(sDestPath);
                        m_oDataManager.DecrementJobCount();
                    }
                }
                else  // SFF > PMP
                {
                    // Reached when the ticket's version is newer than the supported one; the reply
                    // address comes from the settings, where it was set from sSendStatusTo above.
                    NotificationManager oNotificationManager = new NotificationManager(m_oDataManager);
                    if (m_oDataManager.UseBoxNet)
                    {
                        oNotificationManager.SetBoxNetHistoryLogCallback(m_BoxNetUpdateHistoryLogCallback);
                    }
                    if (m_oDataManager.UseMobilePrint)
                    {
                        oNotificationManager.SetMobilePrintUpdateStatusCallback(m_MobilePrintUpdateStatusCallback);
                    }
                    oNotificationManager.SendUnsupportedPrintJobNotification(sFileName, oJobSettings.GetReplyToAddress());
                    m_UtilitiesManager.RemoveJobFromDisk(sDestPath);
                    m_oDataManager.DecrementJobCount();
                }

                m_UtilitiesManager.DebugLogMessage("PrintManager::PrintDocument: Exiting");
            }
        }

        /// <summary>
        /// Routes on the lowercased extension, so "PDF" and "pdf" take the same case, and each
        /// handler returns as soon as its print thread has started. PrintObrefenLinkDocument also
        /// calls this with a downloaded file, so a link that downloads another "xlnk" file comes
        /// back through this switch again.
        /// </summary>
        private void PrintUsingDocNativeApp(String sDestPath, String sFileName, String sExtension, PrintJobSettings.JobSettings oJobSettings)
        {
            m_UtilitiesManager.DebugLogMessage("PrintManager::PrintUsingDocNativeApp: Entered -- Print Job = {0}", sFileName);

            switch (sExtension.ToLower())
            {
                case "doc": 
                    PrintWordDocument(sDestPath, sFileName, oJobSettings);
                    break;
                case "docx":
                    PrintWordDocument(sDestPath, sFileName, oJobSettings);
                    break;
                case "jpg":
                    PrintImageDocument(sDestPath, sFileName, oJobSettings);
                    break;
                case "jpeg":
                    PrintImageDocument(sDestPath, sFileName, oJobSettings);
                    break;
                case "pdf":
                    PrintPDFDocument(sDestPath, sFileName, oJobSettings);
                    break;
                case "png":
                    PrintImageDocument(sDestPath, sFileName, oJobSettings);
                    break;
                case "ppt":
                    PrintPowerPointDocument(sDestPath, sFileName, oJobSettings);
                    break;
                case "pptx":
                    PrintPowerPointDocument(sDestPath, sFileName, oJobSettings);
                    break;
                case "rtf":
                    PrintTextDocument(sDestPath, sFileName, oJobSettings);
                    break;
                case "txt":
                    PrintTextDocument(sDestPath, sFileName, oJobSettings);
                    break;
                // An "xlnk" file holds a web address on its first line; the target is downloaded
                // into the job folder and dispatched again through this switch.
                case "xlnk":
                    PrintObrefenLinkDocument(sDestPath, sFileName, oJobSettings);
                    break;
                case "xls":
                    PrintExcelDocument(sDestPath, sFileName, oJobSettings);
                    break;
                case "xlsx":
                    PrintExcelDocument(sDestPath, sFileName, oJobSettings);
                    break;
                // An extension with no case finishes the job here: notify, remove the folder and
                // restore the count.
                default: 
                    NotificationManager oNotificationManager = new NotificationManager(m_oDataManager);
                    if (m_oDataManager.UseBoxNet)
                    {
                        oNotificationManager.SetBoxNetHistoryLogCallback(m_BoxNetUpdateHistoryLogCallback);
                    }
                    if (m_oDataManager.UseMobilePrint)
                    {
                        oNotificationManager.SetMobilePrintUpdateStatusCallback(m_MobilePrintUpdateStatusCallback);
                    }
                    oNotificationManager.SendUnsupportedPrintDocumentNotification(sFileName, oJobSettings.GetReplyToAddress());
                    m_UtilitiesManager.RemoveJobFromDisk(sDestPath);
                    m_oDataManager.DecrementJobCount();
                    break;
            }

            m_UtilitiesManager.DebugLogMessage("PrintManager::PrintUsingDocNativeApp: Exiting");
        }

        /// <summary>
        /// Decision table: matching password gives true; a mismatch on a job from the held queue
        /// gives true with nothing changed; a mismatch while SecurityKey is non-empty sends a
        /// notice and gives false; a mismatch while SecurityKey is the empty string stores the
        /// ticket's password as the key and gives true. Comparison uses the raw GetServicePassword
        /// value, and only the notice uses the decrypted form.
        /// </summary>
        private Boolean ValidateServicePassword(PrintJobSettings.JobSettings oJobSettings, Boolean bJobFromHeldQueue, String sSendStatusTo="")
        {
            m_UtilitiesManager.DebugLogMessage("PrintManager::ValidateServicePassword: Entered");

            if (oJobSettings.GetServicePassword() != m_oDataManager.SecurityKey)
            {
                if (bJobFromHeldQueue == false)
                {
                    if (m_oDataManager.SecurityKey != "")
                    {
                        NotificationManager oNotificationManager = new NotificationManager(m_oDataManager);
                        if (m_oDataManager.UseBoxNet)
                        {
                            oNotificationManager.SetBoxNetHistoryLogCallback(m_BoxNetUpdateHistoryLogCallback);
                        }
                        if (m_oDataManager.UseMobilePrint)
                        {
                            oNotificationManager.SetMobilePrintUpdateStatusCallback(m_MobilePrintUpdateStatusCallback);
                        }
                        oNotificationManager.SendWrongServicePasswordNotification(oJobSettings.GetDecryptedServicePassword(), sSendStatusTo);
                        m_UtilitiesManager.DebugLogMessage("PrintManager::ValidateServicePassword: Exiting with (False)");
                        return false;
                    }

                    // The first job that reaches this point sets the key, and later jobs must then
                    // match it.
                    m_oDataManager.SecurityKey = oJobSettings.GetServicePassword();
                }
            }

            m_UtilitiesManager.DebugLogMessage("PrintManager::ValidateServicePassword: Exiting with (True)");

            return true;
        }

        /// <summary>
        /// Copies the document into a Downloads folder under the user's Personal folder, creating
        /// that folder if needed. Every failure is logged and swallowed, so the caller gets no
        /// signal whether the copy happened.
        /// </summary>
        private void SaveToDownloads(String sSourcePath, String sFileName)
        {
            m_UtilitiesManager.DebugLogMessage("PrintManager::SaveToDownloads: Entered");
                       
            String sPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Downloads";
            if (!(Directory.Exists(sPath)))
            {
                try
                {
                    Directory.CreateDirectory(sPath);
                }
                catch (Exception err)
                {
                    err.HelpLink = "";
                    m_UtilitiesManager.DebugLogMessage("PrintManager::SaveToDownloads: Exited, Error: " + err.ToString());
                    return;
                }
            }

            String sDestPathAndFile = sPath + "\\" + sFileName;
            String sSourcePathAndFile = sSourcePath + "\\" + sFileName;
            
            // Ensure that there is no file in the destination path
            // with the same name as this file.  If so, then prefix
            // the filename with the date and time so as not to overwrite
            // the existing file.
            try
            {
                // Example: with "report.pdf" already present, the copy gets a name made of the
                // current month, day, year, 12-hour hour, minute, second and AM/PM marker joined
                // by dashes, then an underscore and "report.pdf". File.Copy does not overwrite, so
                // if that stamped name also exists (two saves in the same second) it throws and
                // the copy is logged and skipped.
                if (File.Exists(sDestPathAndFile))
                {
                    String sDatetimePart = String.Format("{0:MM-dd-yyyy_hh-mm-ss-tt}_", DateTime.Now);
                    sDestPathAndFile = sPath + "\\" + sDatetimePart + sFileName;
                    File.Copy(sSourcePathAndFile, sDestPathAndFile);

                }
                else
                {
                    File.Copy(sSourcePathAndFile, sDestPathAndFile);
                }
            }
            catch (Exception err)
            {
                err.HelpLink = "";
                m_UtilitiesManager.DebugLogMessage("PrintManager::SaveToDownloads: Exited, Error: " + err.ToString());
                return;
            }


            m_UtilitiesManager.DebugLogMessage("PrintManager::SaveToDownloads: Exited, Saved Location: " + sDestPathAndFile);
            
        }

        /// <summary>
        /// Same timestamp rule as SaveToDownloads, but into the local folder that SaveDocument
        /// chose; the file is only placed in that folder. The folder is created on demand unless
        /// sDestPath is null.
        /// </summary>
        private void SaveToDropbox(String sSourcePath, String sFileName, String sDestPath)
        {
            m_UtilitiesManager.DebugLogMessage("PrintManager::SaveToDropbox: Entered");

            String sDestPathAndFile = sDestPath + "\\" + sFileName;
            String sSourcePathAndFile = sSourcePath + "\\" + sFileName;

            // Create the desintation path if it doesn't exist
            if (sDestPath != null)
            {
                if (!(Directory.Exists(sDestPath)))
                {
                    try
                    {
                        Directory.CreateDirectory(sDestPath);
                    }
                    catch (Exception err)
                    {
                        err.HelpLink = "";
                        m_UtilitiesManager.DebugLogMessage("PrintManager::SaveToDropbox: Exited, Error: " + err.ToString());
                        return;
                    }
                }
            }

            // Ensure that there is no file in the destination path
            // with the same name as this file.  If so, then prefix
            // the filename with the date and time so as not to overwrite
            // the existing file.
            try
            {
                if (File.Exists(sDestPathAndFile))
                {
                    String sDatetimePart = String.Format("{0:MM-dd-yyyy_hh-mm-ss-tt}_", DateTime.Now);
                    sDestPathAndFile = sDestPath + "\\" + sDatetimePart + sFileName;
                    File.Copy(sSourcePathAndFile, sDestPathAndFile);

                }
                else
                {
                    File.Copy(sSourcePathAndFile, sDestPathAndFile);
                }
            }
            catch (Exception err)
            {
                err.HelpLink = "";
                m_UtilitiesManager.DebugLogMessage("PrintManager::SaveToDropbox: Exited, Error: " + err.ToString());
                return;
            }

            m_UtilitiesManager.DebugLogMessage("PrintManager::SaveToDropbox: Exited, Saved Location: " + sDestPathAndFile);
            
            

        }

        /// <summary>
        /// Walks the ticket's save locations in order, and each entry produces its own copy, so a
        /// repeated entry saves twice; entries matching no marker are ignored. A null list means
        /// nothing is saved and no notice is sent.
        /// </summary>
        private void SaveDocument(String sSourcePath, String sFileName, PrintJobSettings.JobSettings oJobSettings)
        {
            m_UtilitiesManager.DebugLogMessage("PrintManager::SaveDocument: Entered");

            List<String> oSaveLocationList = oJobSettings.GetSaveLocations();

            if (oSaveLocationList != null)
            {
                foreach (String sItem in oSaveLocationList)
                {
                    m_UtilitiesManager.DebugLogMessage("PrintManager::SaveDocument: Save Location: " + sItem);

                    // "file:" is tested first, so an entry containing both it and a cloud marker
                    // is saved to Downloads only.
                    if (sItem.Contains(m_sFILE))
                    {
                        SaveToDownloads(sSourcePath, sFileName);
                    }
                    else if ((sItem.Contains(m_sDROPBOX)) || (sItem.Contains(m_sBox)))
                    {
                        // Dropbox wins: when UseDropBox is on, box entries are also written into
                        // the Dropbox tree and the Box callback is not called.
                        if (m_oDataManager.UseDropBox)
                        {
                            String sDestPath = m_oDataManager.DropBoxPrintFolder;
                            if (sDestPath != null)
                            {
                                // The configured print folder's parent is the base. Example: print
                                // folder "D:\Dropbox\Print" and an entry ending in "/Scans" give
                                // "D:\Dropbox\Scans". A print folder with no backslash makes
                                // LastIndexOf return -1, and Substring then throws
                                // ArgumentOutOfRangeException out of SaveDocument.
                                sDestPath = sDestPath.Substring(0, sDestPath.LastIndexOf('\\'));
                                if (sDestPath != null)
                                {
                                    // Takes the segment after the last '/'; with no '/'
                                    // LastIndexOf gives -1, so the whole entry, marker included,
                                    // becomes the folder name.
                                    String sDropboxFolderName = sItem.Substring(sItem.LastIndexOf('/') + 1);
                                    if (sDropboxFolderName != null)
                                    {
                                        sDestPath = sDestPath + "\\" + sDropboxFolderName;
                                        SaveToDropbox(sSourcePath, sFileName, sDestPath);
                                    }
                                }
                            }
                        }
                        else if (m_oDataManager.UseBoxNet)
                        {
                            // A folder named exactly "Documents" (Equals is case-sensitive) passes
                            // false to the copy callback; any other name passes true.
                            String sBoxFolderName = sItem.Substring(sItem.LastIndexOf('/') + 1);
                            if (sBoxFolderName.Equals("Documents"))
                            {
                                m_BoxNetCopyDocumentsCallback(sSourcePath + "\\" + sFileName, false);
                            }
                            else
                            {
                                m_BoxNetCopyDocumentsCallback(sSourcePath + "\\" + sFileName, true);
                            }
                        }
                    }

                }

                // Only SaveOnly jobs get a success notice here; PrintAndSave jobs go on to
                // printing. The notice is sent whether or not each copy succeeded, because the
                // save helpers swallow their errors, and this notifier is also given the job
                // settings.
                if (oJobSettings.GetSaveState() == PrintJobSettings.JobSettings.PrintJobSaveStates.SaveOnly)
                {
                    NotificationManager oNotificationManager = new NotificationManager(m_oDataManager, oJobSettings);
                    if (m_oDataManager.UseBoxNet)
                    {
                        oNotificationManager.SetBoxNetHistoryLogCallback(m_BoxNetUpdateHistoryLogCallback);
                    }
                    if (m_oDataManager.UseMobilePrint)
                    {
                        oNotificationManager.SetMobilePrintUpdateStatusCallback(m_MobilePrintUpdateStatusCallback);
                    }
                    oNotificationManager.SendSaveSuccessNotification(sFileName, oJobSettings.GetReplyToAddress());
                }
            }

            m_UtilitiesManager.DebugLogMessage("PrintManager::SaveDocument: Exiting");
        }

        /// <summary>
        /// sFileName is reused: it starts as the link file's name and is replaced by the downloaded
        /// target's name, or set to null on any failure.
        /// </summary>
        private void PrintObrefenLinkDocument(String sDestPath, String sFileName, PrintJobSettings.JobSettings oJobSettings)
        {
            String sURL = null;
            try
            {
                // Only the first line is read. An empty file gives null and an IOException is
                // swallowed, and both lead to cleanup below; other exception types, such as
                // UnauthorizedAccessException, leave the method.
                System.IO.StreamReader oReader = new System.IO.StreamReader(sDestPath + "\\" + sFileName);
                sURL = oReader.ReadLine();
                oReader.Close();
            }
            catch (System.IO.IOException err)
            {
                err.HelpLink = "";
            }

            if (sURL != null)
            {
                sFileName = null;
                try
                {
                    Uri myUri = new Uri(sURL);
                    // Only http and https are accepted; any other scheme, like an address that
                    // fails to parse, lands in the catch below and the job is dropped.
                    if (myUri.Scheme != Uri.UriSchemeHttp && myUri.Scheme != Uri.UriSchemeHttps)
                    {
                        throw new NotSupportedException("A link must be an http or https address");
                    }
                    WebRequest oReq = WebRequest.CreateDefault(myUri);
                    // GetResponse follows redirects, so ResponseUri is the final address; it is
                    // used only to name the file, and the download below requests the link's own
                    // address again.
                    WebResponse oResp = oReq.GetResponse();

                    if (oResp != null)
                    {
                        String sResponseUri = oResp.ResponseUri.ToString();
                        oResp.Close();      // an open response holds one of the host's two connections
                        String[] saSplitString = sResponseUri.Split('/');
                        // Example: a final address whose path ends in "/files/report.pdf" yields
                        // "report.pdf"; a query string stays attached to the last segment, and an
                        // address ending in '/' yields an empty name.
                        sFileName = saSplitString[saSplitString.Length - 1];

                        using (WebClient oClient = new WebClient())
                        {
                            oClient.DownloadFile(sURL, sDestPath + "\\" + sFileName);
                        }
                        
                       
                    }
                }
                catch (Exception err)
                {
                    sFileName = null;
                    err.HelpLink = "";
                }

                // The downloaded file is dispatched on its own extension with the same job
                // settings, so it prints as if it had arrived directly.
                if (sFileName != null)
                {
                    String sExtension = m_UtilitiesManager.GetFileExtension(sFileName);
                    if (sExtension != null)
                    {
                        PrintUsingDocNativeApp(sDestPath, sFileName, sExtension, oJobSettings);
                    }
                }
                else
                {
                    m_UtilitiesManager.RemoveJobFromDisk(sDestPath);
                    m_oDataManager.DecrementJobCount();
                }
            }
            else
            {
                m_UtilitiesManager.RemoveJobFromDisk(sDestPath);
                m_oDataManager.DecrementJobCount();
            }

            return;
        }

        /// <summary>
        /// Two stages: a resizer helper scales the image to the ticket's size and writes a JPEG
        /// next to the original, then a printer helper prints that JPEG on a print thread. The
        /// resizer is started without waiting, and the polling loop below is the only link in time
        /// between the two.
        /// </summary>
        private void PrintImageDocument(String DestPath, String FileName, PrintJobSettings.JobSettings oJobSettings)
        {
            m_UtilitiesManager.DebugLogMessage("PrintManager::PrintImageDocument: Entered");

            const String sDBLQUOTE = "\"";

            Size size = oJobSettings.GetImageSize();

            // Arguments are the quoted image path, then width, then height; for example,
            // "jobs\7\photo.png" 800 600 for an 800 by 600 size.
            String sArgumentsResize = sDBLQUOTE + DestPath + "\\" + FileName + sDBLQUOTE + " " + size.Width + " " + size.Height;

            try
            {
                // A failure to launch the resizer is ignored, so the wait below runs out and
                // printing is still attempted.
                System.Diagnostics.Process.Start(sDBLQUOTE + m_sInstallPath + m_sEXECUTABLE_FILE_NAME_IMAGE_RESIZER + sDBLQUOTE, sArgumentsResize);
            }
            catch (Exception err)
            {
                err.HelpLink = "";
            }

            int iCopies = oJobSettings.GetCopies();
            // The resizer's output name is the original with ".jpg" appended, so "photo.png"
            // becomes "photo.png.jpg"; this name, not the original, is what the print thread
            // receives.
            String SzFileName = FileName + ".jpg";
            String SzFilePath = DestPath + "\\" + SzFileName;

            // Polls up to ten times, one second apart, until the output can be opened; opening
            // fails while the file is missing or held by another process without sharing. After
            // about ten seconds the method continues even if the file never opened, and the stream
            // is closed at once because it only tests availability.
            FileStream fs = null;     // File Test 
            int iTimeOut = 10;
            while (iTimeOut > 0)
            {

                try
                {
                    fs = new FileStream(SzFilePath, FileMode.Open);
                }
                catch (System.IO.IOException err)
                {
                    err.HelpLink = "";
                    if (fs != null) fs.Close();
                    fs = null;

                }
                catch (UnauthorizedAccessException err)
                {
                    err.HelpLink = "";
                    if (fs != null) fs.Close();
                    fs = null;
                }

                if (fs == null)
                {
                    Thread.Sleep(1000);
                    iTimeOut--;
                }
                else
                {
                    iTimeOut = 0;
                }
            }
            if (fs != null) fs.Close();
            fs = null;

            // The copy count goes to the helper on its command line, which is why this entry's
            // Copies stays 1.
            String sArguments = sDBLQUOTE + SzFilePath + sDBLQUOTE + " " + sDBLQUOTE + iCopies + sDBLQUOTE;

            String sPrinterPathTemp1 = sDBLQUOTE + m_sInstallPath + m_sEXECUTABLE_FILE_NAME_IMAGE_PRINTER + sDBLQUOTE;
            String sPrinterPathTemp2 = sDBLQUOTE + sPrinterPathTemp1 + sDBLQUOTE;

            // The elements are assigned in place right after the array is created, which works
            // because DocumentNativeApplicationInfo is a value type; with a reference type each
            // element would start null.
            DocumentNativeApplicationInfo[] oDocumentNativeApplicationInfos = new DocumentNativeApplicationInfo[1];

            oDocumentNativeApplicationInfos[0].Application = sPrinterPathTemp2;
            oDocumentNativeApplicationInfos[0].CommandLine = sArguments;
            oDocumentNativeApplicationInfos[0].Copies = 1;
            oDocumentNativeApplicationInfos[0].WaitForResponse = true;
            oDocumentNativeApplicationInfos[0].Timeout = 120000;        // miliseconds, spend up to 2 mins printing the photo

            // Receives the count and the entries in order, plus the folder and the resized file
            // name, so it works on the JPEG rather than the source image.
            PrintThread oPrintThread = new PrintThread(m_oDataManager, oDocumentNativeApplicationInfos.Length, oDocumentNativeApplicationInfos, DestPath, SzFileName, m_PrintImageLock, oJobSettings);
            if (m_oDataManager.UseBoxNet)
            {
                oPrintThread.SetBoxNetHistoryLogCallback(m_BoxNetUpdateHistoryLogCallback);
            }
            if (m_oDataManager.UseMobilePrint)
            {
                oPrintThread.SetMobilePrintUpdateStatusCallback(m_MobilePrintUpdateStatusCallback);
            }
            // A dedicated thread lets PrintDocument return and release its lock while the helper
            // runs for up to its timeout; a new Thread is a foreground thread by default, so it
            // keeps the process alive until it ends.
            Thread oThread = new Thread(new ThreadStart(oPrintThread.RunThread));

            try
            {
                oThread.Start();
            }
            catch (Exception ex)
            {
                m_UtilitiesManager.DebugLogMessage("Error: " + ex.Message);
            }

            m_UtilitiesManager.DebugLogMessage("PrintManager::PrintImageDocument: Exiting");

        }

        /// <summary>
        /// RTF and text files get three entries: the helpers named by the WORD and WORD03
        /// constants, then write.exe with its /p switch.
        /// </summary>
        private void PrintTextDocument(String sDestPath, String sFileName, PrintJobSettings.JobSettings oJobSettings)
        {
            m_UtilitiesManager.DebugLogMessage("PrintManager::PrintTextDocument: Entered");

            const String sDBLQUOTE = "\"";

            String sDocPath = sDestPath + "\\" + sFileName;
            String sArguments = sDBLQUOTE + sDocPath + sDBLQUOTE + " " + oJobSettings.GetCopies();
            String sSwitch = " /p ";
            // write.exe receives only "/p" and the quoted path, with no copy count, so its entry
            // carries the count in Copies and is the only entry with WaitForResponse false.
            String sArgumentsPrintWordpad = sSwitch + sDBLQUOTE + sDocPath + sDBLQUOTE;

            String sPrinterPathTemp = sDBLQUOTE + m_sInstallPath + m_sEXECUTABLE_FILE_NAME_WORD_PRINTER + sDBLQUOTE;
            String sPrinterPath03Temp = sDBLQUOTE + m_sInstallPath + m_sEXECUTABLE_FILE_NAME_WORD03_PRINTER + sDBLQUOTE;

            String sPrinterPath = sDBLQUOTE + sPrinterPathTemp + sDBLQUOTE;
            String sPrinterPath03 = sDBLQUOTE + sPrinterPath03Temp + sDBLQUOTE;
            String sWordpadPath = sDBLQUOTE + m_sEXECUTABLE_FILE_NAME_WORDPAD + sDBLQUOTE;

            DocumentNativeApplicationInfo[] oDocumentNativeApplicationInfos = new DocumentNativeApplicationInfo[3];

            oDocumentNativeApplicationInfos[0].Application = sPrinterPath;
            oDocumentNativeApplicationInfos[0].CommandLine = sArguments;
            oDocumentNativeApplicationInfos[0].Copies = 1;
            oDocumentNativeApplicationInfos[0].WaitForResponse = true;
            oDocumentNativeApplicationInfos[0].Timeout = 120000;        // miliseconds; 120 seconds

            oDocumentNativeApplicationInfos[1].Application = sPrinterPath03;
            oDocumentNativeApplicationInfos[1].CommandLine = sArguments;
            oDocumentNativeApplicationInfos[1].Copies = 1;
            oDocumentNativeApplicationInfos[1].WaitForResponse = true;
            oDocumentNativeApplicationInfos[1].Timeout = 120000;        // miliseconds; 120 seconds

            oDocumentNativeApplicationInfos[2].Application = sWordpadPath;
            oDocumentNativeApplicationInfos[2].CommandLine = sArgumentsPrintWordpad;
            oDocumentNativeApplicationInfos[2].Copies = oJobSettings.GetCopies();
            oDocumentNativeApplicationInfos[2].WaitForResponse = false;
            oDocumentNativeApplicationInfos[2].Timeout = 20000;         // miliseconds; 20 seconds

            PrintThread oPrintThread = new PrintThread(m_oDataManager, oDocumentNativeApplicationInfos.Length, oDocumentNativeApplicationInfos, sDestPath, sFileName, m_PrintImageLock, oJobSettings);
            if (m_oDataManager.UseBoxNet)
            {
                oPrintThread.SetBoxNetHistoryLogCallback(m_BoxNetUpdateHistoryLogCallback);
            }
            if (m_oDataManager.UseMobilePrint)
            {
                oPrintThread.SetMobilePrintUpdateStatusCallback(m_MobilePrintUpdateStatusCallback);
            }
            Thread oThread = new Thread(new ThreadStart(oPrintThread.RunThread));

            try
            {
                oThread.Start();
            }
            catch (Exception ex)
            {
                m_UtilitiesManager.DebugLogMessage("Error: " + ex.Message);
            }

            m_UtilitiesManager.DebugLogMessage("PrintManager::PrintTextDocument: Exiting");

        }

        /// <summary>
        /// Two entries with the same arguments, differing only in the helper executable; both
        /// receive the copy count on the command line, so Copies stays 1.
        /// </summary>
        private void PrintWordDocument(String DestPath, String FileName, PrintJobSettings.JobSettings oJobSettings)
        {
            m_UtilitiesManager.DebugLogMessage("PrintManager::PrintWordDocument: Entered");

            const String sDBLQUOTE = "\"";

            String sDocPath = DestPath + "\\" + FileName;
            // Example: three copies of "jobs\7\letter.docx" give the quoted path, a space, then 3.
            String sArguments = sDBLQUOTE + sDocPath + sDBLQUOTE + " " + oJobSettings.GetCopies();

            String sPrinterPathTemp = sDBLQUOTE + m_sInstallPath + m_sEXECUTABLE_FILE_NAME_WORD_PRINTER + sDBLQUOTE;
            String sPrinterPath03Temp = sDBLQUOTE + m_sInstallPath + m_sEXECUTABLE_FILE_NAME_WORD03_PRINTER + sDBLQUOTE;

            String sPrinterPath = sDBLQUOTE + sPrinterPathTemp + sDBLQUOTE;
            String sPrinterPath03 = sDBLQUOTE + sPrinterPath03Temp + sDBLQUOTE;

            DocumentNativeApplicationInfo[] oDocumentNativeApplicationInfos = new DocumentNativeApplicationInfo[2];

            oDocumentNativeApplicationInfos[0].Application = sPrinterPath;
            oDocumentNativeApplicationInfos[0].CommandLine = sArguments;
            oDocumentNativeApplicationInfos[0].Copies = 1;
            oDocumentNativeApplicationInfos[0].WaitForResponse = true;
            oDocumentNativeApplicationInfos[0].Timeout = 120000;        // miliseconds; 120 seconds

            oDocumentNativeApplicationInfos[1].Application = sPrinterPath03;
            oDocumentNativeApplicationInfos[1].CommandLine = sArguments;
            oDocumentNativeApplicationInfos[1].Copies = 1;
            oDocumentNativeApplicationInfos[1].WaitForResponse = true;
            oDocumentNativeApplicationInfos[1].Timeout = 120000;        // miliseconds; 120 seconds

            PrintThread oPrintThread = new PrintThread(m_oDataManager, oDocumentNativeApplicationInfos.Length, oDocumentNativeApplicationInfos, DestPath, FileName, m_PrintImageLock, oJobSettings);
            if (m_oDataManager.UseBoxNet)
            {
                oPrintThread.SetBoxNetHistoryLogCallback(m_BoxNetUpdateHistoryLogCallback);
            }
            if (m_oDataManager.UseMobilePrint)
            {
                oPrintThread.SetMobilePrintUpdateStatusCallback(m_MobilePrintUpdateStatusCallback);
            }
            Thread oThread = new Thread(new ThreadStart(oPrintThread.RunThread));

            try
            {
                oThread.Start();
            }
            catch (Exception ex)
            {
                m_UtilitiesManager.DebugLogMessage("Error: " + ex.Message);
            }

            m_UtilitiesManager.DebugLogMessage("PrintManager::PrintWordDocument: Exited");
        }

        /// <summary>
        /// Same layout as PrintWordDocument, using the helpers named by the POWERPOINT and
        /// POWERPOINT03 constants.
        /// </summary>
        private void PrintPowerPointDocument(String DestPath, String FileName, PrintJobSettings.JobSettings oJobSettings)
        {
            m_UtilitiesManager.DebugLogMessage("PrintManager::PrintPowerPointDocument: Entered");

            const String sDBLQUOTE = "\"";

            String sDocPath = DestPath + "\\" + FileName;
            String sArguments = sDBLQUOTE + sDocPath + sDBLQUOTE + " " + oJobSettings.GetCopies();

            String sPrinterPathTemp = sDBLQUOTE + m_sInstallPath + m_sEXECUTABLE_FILE_NAME_POWERPOINT_PRINTER + sDBLQUOTE;
            String sPrinterPath03Temp = sDBLQUOTE + m_sInstallPath + m_sEXECUTABLE_FILE_NAME_POWERPOINT03_PRINTER + sDBLQUOTE;

            String sPrinterPath = sDBLQUOTE + sPrinterPathTemp + sDBLQUOTE;
            String sPrinterPath03 = sDBLQUOTE + sPrinterPath03Temp + sDBLQUOTE;

            DocumentNativeApplicationInfo[] oDocumentNativeApplicationInfos = new DocumentNativeApplicationInfo[2];

            oDocumentNativeApplicationInfos[0].Application = sPrinterPath;
            oDocumentNativeApplicationInfos[0].CommandLine = sArguments;
            oDocumentNativeApplicationInfos[0].Copies = 1;
            oDocumentNativeApplicationInfos[0].WaitForResponse = true;
            oDocumentNativeApplicationInfos[0].Timeout = 120000;        // miliseconds; 120 seconds

            oDocumentNativeApplicationInfos[1].Application = sPrinterPath03;
            oDocumentNativeApplicationInfos[1].CommandLine = sArguments;
            oDocumentNativeApplicationInfos[1].Copies = 1;
            oDocumentNativeApplicationInfos[1].WaitForResponse = true;
            oDocumentNativeApplicationInfos[1].Timeout = 120000;        // miliseconds; 120 seconds


            PrintThread oPrintThread = new PrintThread(m_oDataManager, oDocumentNativeApplicationInfos.Length, oDocumentNativeApplicationInfos, DestPath, FileName, m_PrintImageLock, oJobSettings);
            if (m_oDataManager.UseBoxNet)
            {
                oPrintThread.SetBoxNetHistoryLogCallback(m_BoxNetUpdateHistoryLogCallback);
            }
            if (m_oDataManager.UseMobilePrint)
            {
                oPrintThread.SetMobilePrintUpdateStatusCallback(m_MobilePrintUpdateStatusCallback);
            }
            Thread oThread = new Thread(new ThreadStart(oPrintThread.RunThread));

            try
            {
                oThread.Start();
            }
            catch (Exception ex)
            {
                m_UtilitiesManager.DebugLogMessage("Error: " + ex.Message);
            }

            m_UtilitiesManager.DebugLogMessage("PrintManager::PrintPowerPointDocument: Exited");
        }

        /// <summary>
        /// Same layout as PrintWordDocument, using the EXCEL and EXCEL03 helpers, with longer
        /// timeouts on both entries.
        /// </summary>
        private void PrintExcelDocument(String DestPath, String FileName, PrintJobSettings.JobSettings oJobSettings)
        {
            m_UtilitiesManager.DebugLogMessage("PrintManager::PrintPowerPointDocument: Entered");

            const String sDBLQUOTE = "\"";

            String sDocPath = DestPath + "\\" + FileName;
            String sArguments = sDBLQUOTE + sDocPath + sDBLQUOTE + " " + oJobSettings.GetCopies();

            String sPrinterPathTemp = sDBLQUOTE + m_sInstallPath + m_sEXECUTABLE_FILE_NAME_EXCEL_PRINTER + sDBLQUOTE;
            String sPrinterPath03Temp = sDBLQUOTE + m_sInstallPath + m_sEXECUTABLE_FILE_NAME_EXCEL03_PRINTER + sDBLQUOTE;

            String sPrinterPath = sDBLQUOTE + sPrinterPathTemp + sDBLQUOTE;
            String sPrinterPath03 = sDBLQUOTE + sPrinterPath03Temp + sDBLQUOTE;

            DocumentNativeApplicationInfo[] oDocumentNativeApplicationInfos = new DocumentNativeApplicationInfo[2];

            oDocumentNativeApplicationInfos[0].Application = sPrinterPath;
            oDocumentNativeApplicationInfos[0].CommandLine = sArguments;
            oDocumentNativeApplicationInfos[0].Copies = 1;
            oDocumentNativeApplicationInfos[0].WaitForResponse = true;
            oDocumentNativeApplicationInfos[0].Timeout = 180000;        // miliseconds; 3 mins

            oDocumentNativeApplicationInfos[1].Application = sPrinterPath03;
            oDocumentNativeApplicationInfos[1].CommandLine = sArguments;
            oDocumentNativeApplicationInfos[1].Copies = 1;
            oDocumentNativeApplicationInfos[1].WaitForResponse = true;
            oDocumentNativeApplicationInfos[1].Timeout = 180000;        // miliseconds; 3 mins

            PrintThread oPrintThread = new PrintThread(m_oDataManager, oDocumentNativeApplicationInfos.Length, oDocumentNativeApplicationInfos, DestPath, FileName, m_PrintImageLock, oJobSettings);
            if (m_oDataManager.UseBoxNet)
            {
                oPrintThread.SetBoxNetHistoryLogCallback(m_BoxNetUpdateHistoryLogCallback);
            }
            if (m_oDataManager.UseMobilePrint)
            {
                oPrintThread.SetMobilePrintUpdateStatusCallback(m_MobilePrintUpdateStatusCallback);
            }
            Thread oThread = new Thread(new ThreadStart(oPrintThread.RunThread));

            try
            {
                oThread.Start();
            }
            catch (Exception ex)
            {
                m_UtilitiesManager.DebugLogMessage("Error: " + ex.Message);
            }

            m_UtilitiesManager.DebugLogMessage("PrintManager::PrintPowerPointDocument: Exited");
        }

        /// <summary>
        /// A single entry for the PDF helper, with the longest timeout of any document type in this
        /// class.
        /// </summary>
        private void PrintPDFDocument(String DestPath, String FileName, PrintJobSettings.JobSettings oJobSettings)
        {
            m_UtilitiesManager.DebugLogMessage("PrintManager::PrintPDFDocument: Entered");

            const String sDBLQUOTE = "\"";

            String sDocPath = DestPath + "\\" + FileName;
            String sArguments = sDBLQUOTE + sDocPath + sDBLQUOTE + " " + oJobSettings.GetCopies();

            String sPrinterPathTemp = sDBLQUOTE + m_sInstallPath + m_sEXECUTABLE_FILE_NAME_PDF_PRINTER + sDBLQUOTE;

            String sPrinterPath = sDBLQUOTE + sPrinterPathTemp + sDBLQUOTE;

            // With only one entry, a failed launch or a timeout here leaves PrintThread no other
            // helper to try for this document.
            DocumentNativeApplicationInfo[] oDocumentNativeApplicationInfos = new DocumentNativeApplicationInfo[1];

            oDocumentNativeApplicationInfos[0].Application = sPrinterPath;
            oDocumentNativeApplicationInfos[0].CommandLine = sArguments;
            oDocumentNativeApplicationInfos[0].Copies = 1;
            oDocumentNativeApplicationInfos[0].WaitForResponse = true;
            oDocumentNativeApplicationInfos[0].Timeout = 600000;        // miliseconds; 10 mins


            PrintThread oPrintThread = new PrintThread(m_oDataManager, oDocumentNativeApplicationInfos.Length, oDocumentNativeApplicationInfos, DestPath, FileName, m_PrintImageLock, oJobSettings);
            if (m_oDataManager.UseBoxNet)
            {
                oPrintThread.SetBoxNetHistoryLogCallback(m_BoxNetUpdateHistoryLogCallback);
            }
            if (m_oDataManager.UseMobilePrint)
            {
                oPrintThread.SetMobilePrintUpdateStatusCallback(m_MobilePrintUpdateStatusCallback);
            }
            Thread oThread = new Thread(new ThreadStart(oPrintThread.RunThread));

            try
            {
                oThread.Start();
            }
            catch (Exception ex)
            {
                m_UtilitiesManager.DebugLogMessage("Error: " + ex.Message);
            }

            m_UtilitiesManager.DebugLogMessage("PrintManager::PrintPDFDocument: Entered");
        }
    }
}
