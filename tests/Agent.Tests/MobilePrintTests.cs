/*
 * Runs mobile printing against a local HTTP service. AgentSettings points a fresh profile at it
 * with an account and sign-in parameters, and each PollMobilePrintForJobs call is one agent pass.
 * The first pass signs in and stores the result with its token, and the next registers the worker.
 * Later passes fetch queued commands, save them and send status back. Jobs are queued and the
 * service's records read through its JSON endpoints with WebClient. Each test can then check what
 * the service received: tokens, registrations, fetched commands and status updates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using MobilePrintAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Utilities;
using Xunit;
using ZenviBex;

namespace AgentTests
{
    /// <summary>
    /// Mobile print jobs through MobilePrintManager and MobilePrintClient, against the stand-in of
    /// the cloud service that tests/mobileprint-servers.sh starts (stubs/mobileprint/server.py).
    /// </summary>
    public class MobilePrintTests
    {
        /// <summary>
        /// Base address of the local service; after registration the stored worker URL is this
        /// address plus a slash.
        /// </summary>
        const string Server = "http://127.0.0.1:8765";
        const string AgentAccount = "agent@print.example";
        const string Docx = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";

        static SafeDataManager AgentSettings(out UtilitiesManager utilities, string email = AgentAccount, string password = "agent-pass")
        {
            SafeDataManager settings = TestSetup.FreshSettings(out utilities);
            settings.UseMobilePrint = true;
            settings.MobilePrintServerAddress = Server;
            settings.MobilePrintEmailAddress = email;
            // The user and password go in as named sign-in parameters. A wrong password here gets
            // the account refused.
            settings.MobliePrintAuthParameters = new Dictionary<string, string> { { "user", "agent" }, { "password", password } };
            return settings;
        }

        /// <summary>
        /// The agent's first two passes: sign-in, then registration.
        /// </summary>
        static MobilePrintManager SignedInAndRegistered(out SafeDataManager settings)
        {
            UtilitiesManager utilities;
            settings = AgentSettings(out utilities);
            MobilePrintManager manager = new MobilePrintManager(settings, utilities, new PrintManager(settings, utilities));
            // The first pass signs in and the second registers, so a registration ID exists only
            // after both.
            manager.PollMobilePrintForJobs();
            manager.PollMobilePrintForJobs();
            return manager;
        }

        static JObject State()
        {
            using (WebClient web = new WebClient())
            {
                // The service's whole record as JSON: issued tokens, registrations, commands,
                // status updates and password resets.
                return JObject.Parse(web.DownloadString(Server + "/standin/state"));
            }
        }

        static string Queue(string registration, string name, string mime, byte[] document, string ticket)
        {
            using (WebClient web = new WebClient())
            {
                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                // The anonymous object's property names become the JSON keys. The document travels
                // as Base64, and the reply's CommandId names the queued command.
                string job = JsonConvert.SerializeObject(new { registration, name, mime, document = Convert.ToBase64String(document), ticket });
                return (string)JObject.Parse(web.UploadString(Server + "/standin/jobs", job))["CommandId"];
            }
        }

        static string SaveOnlyTicket(string servicePassword = null)
        {
            return "<?xml version=\"1.0\"?><job-ticket><print-settings><xpif>" + (servicePassword == null ? "" :
                "<xpif-operation-attributes><job-originating-user-password>" + servicePassword + "</job-originating-user-password></xpif-operation-attributes>") +
                "<job-template-attributes><job-save-disposition><save-disposition>save-only</save-disposition>" +
                "<save-info><save-location>file:///Downloads</save-location></save-info></job-save-disposition></job-template-attributes>" +
                "</xpif></print-settings></job-ticket>";
        }

        [Fact]
        public void SignInIsStoredAndReusedAtTheNextStart()
        {
            UtilitiesManager utilities;
            SafeDataManager settings = AgentSettings(out utilities);
            // Counted first, so only the tokens issued in this test are measured.
            int tokens = ((JObject)State()["tokens"]).Count;
            PrintManager printManager = new PrintManager(settings, utilities);

            new MobilePrintManager(settings, utilities, printManager).PollMobilePrintForJobs();
            string result = settings.MobilePrintResult;
            Assert.Contains("<ReturnToken>", result);
            Assert.True(settings.MobilePrintAuthChanged);
            // One sign-in issues exactly one token and marks the stored sign-in as changed.
            Assert.Equal(tokens + 1, ((JObject)State()["tokens"]).Count);

            // A second manager over the same settings acts like the next start. It reuses the
            // stored result, issues no new token and registers the worker.
            new MobilePrintManager(settings, utilities, printManager).PollMobilePrintForJobs();
            Assert.Equal(tokens + 1, ((JObject)State()["tokens"]).Count);
            Assert.Equal(result, settings.MobilePrintResult);
            Assert.True(settings.MobilePrintRegistered);
        }

        [Fact]
        public void WorkerIsRegisteredOnThePassAfterSignIn()
        {
            UtilitiesManager utilities;
            SafeDataManager settings = AgentSettings(out utilities);
            MobilePrintManager manager = new MobilePrintManager(settings, utilities, new PrintManager(settings, utilities));
            manager.PollMobilePrintForJobs();
            Assert.False(settings.MobilePrintRegistered);
            // Registration time in Unix seconds, less one to allow for rounding between the two
            // clocks. If now is 1000.4 s, the service's time must be at least 999.4.
            double before = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0 - 1;

            manager.PollMobilePrintForJobs();
            Assert.True(settings.MobilePrintRegistered);
            Assert.Equal(Server + "/", settings.MobilePrintHomeWorkerURL);
            // The service's registration record, looked up by the ID the agent stored.
            JToken registration = State()["registrations"][settings.MobilePrintRegistrationID];
            Assert.Equal(AgentAccount, (string)registration["Account"]);
            Assert.Equal(Environment.MachineName, (string)registration["HostName"]);
            Assert.True((double)registration["Registered"] >= before);
            Assert.Contains("application/pdf", registration["SupportedMimeTypes"].Values<string>());
        }

        [Fact]
        public void QueuedJobIsFetchedOnceAndHandedOnUnderItsCommandId()
        {
            SafeDataManager settings;
            MobilePrintManager manager = SignedInAndRegistered(out settings);
            // A unique name, so the Downloads search finds only this job's file.
            string name = "report-" + Guid.NewGuid().ToString("N");
            byte[] document = { 0x50, 0x4B, 3, 4, 42, 7 };
            // The MIME type is the Word one, so the name keeps its .docx extension and is saved
            // unchanged.
            string command = Queue(settings.MobilePrintRegistrationID, name + ".final.docx", Docx, document, SaveOnlyTicket());

            // Two passes after registration. After them the file is saved, the job folder is gone,
            // and the command is recorded as fetched and succeeded.
            manager.PollMobilePrintForJobs();
            manager.PollMobilePrintForJobs();

            string downloads = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/Downloads";
            string[] saved = Directory.GetFiles(downloads, "*" + name + "*");
            Assert.Equal(new[] { name + ".final.docx" }, saved.Select(Path.GetFileName).ToArray());
            Assert.Equal(document, File.ReadAllBytes(saved[0]));
            Assert.Empty(Directory.GetDirectories(settings.PrintJobPath));
            JToken recorded = State()["commands"][command];
            Assert.True((bool)recorded["DocumentFetched"]);
            Assert.Equal("Success", (string)recorded["Status"]);
            Assert.Equal("JobCompletedSuccessfully", (string)recorded["StatusReason"]);
        }

        [Fact]
        public void WrongServicePasswordIsSentBackAsFailed()
        {
            SafeDataManager settings;
            MobilePrintManager manager = SignedInAndRegistered(out settings);
            // Settings expect 4711 but the ticket carries 1234, so the job is refused.
            settings.SecurityKey = "4711";
            string command = Queue(settings.MobilePrintRegistrationID, "secret.pdf", "application/pdf", new byte[] { 37, 80, 68, 70 }, SaveOnlyTicket("1234"));

            manager.PollMobilePrintForJobs();

            // Single also fails if the service got more than one update for this command.
            JToken update = State()["status_updates"].Single(u => (string)u["CommandId"] == command);
            Assert.Equal("Failed", (string)update["Status"]);
            Assert.Equal("Unknown", (string)update["Reason"]);
            Assert.False(string.IsNullOrEmpty((string)update["Message"]));
        }

        [Fact]
        public void DocumentNoProgramOpensIsSentBackAsUnsupported()
        {
            SafeDataManager settings;
            MobilePrintManager manager = SignedInAndRegistered(out settings);
            string command = Queue(settings.MobilePrintRegistrationID, "deck.docx", Docx, new byte[] { 1 }, SaveOnlyTicket());
            string job = "/tmp/mobile-noapp-" + Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(job);
            File.WriteAllText(job + "/deck.docx", "deck");
            // The printer program answers that no program opens the document.
            DocumentNativeApplicationInfo[] programs = new DocumentNativeApplicationInfo[1];
            programs[0].Application = "\"" + PrintingTests.PrinterFolder() + "/Obrefen_Word_Printer.exe\"";
            programs[0].CommandLine = "\"" + job + "/deck.docx\" noapp";
            programs[0].Copies = 1;
            programs[0].WaitForResponse = true;
            programs[0].Timeout = 10000;
            PrintJobSettings.JobSettings jobSettings = new PrintJobSettings.JobSettings();
            // The reply-to address carries the command ID, and the update then arrives at the
            // service under that command.
            jobSettings.SetReplyToAddress(command);
            // PrintThread is built directly, with the manager's UpdateStatus as its callback. Its
            // result therefore reaches the service without any poll.
            PrintThread thread = new PrintThread(settings, 1, programs, job, "deck.docx", new object(), jobSettings);
            thread.SetMobilePrintUpdateStatusCallback(manager.UpdateStatus);
            settings.IncrementJobCount();

            thread.RunThread();

            JToken update = State()["status_updates"].Single(u => (string)u["CommandId"] == command);
            Assert.Equal("Failed", (string)update["Status"]);
            // This failure is reported with reason UnsupportedDocumentFormat, not Unknown.
            Assert.Equal("UnsupportedDocumentFormat", (string)update["Reason"]);
        }

        [Fact]
        public void StatusMessageReachesTheServiceAsWritten()
        {
            SafeDataManager settings;
            MobilePrintManager manager = SignedInAndRegistered(out settings);
            string command = Queue(settings.MobilePrintRegistrationID, "menu.pdf", "application/pdf", new byte[] { 37, 80, 68, 70 }, SaveOnlyTicket());

            // The accented characters in the message must reach the service unchanged.
            manager.UpdateStatus(new Guid(command), StatusReasonEnumList.Unknown, StatusEnumList.Failed, "Échec d'impression : café.pdf");

            JToken update = State()["status_updates"].Single(u => (string)u["CommandId"] == command);
            Assert.Equal("Échec d'impression : café.pdf", (string)update["Message"]);
        }

        [Theory]
        [InlineData("nobody@print.example", "agent-pass")]
        [InlineData(AgentAccount, "wrong-pass")]
        public void RefusedAccountStopsPolling(string email, string password)
        {
            UtilitiesManager utilities;
            SafeDataManager settings = AgentSettings(out utilities, email, password);
            MobilePrintManager manager = new MobilePrintManager(settings, utilities, new PrintManager(settings, utilities));

            manager.PollMobilePrintForJobs();
            // Both an unknown account and a wrong password stop polling and leave no stored
            // sign-in result.
            Assert.True(settings.MobilePrintStopPolling);
            Assert.Equal("", settings.MobilePrintResult);

            // Once stopped, later passes do not sign in again, even with a usable account.
            settings.MobilePrintEmailAddress = AgentAccount;
            settings.MobliePrintAuthParameters = new Dictionary<string, string> { { "user", "agent" }, { "password", "agent-pass" } };
            manager.PollMobilePrintForJobs();
            Assert.Equal("", settings.MobilePrintResult);
        }

        [Fact]
        public void LibraryCallsWorkAgainstTheService()
        {
            UtilitiesManager utilities;
            SafeDataManager settings = TestSetup.FreshSettings(out utilities);
            // A fresh registration ID, so Register and DeleteRegistration act on a worker no other
            // test uses.
            settings.MobilePrintRegistrationID = Guid.NewGuid().ToString();
            MobilePrintClient client = new MobilePrintClient(settings, utilities);

            Assert.True(client.StartAuthentication(new EmailLookupRequest { Email = "library@print.example" }, Server));
            client.SetUIParameter(new UIParam { DictionaryName = "company", DictionaryValue = "acme" }, 0);
            // With only the company field set, the next step returns false. The reset-password
            // step also returns false, its alert names the account, and the service records a
            // reset request for it.
            Assert.False(client.AuthenticationNextStep());
            Assert.False(client.ResetPasswordStep(client.GetResetPasswordURL()));
            Assert.Contains("library@print.example", client.GetAlertMessage());
            Assert.Contains(State()["password_resets"], r => (string)r["email"] == "library@print.example");
            // User and password are set at indexes 0 and 1; the last step then leaves the client
            // signed in.
            client.SetUIParameter(new UIParam { DictionaryName = "user", DictionaryValue = "lib" }, 0);
            client.SetUIParameter(new UIParam { DictionaryName = "password", DictionaryValue = "lib-pass" }, 1);
            client.AuthenticationLastStep();
            Assert.True(client.IsAuthenticated());

            Assert.Equal(HttpStatusCode.OK, client.Register(new Registration { Name = "Library worker" }));
            Guid id = new Guid(settings.MobilePrintRegistrationID);
            Assert.Contains(client.GetRegistrations(), r => r.RegistrationId == id && r.Name == "Library worker");
            Assert.Equal(HttpStatusCode.OK, client.DeleteRegistration());
            Assert.DoesNotContain(client.GetRegistrations(), r => r.RegistrationId == id);
            // Deleting the registration also clears the registered flag in settings.
            Assert.False(settings.MobilePrintRegistered);
        }

        [Fact]
        public void StaleTokenIsReplacedBySigningInAgain()
        {
            SafeDataManager settings;
            SignedInAndRegistered(out settings);
            string token = System.Text.RegularExpressions.Regex.Match(settings.MobilePrintResult, "<ReturnToken>(.+)</ReturnToken>").Groups[1].Value;
            // The stored token is swapped for one the service never issued.
            settings.MobilePrintResult = settings.MobilePrintResult.Replace(token, "not-issued");
            // Logs for this start go under AgentTestLogs in the temp folder.
            UtilitiesManager utilities = new UtilitiesManager(Path.GetTempPath() + "AgentTestLogs", "\\tests.log");

            // The next start reads commands with the stored token: 401, so it signs in again.
            new MobilePrintManager(settings, utilities, new PrintManager(settings, utilities)).PollMobilePrintForJobs();
            Assert.False(settings.MobilePrintStopPolling);
            Assert.True(settings.MobilePrintAuthChanged);
            Assert.DoesNotContain("not-issued", settings.MobilePrintResult);
            Assert.Contains("<ReturnToken>", settings.MobilePrintResult);
        }

        [Theory]
        [InlineData("Quarterly Report.final.DOCX", Docx, "quarterly report.final.docx")]
        [InlineData("photo", "application/png", "photo.png")]
        [InlineData("scan", "image/jpeg", "scan.jpg")]
        [InlineData("archive.zip", "application/zip", "archive.pdf")]
        public void JobFileNameTakesItsExtensionFromTheMimeType(string displayName, string mime, string expected)
        {
            UtilitiesManager utilities;
            SafeDataManager settings = TestSetup.FreshSettings(out utilities);
            // GetFileName needs no PrintManager, so null is passed. The method is private and is
            // reached by reflection.
            MobilePrintManager manager = new MobilePrintManager(settings, utilities, null);
            MethodInfo getFileName = typeof(MobilePrintManager).GetMethod("GetFileName", BindingFlags.NonPublic | BindingFlags.Instance);
            // As the cases show, a known extension is kept and the whole name is lower-cased. A
            // bare name gets the MIME type's extension, png or jpg, and a zip type ends in .pdf.
            Assert.Equal(expected, getFileName.Invoke(manager, new object[] { new WorkerPrintCommand { DisplayName = displayName, MimeType = mime } }));
        }
    }
}
