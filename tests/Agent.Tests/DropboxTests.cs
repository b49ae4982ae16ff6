/*
 * Runs the Dropbox job path end to end on disk. NewDropbox writes the info.json that the manager
 * reads to find the Dropbox folder, and the manager then derives the print queue folder, creates
 * it and stores it in settings. WriteJob drops job folders with a save-only ticket into that
 * queue. Each test calls PrintAvailableDocuments for agent passes and then checks the queue, the
 * saved documents or the status log kept beside the queue. All tests share one info.json path, so
 * each NewDropbox call overwrites it with a new, unique Dropbox folder.
 */
using System;
using System.IO;
using System.Threading;
using Utilities;
using Xunit;
using ZenviBex;

namespace AgentTests
{
    /// <summary>
    /// Dropbox folder jobs, joined as the agent joins them: DropBoxManager, FolderPrintPathManager,
    /// PrintManager, NotificationManager and StatusLogManager. The Dropbox desktop program is
    /// stood in for by what it leaves on disk: its info.json naming a Dropbox folder.
    /// </summary>
    public class DropboxTests
    {
        /// <summary>
        /// One fixed path used by every test here. NewDropbox overwrites it each time, and the
        /// first test deletes it to show the manager reports Dropbox as absent without it.
        /// </summary>
        private static readonly string SettingsFile = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/Dropbox/info.json";

        private SafeDataManager m_Settings;
        private UtilitiesManager m_Utilities;
        private PrintManager m_PrintManager;
        private string m_Dropbox;

        /// <summary>
        /// A fresh profile with Dropbox chosen and a new Dropbox folder named in info.json; the
        /// print folder is found and stored as the agent does on its first pass.
        /// </summary>
        private DropBoxManager NewDropbox()
        {
            m_Settings = TestSetup.FreshSettings(out m_Utilities);
            m_Settings.UseDropBox = true;
            m_PrintManager = new PrintManager(m_Settings, m_Utilities);
            // A new folder name on each call (32 hex digits in the N format), so documents and
            // logs from earlier runs never mix with this one.
            m_Dropbox = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/Dropbox-" + Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            // Only personal.path matters to the asserts: the first test expects the queue to sit
            // below this path.
            File.WriteAllText(SettingsFile, "{\"personal\": {\"path\": \"" + m_Dropbox + "\", \"host\": 1}}");
            DropBoxManager oDropbox = new DropBoxManager(m_Settings, m_Utilities, m_PrintManager);
            // Must run before Queue is read. It fills DropBoxPrintFolder in settings, and Queue,
            // StatusLog and WriteJob all build on that.
            oDropbox.GetAndStoreDropboxPrintFolder();
            return oDropbox;
        }

        private string Queue { get { return m_Settings.DropBoxPrintFolder; } }

        private string StatusLog { get { return File.ReadAllText(Queue + "\\Obrefen PrintBack.log"); } }

        /// <summary>A job folder holding a document and a save-only ticket to Dropbox Documents.</summary>
        private string WriteJob(string sJob, string sDocument, string sText)
        {
            string sFolder = Queue + "\\" + sJob;
            Directory.CreateDirectory(sFolder);
            File.WriteAllText(sFolder + "\\" + sDocument, sText);
            // The ticket takes the document's name plus .ticket. Its save-only disposition sends
            // the document to the Documents folder under the Dropbox folder without printing, as
            // the third test checks.
            File.WriteAllText(sFolder + "\\" + sDocument + ".ticket",
                "<print-job><print-settings><xpif><job-template-attributes><job-save-disposition>" +
                "<save-disposition>save-only</save-disposition>" +
                "<save-info><save-location>dropbox:/Obrefen PrintBack/Documents</save-location></save-info>" +
                "</job-save-disposition></job-template-attributes></xpif></print-settings></print-job>");
            return sFolder;
        }

        private static void PassUntilGone(DropBoxManager oDropbox, string sFolder)
        {
            // Polls until the job folder is gone: at most 50 passes, each after 100 ms, so about
            // five seconds. If the job never finishes, the loop just ends and the caller's assert
            // fails.
            for (int i = 0; i < 50 && Directory.Exists(sFolder); i++)
            {
                Thread.Sleep(100);
                oDropbox.PrintAvailableDocuments();
            }
        }

        [Fact]
        public void DropboxIsFoundByItsSettingsFileAndThePrintFolderIsStoredAndCreated()
        {
            File.Delete(SettingsFile);
            Assert.False(DropBoxManager.isDropBoxInstalled);

            NewDropbox();

            Assert.True(DropBoxManager.isDropBoxInstalled);
            Assert.Equal(m_Dropbox + "\\Obrefen PrintBack\\Print Queue", Queue);
            Assert.True(Directory.Exists(Queue));
        }

