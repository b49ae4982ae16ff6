/*
 * Runs print jobs through PrintManager, PrintThread, PrintTicketParser and the agent's tray
 * handlers, then checks the outcome on disk: the status log in the reply folder, the Downloads
 * folder and whether the job folder is gone. Each test instance gets a fresh settings profile and
 * its own root folder. The printer program is compiled once per process and put in place of the
 * agent's own folder by reflection. Most tests follow the same order: build a ticket with Ticket,
 * write the job folder with Job, call PrintDocument, then wait in AssertJobEnded before reading
 * the log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using PrintJobSettings;
using Utilities;
using Xunit;
using ZenviBex;

namespace AgentTests
{
    /// <summary>
    /// What PrintManager does with a job. Notices go to the status log of a shared folder
    /// (UseDropBox), and the printer programs are a small program the tests build: it answers in
    /// its document's ".out" file through AutomationOutput, with its second argument's word
    /// (success when none; "silent" gives no answer, "once" answers only its first run).
    /// </summary>
    public class PrintingTests
    {
        /// <summary>
        /// C# source for the printer program, with doubled quotes in the verbatim string. a[0] is
        /// the document path and a[1] the optional word. "once" leaves a marker file named after
        /// the document, so a second run on the same document returns without writing any answer.
        /// Any word not handled here, including none, ends in WriteSuccess.
        /// </summary>
        private const string PrinterSource = @"class Printer { static void Main(string[] a) {
            string sWord = a.Length > 1 ? a[1] : """";
            if (sWord == ""silent"" || (sWord == ""once"" && System.IO.File.Exists(a[0] + "".printed""))) return;
            if (sWord == ""once"") System.IO.File.WriteAllText(a[0] + "".printed"", """");
            AutomationOutput.OutputFile o = new AutomationOutput.OutputFile(a[0]);
            if (sWord == ""margin"") o.WriteFailureMargin();
            else if (sWord == ""noapp"") o.WriteFailureNoApp();
            else if (sWord == ""open"") o.WriteFailureOpen();
            else if (sWord == ""unknown"") o.WriteUnknownFailure();
            else o.WriteSuccess();
            o.CloseOutput(); } }";

        /// <summary>
        /// The three lines are joined with newlines, so one Contains check needs the error line,
        /// the document line and the submitted line to appear together in this order.
        /// </summary>
        private const string PrintError = "could not be completed\nDocument: answer.docx\nSubmitted to:";

        /// <summary>
        /// Cached for the whole test process, so the compile in PrinterFolder runs once. It stays
        /// null until that compile succeeds.
        /// </summary>
        private static string s_PrinterFolder;

        private readonly UtilitiesManager m_Utilities;
        private readonly SafeDataManager m_Settings;
        private readonly string m_Root;
        private readonly string m_StatusFolder;
        /// <summary>
        /// This is the real Downloads folder under the user's Personal folder, not under m_Root, so
        /// files there outlast each test. The tests therefore use distinct names, or clear old
        /// copies first.
        /// </summary>
        private readonly string m_Downloads = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/Downloads";

        public PrintingTests()
        {
            // FreshSettings removes the settings key before building the manager, so every test
            // starts from the first-run defaults.
            m_Settings = TestSetup.FreshSettings(out m_Utilities);
            // The "N" format gives 32 hex digits with no dashes, so each test instance writes
            // under a root of its own.
            m_Root = "/tmp/printing-tests/" + Guid.NewGuid().ToString("N");
            m_Settings.PrintJobPath = m_Root + "\\jobs";     // a backslash in it, as in the agent's own
            m_StatusFolder = m_Root + "/status";
            // StatusLog reads the log from this folder, and every PrintDocument call passes it as
            // the reply location.
            Directory.CreateDirectory(m_StatusFolder);
            m_Settings.UseDropBox = true;
        }

        /// <summary>
        /// The folder of the printer programs PrintManager starts: the test's printer under the
        /// Word printer's name, built once with mcs.
        /// </summary>
        internal static string PrinterFolder()
        {
            if (s_PrinterFolder == null)
            {
                string sFolder = "/tmp/printing-tests/printers-" + Guid.NewGuid().ToString("N");
                Directory.CreateDirectory(sFolder);
                // The test assembly's folder holds AutomationOutput.dll. The copy lets mcs
                // reference it by a bare name from the working directory, and lets the compiled
                // program load it at run time.
                string sBin = Path.GetDirectoryName(typeof(PrintingTests).Assembly.Location);
                File.Copy(sBin + "/AutomationOutput.dll", sFolder + "/AutomationOutput.dll");
                File.WriteAllText(sFolder + "/Printer.cs", PrinterSource);
                // The output takes the Word printer's program name, so the agent starts it for
                // .docx jobs once SetPrinterFolder has swapped in this folder.
                Process oMcs = Process.Start(new ProcessStartInfo("mcs", "-out:Obrefen_Word_Printer.exe -r:AutomationOutput.dll Printer.cs") { WorkingDirectory = sFolder, UseShellExecute = false });
                oMcs.WaitForExit();
                // A failed compile fails the calling test and leaves s_PrinterFolder null, so the
                // next call compiles again in a new folder.
                Assert.Equal(0, oMcs.ExitCode);
                s_PrinterFolder = sFolder;
            }
            return s_PrinterFolder;
        }

        private static object Field(object oOwner, string sName)
        {
            // Reads a private instance field by name. A wrong name makes GetField return null, and
            // the chained GetValue then throws.
            return oOwner.GetType().GetField(sName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(oOwner);
        }

        private PrintManager NewPrintManager()
        {
            PrintManager oPrintManager = new PrintManager(m_Settings, m_Utilities);
            // This must happen before any PrintDocument call, or the agent's real printer programs
            // would be started.
            SetPrinterFolder(oPrintManager);
            return oPrintManager;
        }

        /// <summary>
        /// Puts the test's printer folder in place of the agent's own, keeping the separator the
        /// agent puts before the program's name.
        /// </summary>
        private static void SetPrinterFolder(PrintManager oPrintManager)
        {
            FieldInfo oInstallPath = typeof(PrintManager).GetField("m_sInstallPath", BindingFlags.NonPublic | BindingFlags.Instance);
            string sBin = Path.GetDirectoryName(typeof(PrintManager).Assembly.Location);
            // Only the assembly folder prefix is replaced, so whatever follows it in
            // m_sInstallPath, such as the separator, is kept. For example, "<bin>\" becomes
            // "<printer folder>\". If the path does not contain the assembly folder, Replace
            // leaves it unchanged.
            oInstallPath.SetValue(oPrintManager, ((string)oInstallPath.GetValue(oPrintManager)).Replace(sBin, PrinterFolder()));
        }

        private static string Ticket(string sSaveDisposition = "none", string sHold = "", string sVersion = "", string sPassword = null)
        {
            // Each optional element is left out when its argument is empty: the version and hold
            // when "", and the password only when null. An empty password still writes an empty
            // element, which the last SaveDisposition case uses. Copies is always 1 and the save
            // location is always file:Downloads.
            return "<print-job>" + (sVersion.Length > 0 ? "<print-agent-platform-version>" + sVersion + "</print-agent-platform-version>" : "") +
                "<print-settings><xpif><job-template-attributes><copies>1</copies>" +
                (sHold.Length > 0 ? "<job-hold-until>" + sHold + "</job-hold-until>" : "") +
                "<job-save-disposition><save-disposition>" + sSaveDisposition + "</save-disposition>" +
                "<save-info><save-location>file:Downloads</save-location></save-info></job-save-disposition>" +
                "</job-template-attributes>" +
                (sPassword != null ? "<xpif-operation-attributes><job-originating-user-password>" + sPassword + "</job-originating-user-password></xpif-operation-attributes>" : "") +
                "</xpif></print-settings></print-job>";
        }

        /// <summary>
        /// A job folder under PrintJobPath holding the document and its ticket.
        /// </summary>
        private string Job(string sFileName, string sTicket, string sContent = "document")
        {
            // Each job gets its own folder, and the first job also creates PrintJobPath itself.
            // The path is joined with "/" after a PrintJobPath that holds a backslash.
            string sFolder = m_Settings.PrintJobPath + "/" + Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(sFolder);
            File.WriteAllText(sFolder + "/" + sFileName, sContent);
            // The ticket file is named after the document plus ".ticket", which is the path the
            // parser test reads.
            File.WriteAllText(sFolder + "/" + sFileName + ".ticket", sTicket);
            return sFolder;
        }

        private string StatusLog()
        {
            string sLog = m_StatusFolder + "/Obrefen PrintBack.log";
            // A missing log reads as "", so the tests that expect no notice can compare with the
            // empty string.
            return File.Exists(sLog) ? File.ReadAllText(sLog) : "";
        }

        private static void WaitFor(Func<bool> fDone, int iSeconds = 20)
        {
            DateTime oEnd = DateTime.Now.AddSeconds(iSeconds);
            // Polls every 200 ms until the condition holds or the deadline passes, 20 seconds by
            // default.
            while (!fDone() && DateTime.Now < oEnd)
            {
                Thread.Sleep(200);
            }
            // The condition is checked once more here, so a condition that is still false at the
            // deadline fails the test.
            Assert.True(fDone());
        }

        private void AssertJobEnded(string sJob)
        {
            // Both must hold: the agent has deleted the job folder and the shared job count has
            // dropped back to zero.
            WaitFor(() => !Directory.Exists(sJob) && m_Settings.NoJobsPending());
        }

        private Obrefen_Express_Print_Agent AgentWithHeldJob(out string sJob)
        {
            Obrefen_Express_Print_Agent oAgent = new Obrefen_Express_Print_Agent(0);
            // The held job goes through the agent's own PrintManager, because that is the instance
            // whose tray UI can release or cancel it.
            PrintManager oPrintManager = (PrintManager)Field(oAgent, "m_PrintManager");
            SetPrinterFolder(oPrintManager);
            sJob = Job("held.docx", Ticket(sHold: "indefinite"));
            oPrintManager.PrintDocument(sJob, "held.docx", m_StatusFolder);
            // A held job is written to HeldJobs.queue in PrintJobPath.
            Assert.True(File.Exists(m_Settings.PrintJobPath + "/HeldJobs.queue"));
            // The pause gives a worker time to print the job by mistake. The checks after it show
            // the document is untouched, no notice was written and the held job does not count as
            // pending.
            Thread.Sleep(1500);
            Assert.True(File.Exists(sJob + "/held.docx"));
            Assert.Equal("", StatusLog());
            Assert.True(m_Settings.NoJobsPending());
            return oAgent;
        }

        private static void ClickTrayMenu(Obrefen_Express_Print_Agent oAgent, string sHandler)
        {
            object oHoldPrintUI = Field(oAgent, "m_oHoldPrintUI");
            // Calls the private menu handler with a null sender and EventArgs.Empty, as a click
            // would. A handler name that does not match makes GetMethod return null.
            oHoldPrintUI.GetType().GetMethod(sHandler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(oHoldPrintUI, new object[] { null, EventArgs.Empty });
        }

        [Fact]
        public void HeldJobWaitsUntilTheTrayMenuReleasesIt()
        {
            string sJob;
            Obrefen_Express_Print_Agent oAgent = AgentWithHeldJob(out sJob);

            ClickTrayMenu(oAgent, "ReleaseAll");

            AssertJobEnded(sJob);
            Assert.Contains("Your print job is complete", StatusLog());
            Assert.Contains("Document: held.docx", StatusLog());
            // Releasing the job also removes the queue file.
            Assert.False(File.Exists(m_Settings.PrintJobPath + "/HeldJobs.queue"));
            oAgent.Dispose();
        }

        [Fact]
        public void CancelledHeldJobIsDeleted()
        {
            string sJob;
            Obrefen_Express_Print_Agent oAgent = AgentWithHeldJob(out sJob);

            ClickTrayMenu(oAgent, "CancelAll");

            AssertJobEnded(sJob);
            // A cancelled job writes no notice at all, and no CancelledJobs.queue is left behind.
            Assert.Equal("", StatusLog());
            Assert.False(File.Exists(m_Settings.PrintJobPath + "/CancelledJobs.queue"));
            oAgent.Dispose();
        }

        [Fact]
        public void SaveOnlyJobIsCopiedToDownloadsAndNotPrinted()
        {
            string sJob = Job("saved.txt", Ticket("save-only"), "saved text");

            NewPrintManager().PrintDocument(sJob, "saved.txt", m_StatusFolder);

            AssertJobEnded(sJob);
            // The copy keeps the document's content, and a log without "Submitted to:" shows
            // nothing was sent to a printer.
            Assert.Equal("saved text", File.ReadAllText(m_Downloads + "/saved.txt"));
            Assert.Contains("Copied to: Downloads", StatusLog());
            Assert.DoesNotContain("Submitted to:", StatusLog());
        }

        [Fact]
        public void SavingATakenNamePrefixesTheDate()
        {
            Directory.CreateDirectory(m_Downloads);
            // Earlier runs may have left prefixed copies in the shared Downloads folder, so they
            // are removed before Assert.Single counts new ones.
            foreach (string sOld in Directory.GetFiles(m_Downloads, "*taken.txt"))
            {
                File.Delete(sOld);
            }
            // Takes the name first, so the job's copy has to be saved under a new name.
            File.WriteAllText(m_Downloads + "/taken.txt", "older");
            string sJob = Job("taken.txt", Ticket("save-only"), "newer");

            NewPrintManager().PrintDocument(sJob, "taken.txt", m_StatusFolder);

            AssertJobEnded(sJob);
            Assert.Equal("older", File.ReadAllText(m_Downloads + "/taken.txt"));
            string[] saCopies = Directory.GetFiles(m_Downloads, "*_taken.txt");
            Assert.Single(saCopies);
            // The prefix is two digits, two digits and four digits, then a 12-hour time with AM or
            // PM, ahead of the original name. The older file keeps its own name and content.
            Assert.Matches(@"/\d\d-\d\d-\d{4}_\d\d-\d\d-\d\d-[AP]M_taken\.txt$", saCopies[0]);
            Assert.Equal("newer", File.ReadAllText(saCopies[0]));
        }

        [Theory]
        [InlineData("print-save", true)]
        [InlineData("none", false)]
        public void PrintedJobGetsTheSuccessNotice(string sSaveDisposition, bool bSaved)
        {
            // Prefixing the name with the save disposition keeps the two cases from meeting in
            // Downloads.
            string sName = sSaveDisposition + "-report.docx";
            string sJob = Job(sName, Ticket(sSaveDisposition));

            NewPrintManager().PrintDocument(sJob, sName, m_StatusFolder);

            AssertJobEnded(sJob);
            Assert.Contains("Your print job is complete", StatusLog());
            Assert.Contains("Submitted to:", StatusLog());
            // Only print-save leaves a copy in Downloads. With none, the document is printed and
            // not saved.
            Assert.Equal(bSaved, File.Exists(m_Downloads + "/" + sName));
        }

        [Fact]
        public void LinkIsDownloadedAndPrintedByItsType()
        {
            int iPort = FreePort();
            HttpListener oServer = new HttpListener();
            oServer.Prefixes.Add("http://127.0.0.1:" + iPort + "/");
            oServer.Start();
            // The server answers every request with the same body, whatever the path. When Close
            // ends the listener, GetContext throws, the exception is swallowed and the loop stops.
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext oContext = oServer.GetContext();
                        byte[] aBody = System.Text.Encoding.ASCII.GetBytes("linked document");
                        oContext.Response.OutputStream.Write(aBody, 0, aBody.Length);
                        oContext.Response.Close();
                    }
                }
                catch (Exception) { }
            });
            try
            {
                PrintManager oPrintManager = NewPrintManager();
                // Links are taken one after another from the same server, as the agent does.
                foreach (string sLinked in new string[] { "linked.docx", "second.docx", "third.docx" })
                {
                    // A .xlnk job holds a web address ended by CRLF. The notice is expected to
                    // name the linked file from the address, not page.xlnk.
                    string sJob = Job("page.xlnk", Ticket(), "http://127.0.0.1:" + iPort + "/files/" + sLinked + "\r\n");

                    oPrintManager.PrintDocument(sJob, "page.xlnk", m_StatusFolder);

                    AssertJobEnded(sJob);
                    // The log builds up across jobs, so each check only needs its own line to be
                    // present.
                    Assert.Contains("Document: " + sLinked, StatusLog());
                }
                Assert.DoesNotContain("could not be completed", StatusLog());
            }
            finally
            {
                oServer.Close();
            }
        }

        [Fact]
        public void LinkThatCannotBeReachedRemovesTheJob()
        {
            // Nothing listens on this port, so the download fails. The test only expects the job
            // to be removed.
            string sJob = Job("page.xlnk", Ticket(), "http://127.0.0.1:" + FreePort() + "/files/linked.docx\r\n");

            NewPrintManager().PrintDocument(sJob, "page.xlnk", m_StatusFolder);

            AssertJobEnded(sJob);

            // Only web addresses are fetched, not files of this machine.
            File.WriteAllText(m_Root + "/local.docx", "local file");
            // The file really exists, so the absence of its name in the log shows the link was not
            // followed, not that the file could not be found.
            sJob = Job("file.xlnk", Ticket(), "file://" + m_Root + "/local.docx\r\n");

            NewPrintManager().PrintDocument(sJob, "file.xlnk", m_StatusFolder);

            AssertJobEnded(sJob);
            Assert.DoesNotContain("local.docx", StatusLog());
        }

        [Fact]
        public void JobWhoseFolderIsGoneGetsTheErrorNoticeAndDoesNotHang()
        {
            // The folder is never created. Running the call on a task lets a hang show up as Wait
            // returning false after 20 seconds, instead of blocking the test run.
            System.Threading.Tasks.Task oPrint = System.Threading.Tasks.Task.Run(() => NewPrintManager().PrintDocument(m_Root + "/gone", "gone.docx", m_StatusFolder));

            Assert.True(oPrint.Wait(20000));
            Assert.Contains("Document: gone.docx", StatusLog());
            // The job count must drop back to zero even when the job fails.
            Assert.True(m_Settings.NoJobsPending());
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free port. Stopping the listener frees it for the
            // caller.
            TcpListener oListener = new TcpListener(IPAddress.Loopback, 0);
            oListener.Start();
            int iPort = ((IPEndPoint)oListener.LocalEndpoint).Port;
            oListener.Stop();
            return iPort;
        }

        [Fact]
        public void ServicePasswordIsAdoptedThenRequired()
        {
            // Both jobs use one PrintManager and the same settings, so the key adopted from the
            // first job applies to the second.
            PrintManager oPrintManager = NewPrintManager();
            string sFirst = Job("first.txt", Ticket("save-only", sPassword: "key1"));
            oPrintManager.PrintDocument(sFirst, "first.txt", m_StatusFolder);
            AssertJobEnded(sFirst);
            Assert.Equal("key1", m_Settings.SecurityKey);
            Assert.True(File.Exists(m_Downloads + "/first.txt"));

            string sSecond = Job("second.txt", Ticket("save-only", sPassword: "other"));
            oPrintManager.PrintDocument(sSecond, "second.txt", m_StatusFolder);

            AssertJobEnded(sSecond);
            Assert.Contains("refused because the service password", StatusLog());
            Assert.False(File.Exists(m_Downloads + "/second.txt"));
            // The refused job is not saved, and the other password does not replace the stored
            // key.
            Assert.Equal("key1", m_Settings.SecurityKey);
        }

        [Theory]
        [InlineData("report.docx", "not a ticket", "Document: report.docx")]
        [InlineData("report.docx", "<print-job><print-settings><xpif><job-template-attributes><job-save-disposition><save-info>file:Downloads</save-info></job-save-disposition></job-template-attributes></xpif></print-settings></print-job>", "Document: report.docx")]
        [InlineData("drawing.svg", null, "The document drawing.svg is of a type that cannot be printed")]
        public void JobThatCannotBePrintedGetsItsNotice(string sName, string sTicket, string sNotice)
        {
            // A null ticket stands for the default one, so the .svg case fails only on its type.
            string sJob = Job(sName, sTicket ?? Ticket());

            NewPrintManager().PrintDocument(sJob, sName, m_StatusFolder);

            AssertJobEnded(sJob);
            Assert.Contains("Your print job could not be completed", StatusLog());
            Assert.Contains(sNotice, StatusLog());
        }

        [Theory]
        [InlineData("", true)]
        [InlineData("0.9", true)]
        [InlineData("1.0", true)]
        [InlineData("1.01", false)]
        [InlineData("2", false)]
        public void JobVersionAboveSupportVersionIsRefused(string sVersion, bool bAccepted)
        {
            // An .svg job is used so that an accepted job still ends with the type notice. One log
            // then tells acceptance from refusal: "" (no version element), "0.9" and "1.0" are
            // accepted, while "1.01" and "2" are refused.
            string sJob = Job("drawing.svg", Ticket(sVersion: sVersion));

            NewPrintManager().PrintDocument(sJob, "drawing.svg", m_StatusFolder);

            AssertJobEnded(sJob);
            Assert.Equal(bAccepted, StatusLog().Contains("is of a type that cannot be printed"));
            Assert.Equal(!bAccepted, StatusLog().Contains("needs a newer print agent"));
        }

        [Theory]
        [InlineData("save-only", JobSettings.PrintJobSaveStates.SaveOnly)]
        [InlineData("Save-Only", JobSettings.PrintJobSaveStates.SaveOnly)]
        [InlineData("print-save", JobSettings.PrintJobSaveStates.PrintAndSave)]
        [InlineData("none", JobSettings.PrintJobSaveStates.None)]
        [InlineData("keep", JobSettings.PrintJobSaveStates.None)]
        [InlineData("save-only", JobSettings.PrintJobSaveStates.SaveOnly, "")]
        public void SaveDispositionSetsTheSaveState(string sSaveDisposition, JobSettings.PrintJobSaveStates eState, string sPassword = null)
        {
            string sJob = Job("a.txt", Ticket(sSaveDisposition, sPassword: sPassword));

            // The parser is given the ticket path directly, with a backslash before the file name,
            // and runs without PrintManager.
            JobSettings oSettings = new PrintTicketParser(sJob + "\\a.txt.ticket", m_Settings).ParsePrintTicket();

            Assert.Equal(eState, oSettings.GetSaveState());
        }

        /// <summary>
        /// PrintThread with the test's printer as each program in turn, the words being each
        /// program's answer ("once": two copies, the second unanswered; "missing": a program that
        /// is not there and is not waited for).
        /// </summary>
        [Theory]
        [InlineData("Your print job is complete", "success")]
        [InlineData("outside the printable area", "margin")]
        [InlineData("no program that opens it is installed", "noapp")]
        [InlineData(PrintError, "open")]
        [InlineData(PrintError, "unknown")]
        [InlineData(PrintError, "silent")]
        [InlineData("Your print job is complete", "silent", "success")]
        [InlineData("Your print job is complete", "margin", "success")]
        [InlineData(PrintError, "once")]
        [InlineData(PrintError, "missing")]
        public void PrinterAnswerDecidesTheNotice(string sNotice, params string[] saAnswers)
        {
            string sJob = Job("answer.docx", Ticket());
            DocumentNativeApplicationInfo[] aPrograms = new DocumentNativeApplicationInfo[saAnswers.Length];
            for (int i = 0; i < saAnswers.Length; i++)
            {
                // "missing" points at write.exe, which is never built in the printer folder.
                aPrograms[i].Application = "\"" + PrinterFolder() + (saAnswers[i] == "missing" ? "/write.exe\"" : "/Obrefen_Word_Printer.exe\"");
                // The quoted document path becomes a[0] in the printer program and the word
                // becomes a[1].
                aPrograms[i].CommandLine = "\"" + sJob + "\\answer.docx\" " + saAnswers[i];
                aPrograms[i].Copies = saAnswers[i] == "once" ? 2 : 1;    // the second copy gets no answer
                aPrograms[i].WaitForResponse = saAnswers[i] != "missing";   // a program not there, that gives no answer
                aPrograms[i].Timeout = 3000;
            }
            JobSettings oJobSettings = new JobSettings();
            oJobSettings.SetReplyToAddress(m_StatusFolder);
            // PrintDocument is not used here, so the test raises the job count itself;
            // AssertJobEnded expects it back at zero once the thread ends.
            m_Settings.IncrementJobCount();

            // RunThread is called directly, so the programs run on the test's own thread.
            new PrintThread(m_Settings, aPrograms.Length, aPrograms, sJob, "answer.docx", new object(), oJobSettings).RunThread();

            AssertJobEnded(sJob);
            Assert.Contains(sNotice, StatusLog());
            // The success notice must appear exactly when it is expected. For example, with
            // "silent" then "success", the first program gives no answer and the second succeeds,
            // so the log is expected to hold only the complete notice.
            Assert.Equal(sNotice == "Your print job is complete", StatusLog().Contains("Your print job is complete"));
        }
    }
}
