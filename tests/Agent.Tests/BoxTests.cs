/*
 * Drives BoxNetManager and BoxRESTManager against a Box server through real REST calls: sign-in
 * and token storage, creation of the folder tree, polling Print Queue for job folders, saving to
 * disk or to Box folders, the shared history log and token refresh. SignedIn makes fresh settings,
 * signs in, empties the account root "0" and returns a new manager, which is expected to rebuild
 * the folders. PutFolder and PutJob upload job folders with a document and a generated ticket, and
 * Entry, JobsInQueue and Content read the results back through the same REST client.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using Utilities;
using Xunit;
using ZenviBex;

namespace AgentTests
{
    /// <summary>
    /// The Box jobs against the Box stand-in (stubs/box, started by tests/box-servers.sh). Its one
    /// account is shared, so each test signs in and starts from a new "Obrefen PrintBack".
    /// </summary>
    public class BoxTests
    {
        /// <summary>
        /// These are set again by each test or by SignedIn; xUnit makes a new instance of the class
        /// for every test, so they never carry over between tests.
        /// </summary>
        SafeDataManager settings;
        UtilitiesManager utilities;
        BoxRESTManager rest;

        /// <summary>
        /// The tests rely on constructing the manager to find or create the folders and store their
        /// ids, as FoldersThatExistAreFoundAndAMissingPrintQueueIsCreatedAgain shows.
        /// </summary>
        BoxNetManager NewManager()
        {
            return new BoxNetManager(settings, utilities, new PrintManager(settings, utilities));
        }

        BoxNetManager SignedIn()
        {
            settings = TestSetup.FreshSettings(out utilities);
            settings.UseBoxNet = true;
            // Signing in stores the tokens in settings, and the REST client created next uses that
            // same settings object.
            NewManager().StartAuthentication();
            rest = new BoxRESTManager("", utilities, settings);
            // Every root entry is deleted with BoxDeleteType.Folder, which removes the previous
            // test's "Obrefen PrintBack" tree.
            foreach (BoxEntry entry in rest.GetFolderItems("0").entries)
            {
                rest.Delete(entry.id, BoxDeleteType.Folder);
            }
            // This manager is created after the deletion, so it is the one that creates the
            // folders anew and writes their ids into settings.
            return NewManager();
        }

        BoxEntry Entry(string folderId, string name)
        {
            // SingleOrDefault gives null when no entry has the name and throws when two do, so
            // callers also check that the name is unique.
            return rest.GetFolderItems(folderId).entries.SingleOrDefault(e => e.name == name);
        }

        int JobsInQueue()
        {
            // Only folders count as jobs, so the history log file that lives in Print Queue is not
            // included.
            return rest.GetFolderItems(settings.BoxNetPrintQueueID).entries.Count(e => e.type == "folder");
        }

        string Content(string fileId)
        {
            // Each download goes to a new temporary folder under the fixed file name "content", so
            // earlier downloads cannot be read by mistake.
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            Assert.Equal(HttpStatusCode.OK, rest.DownloadFile(fileId, dir, "content"));
            return File.ReadAllText(Path.Combine(dir, "content"));
        }

        /// <summary>A folder in Print Queue with the files; "x.ticket|location|..." is a ticket.</summary>
        void PutFolder(string name, params string[] files)
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            string folderId = rest.CreateFolder(name, settings.BoxNetPrintQueueID).id;
            foreach (string file in files)
            {
                // For example, "a.txt.ticket|file:" splits into ["a.txt.ticket", "file:"] and
                // becomes a ticket file saving to "file:", while "b.txt" stays one part and gets
                // the text "content of b.txt".
                string[] parts = file.Split('|');
                File.WriteAllText(Path.Combine(dir, parts[0]), parts.Length > 1 ? Ticket(parts) : "content of " + file);
                rest.UploadFile(Path.Combine(dir, parts[0]), parts[0], folderId, "");
            }
        }

        /// <summary>A job folder with the document and a save-only ticket naming the save locations.</summary>
        void PutJob(string document, params string[] saveTo)
        {
            // PutJob("job3.txt", "file:") uploads folder "Job job3.txt" holding job3.txt and
            // job3.txt.ticket; with no locations the joined entry ends in "|", so it still splits
            // into two parts and is written as a ticket with no locations.
            PutFolder("Job " + document, document, document + ".ticket|" + string.Join("|", saveTo));
        }

        static string Ticket(string[] saveTo)
        {
            // Skip(1) drops the file name, so each remaining part becomes one location element;
            // save-only asks for the document to be saved and not printed.
            return "<job><print-settings><xpif><job-template-attributes><job-save-disposition>" +
                "<save-disposition>save-only</save-disposition><save-info>" +
                string.Concat(saveTo.Skip(1).Select(s => "<location>" + s + "</location>")) +
                "</save-info></job-save-disposition></job-template-attributes></xpif></print-settings></job>";
        }

        static string HistoryLog()
        {
            return File.ReadAllText(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/Obrefen PrintBack/Box/Obrefen PrintBack.log");
        }

        [Fact]
        public void SignInStoresTheTokensAndTheirExpiry()
        {
            settings = TestSetup.FreshSettings(out utilities);
            // The stored expiry must fall between one hour after the moment before sign-in and one
            // hour after it finished.
            long hour = TimeSpan.FromHours(1).Ticks, before = DateTime.Now.Ticks;
            NewManager().StartAuthentication();
            Assert.True(settings.BoxNetAuthenticated);
            Assert.NotEqual("", settings.BoxNetAccessToken);
            Assert.NotEqual("", settings.BoxNetRefreshToken);
            Assert.InRange(settings.BoxNetAccessTokenExpiration, before + hour, DateTime.Now.Ticks + hour);
        }

        [Fact]
        public void ASignInWithNoBrowserEndsAndCanBeTriedAgain()
        {
            settings = TestSetup.FreshSettings(out utilities);
            // Temporarily replaces the default open command for htmlfile so that opening the
            // sign-in page fails; the finally block restores the old value even if sign-in throws.
            Microsoft.Win32.RegistryKey command = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"htmlfile\shell\open\command", true);
            object browser = command.GetValue("");
            command.SetValue("", "no browser");
            try
            {
                NewManager().StartAuthentication();
            }
            finally
            {
                command.SetValue("", browser);
            }
            Assert.False(settings.BoxNetAuthenticated);
            NewManager().StartAuthentication();
            Assert.True(settings.BoxNetAuthenticated);
        }

        [Fact]
        public void TheFoldersAreCreatedAndTheirIdsStored()
        {
            SignedIn();
            string printBack = Entry("0", "Obrefen PrintBack").id;
            Assert.Equal(printBack, settings.BoxNetPrintBackID);
            Assert.Equal(Entry(printBack, "Print Queue").id, settings.BoxNetPrintQueueID);
            Assert.Equal(Entry(printBack, "Documents").id, settings.BoxNetDocumentsID);
            Assert.Equal(Entry(printBack, "Photos").id, settings.BoxNetPhotosID);
        }

        [Fact]
        public void AJobIsDownloadedHandedToPrintingAndDeletedFromBox()
        {
            BoxNetManager box = SignedIn();
            // The "file:" location saves into the Downloads folder under the user's Personal
            // folder, which is where the next assertions look.
            PutJob("job3.txt", "file:");
            box.PollBoxNetForPrintJobs();
            Assert.Equal(0, JobsInQueue());
            string saved = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/Downloads/job3.txt";
            Assert.Equal("content of job3.txt", File.ReadAllText(saved));
            Assert.Contains("job3.txt", HistoryLog());
        }

        [Fact]
        public void EachOutcomeUpdatesTheOneHistoryLogInPrintQueue()
        {
            BoxNetManager box = SignedIn();
            PutJob("job4a.txt", "file:");
            box.PollBoxNetForPrintJobs();
            // The log id is recorded after the first poll so the second poll can be checked to
            // reuse the same file rather than upload a new one.
            string logId = Entry(settings.BoxNetPrintQueueID, "Obrefen PrintBack.log").id;
            PutJob("job4b.txt", "file:");
            box.PollBoxNetForPrintJobs();
            BoxEntry log = Entry(settings.BoxNetPrintQueueID, "Obrefen PrintBack.log");
            Assert.Equal(logId, log.id);
            // An etag of "1" is what the test takes as the log's second version, written by the
            // second poll.
            Assert.Equal("1", log.etag);
            Assert.Contains("job4a.txt", Content(log.id));
            Assert.Contains("job4b.txt", Content(log.id));
        }

        [Fact]
        public void SavingToBoxCopiesTheDocumentAndASecondCopyIsANewVersion()
        {
            BoxNetManager box = SignedIn();
            // The same job is queued and polled twice, so the second save meets a file of the same
            // name in each target folder.
            for (int i = 0; i < 2; i++)
            {
                PutJob("job5.txt", "box:/Obrefen PrintBack/Documents", "box:/Obrefen PrintBack/Photos");
                box.PollBoxNetForPrintJobs();
            }
            foreach (string folder in new[] { settings.BoxNetDocumentsID, settings.BoxNetPhotosID })
            {
                BoxEntry copy = Entry(folder, "job5.txt");
                // The etag "1" shows the second save became a new version of the one file; a
                // second file would make Entry throw.
                Assert.Equal("1", copy.etag);
                Assert.Equal("content of job5.txt", Content(copy.id));
            }
        }

        [Fact]
        public void ATokenNearItsExpiryIsRefreshedBeforeTheQueueIsRead()
        {
            BoxNetManager box = SignedIn();
            PutJob("job6.txt", "file:");
            // The token is made unusable and set to expire in 9 minutes, inside the 10-minute
            // window, so the poll can only empty the queue if it refreshes the token first.
            settings.BoxNetAccessToken = "a token Box no longer takes";
            settings.BoxNetAccessTokenExpiration = DateTime.Now.AddMinutes(9).Ticks;
            box.PollBoxNetForPrintJobs();
            Assert.Equal(0, JobsInQueue());
            // A refreshed token gets about an hour again, so its expiry must be more than 59
            // minutes away.
            Assert.True(settings.BoxNetAccessTokenExpiration > DateTime.Now.AddMinutes(59).Ticks);
        }

        [Fact]
        public void ATokenMoreThanTenMinutesFromExpiryIsKept()
        {
            BoxNetManager box = SignedIn();
            string token = settings.BoxNetAccessToken;
            // 11 minutes lies outside the 10-minute window, so the poll must keep the current
            // token.
            settings.BoxNetAccessTokenExpiration = DateTime.Now.AddMinutes(11).Ticks;
            box.PollBoxNetForPrintJobs();
            Assert.Equal(token, settings.BoxNetAccessToken);
        }

        [Fact]
        public void FoldersThatExistAreFoundAndAMissingPrintQueueIsCreatedAgain()
        {
            SignedIn();
            string printBack = settings.BoxNetPrintBackID, documents = settings.BoxNetDocumentsID;
            rest.Delete(settings.BoxNetPrintQueueID, BoxDeleteType.Folder);
            // Only the constructor runs here; existing PrintBack and Documents must keep their ids
            // while Print Queue is created again.
            NewManager();
            Assert.Equal(printBack, settings.BoxNetPrintBackID);
            Assert.Equal(documents, settings.BoxNetDocumentsID);
            Assert.Equal(Entry(printBack, "Print Queue").id, settings.BoxNetPrintQueueID);
        }

        [Fact]
        public void AFailedUploadReachesTheCaller()
        {
            settings = TestSetup.FreshSettings(out utilities);
            rest = new BoxRESTManager("", utilities, settings);
            // Any exception type passes, since only the propagation out of UploadFile is checked.
            Assert.ThrowsAny<Exception>(() => rest.UploadFile("/tmp/no-such-file.txt", "no-such-file.txt", "0", ""));
        }

        [Fact]
        public void OnlyAFolderWithATicketAndAKnownDocumentIsAReadyJob()
        {
            BoxNetManager box = SignedIn();
            // None of these three is a ready job: one has no document, one has no ticket, and one
            // has a ticket but a .zip document.
            PutFolder("ticket only", "a.txt.ticket|file:");
            PutFolder("document only", "b.txt");
            PutFolder("unknown document", "c.zip", "c.zip.ticket|file:");
            box.PollBoxNetForPrintJobs();
            // All three incomplete folders are left in the queue.
            Assert.Equal(3, JobsInQueue());
            PutJob("ready.pdf", "file:");
            box.PollBoxNetForPrintJobs();
            // The count stays 3 because the ready job is taken and its folder deleted, while the
            // other three remain.
            Assert.Equal(3, JobsInQueue());
            Assert.Null(Entry(settings.BoxNetPrintQueueID, "Job ready.pdf"));
        }

        /// <summary>
        /// Each case stores the value of the last query parameter, so "state" with no value after
        /// code=abc123 stores "", and an error value is stored the same way as a code.
        /// </summary>
        [Theory]
        [InlineData("?code=abc123", "abc123")]
        [InlineData("?state=s1&code=abc123", "abc123")]
        [InlineData("?error=access_denied", "access_denied")]
        [InlineData("?code=abc123&state", "")]
        public void TheSignInCallbackStoresTheLastParameter(string query, string stored)
        {
            settings = TestSetup.FreshSettings(out utilities);
            NewManager();
            // Binding to port 0 gets a free port from the system; it is released at once so
            // HttpListener can take it.
            var port = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string prefix = "http://localhost:" + ((IPEndPoint)port.LocalEndpoint).Port + "/oauth2callback/";
            port.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            listener.BeginGetContext(BoxNetManager.ListenerCallback, listener);
            // The static browser process is replaced by a 30-second sleep, and the assertion below
            // expects the callback to end it within 10 seconds.
            BoxNetManager.m_BrowserProcess = Process.Start("sleep", "30");
            // The response is never awaited; the request only has to reach the listener.
            WebRequest.Create(prefix + query).BeginGetResponse(null, null);
            Assert.True(BoxNetManager.m_BrowserProcess.WaitForExit(10000));
            listener.Close();
            Assert.Equal(stored, settings.BoxNetAuthCode);
        }
    }
}