        [Fact]
        public void JobFolderCopiedInIsHandledLoggedAndRemoved()
        {
            DropBoxManager oDropbox = NewDropbox();
            // Watching is started so a folder created after the manager is noticed; once watching
            // stops, the same kind of folder is ignored, as a later test shows.
            oDropbox.StartWatching();

            string sJob = WriteJob("job1", "report.txt", "hello");
            PassUntilGone(oDropbox, sJob);

            Assert.False(Directory.Exists(sJob));
            Assert.Contains("Your print job is complete" + Environment.NewLine + "Document: report.txt", StatusLog);
        }

        [Fact]
        public void SavedDocumentGoesToDocumentsAndATakenNameGetsTheDatePrefix()
        {
            NewDropbox();
            WriteJob("job1", "report.txt", "first");
            WriteJob("job2", "report.txt", "second");

            // Job folders left from a previous run are found when the folder manager starts.
            new DropBoxManager(m_Settings, m_Utilities, m_PrintManager).PrintAvailableDocuments();

            string sDocuments = m_Dropbox + "/Obrefen PrintBack/Documents";
            // Both jobs save report.txt. One keeps the name and the other gets a prefix: two
            // two-digit groups, a four-digit group, a time with seconds, then AM or PM. Which job
            // gets which name is not fixed, so the texts are sorted before comparing.
            string[] saPrefixed = Directory.GetFiles(sDocuments, "*_report.txt");
            Assert.Single(saPrefixed);
            Assert.Matches(@"/\d\d-\d\d-\d{4}_\d\d-\d\d-\d\d-[AP]M_report\.txt$", saPrefixed[0]);
            string[] saTexts = { File.ReadAllText(sDocuments + "/report.txt"), File.ReadAllText(saPrefixed[0]) };
            Array.Sort(saTexts);
            Assert.Equal(new[] { "first", "second" }, saTexts);
        }

        [Fact]
        public void JobFolderThatNeverGetsItsFilesIsDroppedWithTheTimeoutNotice()
        {
            DropBoxManager oDropbox = NewDropbox();
            oDropbox.StartWatching();
            string sJob = Queue + "\\stalled";
            Directory.CreateDirectory(sJob);
            // Gives the watcher time to report the new folder before the counted passes start.
            Thread.Sleep(500);

            // The countdown starts at 60: one pass each.
            for (int i = 0; i < 60; i++)
            {
                oDropbox.PrintAvailableDocuments();
            }
            // After 60 passes the empty folder is still there. The 61st pass removes it and writes
            // the timed-out notice.
            Assert.True(Directory.Exists(sJob));
            oDropbox.PrintAvailableDocuments();

            Assert.False(Directory.Exists(sJob));
            Assert.Contains("Your print job timed out", StatusLog);
        }

        [Fact]
        public void FolderIsNoLongerWatchedOnceWatchingStops()
        {
            DropBoxManager oDropbox = NewDropbox();
            oDropbox.StartWatching();
            oDropbox.StopWatching();
            Assert.False(oDropbox.isWatchingFolder);

            string sJob = WriteJob("job1", "report.txt", "hello");
            Thread.Sleep(500);
            // The manager was built before the job folder existed, and without the watcher this
            // pass does not pick the folder up, so the job stays.
            oDropbox.PrintAvailableDocuments();

            Assert.True(Directory.Exists(sJob));
        }

        [Fact]
        public void StatusLogKeepsItsNewest58Entries()
        {
            NewDropbox();
            NotificationManager oNotification = new NotificationManager(m_Settings);
            // Ten blank lines come first to show they do not count toward the entry limit.
            File.WriteAllText(Queue + "\\Obrefen PrintBack.log", new string('\n', 10));    // blank lines are not entries
            for (int i = 1; i <= 60; i++)
            {
                oNotification.SendSaveSuccessNotification(String.Format("doc{0:D2}.txt", i), Queue);
                // doc01 survives the first 59 notices and is gone right after the 60th.
                Assert.Equal(i < 60, StatusLog.Contains("doc01.txt"));
            }

            string sLog = StatusLog;
            Assert.DoesNotContain("doc01.txt", sLog);
            Assert.DoesNotContain("doc02.txt", sLog);
            Assert.Contains("doc03.txt", sLog);
            Assert.Contains("doc60.txt", sLog);
            // Splitting on the entry label gives one more piece than there are labels, so this
            // counts 58 entries: doc03 through doc60.
            Assert.Equal(58, sLog.Split(new string[] { "Document: " }, StringSplitOptions.None).Length - 1);
        }
    }
}
