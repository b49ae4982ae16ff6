/*
 * Runs each email job through real mail servers. Send builds a MIME message holding the document
 * and its .ticket attachment and delivers it by SMTP to the Printer mailbox. A POP3 or IMAP
 * manager then polls that mailbox and hands the jobs to a PrintManager. Results are read back from
 * the Maildir folders under Mail, where the agent's status reply lands in the Sender mailbox, and
 * from Downloads, where save-only tickets put the document. Setup first clears the job folder,
 * Downloads, the sender's mail and the printer's messages, so each test sees only its own mail and
 * files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using MimeKit.Utils;
using Utilities;
using Xunit;
using ZenviBex;

namespace AgentTests
{
    /// <summary>
    /// The email jobs, against the servers tests/email-servers.sh starts: a job is sent by SMTP to
    /// the agent's mailbox, the agent's managers take it in by POP3 or IMAP and hand it to the
    /// PrintManager, and the status reply is read from the sender's Maildir.
    /// </summary>
    public class EmailTests
    {
        /// <summary>
        /// Root of the Maildir trees the servers write; each address has its own folder beneath it.
        /// </summary>
        const string Mail = "/tmp/email-servers/mail/";
        const string Printer = "printer@corp.example";
        const string Sender = "user@corp.example";
        const string Title = "Obrefen PrintBack";
        const string Complete = "Your print job is complete";
        const string NotCompleted = "Your print job could not be completed";
        /// <summary>
        /// The bytes every job document carries, so a saved file can be compared byte for byte.
        /// </summary>
        static readonly byte[] Pdf = Encoding.ASCII.GetBytes("%PDF-1.4\n%%EOF\n");
        static readonly string Downloads = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/Downloads";

        static SafeDataManager Setup(out UtilitiesManager utilities)
        {
            SafeDataManager settings = TestSetup.FreshSettings(out utilities);
            settings.EmailDomain = "corp.example";
            settings.EmailAddressToPoll = Printer;
            settings.EmailPassword = "secret";
            // The service password. Ticket puts the same value in by default, and a ticket
            // carrying any other value is refused.
            settings.SecurityKey = "k1";
            settings.PrintJobPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/jobs";
            // Removes what an earlier test left behind: job folders, saved documents and replies
            // to the sender. That lets AssertSaved expect exactly one reply.
            foreach (string dir in new[] { settings.PrintJobPath, Downloads, Mail + Sender })
            {
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
            }
            Directory.CreateDirectory(settings.PrintJobPath);
            // Only the message files in the printer's mailbox are deleted; its Maildir folders
            // remain.
            foreach (string file in Messages(Printer))
            {
                File.Delete(file);
            }
            return settings;
        }

        /// <summary>
        /// An XPIF ticket; the password and version elements are left out when null.
        /// </summary>
        static string Ticket(string save, string password = "k1", string version = null, string padding = "")
        {
            // padding goes right after the outer xpif opening tag, ahead of the version element.
            // The save-location file:Downloads names the folder AssertSaved reads.
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><xpif>" + padding +
                (version == null ? "" : "<print-agent-platform-version>" + version + "</print-agent-platform-version>") +
                "<print-settings><xpif>" +
                (password == null ? "" : "<xpif-operation-attributes><job-originating-user-password>" + password + "</job-originating-user-password></xpif-operation-attributes>") +
                "<job-template-attributes><copies>1</copies><job-save-disposition><save-disposition>" + save +
                "</save-disposition><save-info><save-location>file:Downloads</save-location></save-info></job-save-disposition>" +
                "</job-template-attributes></xpif></print-settings></xpif>";
        }

        /// <summary>
        /// A mail with the document and its ticket; damagedBase64 stands in the document's place
        /// as its encoded content.
        /// </summary>
        static void Send(string subject, string date, string document, string ticket, string damagedBase64 = null)
        {
            MimeMessage message = new MimeMessage();
            message.From.Add(MailboxAddress.Parse(Sender));
            message.To.Add(MailboxAddress.Parse(Printer));
            message.Subject = subject;
            // The Date header is set as raw text, so forms the library would not write itself
            // reach the agent as written, such as a trailing zone comment or no weekday.
            message.Headers.Replace(HeaderId.Date, date);
            BodyBuilder body = new BodyBuilder { TextBody = "Please print." };
            if (damagedBase64 == null)
            {
                body.Attachments.Add(document, Pdf);
            }
            else
            {
                // Giving MimeContent the Base64 encoding marks the stream as already encoded. The
                // broken text is therefore sent verbatim as the attachment body, and the agent
                // meets it only when decoding.
                body.Attachments.Add(new MimePart("application", "pdf") { FileName = document, ContentTransferEncoding = ContentEncoding.Base64,
                    Content = new MimeContent(new MemoryStream(Encoding.ASCII.GetBytes(damagedBase64)), ContentEncoding.Base64) });
            }
            // The ticket's file name is the document's name plus .ticket, which pairs it with the
            // document.
            body.Attachments.Add(document + ".ticket", Encoding.UTF8.GetBytes(ticket), new ContentType("text", "xml"));
            message.Body = body.ToMessageBody();
            using (SmtpClient client = new SmtpClient())
            {
                // Plain SMTP on port 25, with no TLS.
                client.Connect("mail.corp.example", 25, SecureSocketOptions.None);
                client.Send(message);
                client.Disconnect(true);
            }
        }

        static string Date(DateTime time)
        {
            // Gives the full header form with weekday, time and numeric offset; a later test
            // strips the weekday prefix with Substring(5), since a prefix like "Fri, " is five
            // characters.
            return DateUtils.FormatDate(new DateTimeOffset(time));
        }

        static IEnumerable<string> Messages(string address)
        {
            string box = Mail + address + "/Maildir/";
            // Unread mail sits in new and read mail in cur, so both are counted. A mailbox with no
            // folder yet counts as empty.
            return Directory.Exists(box) ? Directory.GetFiles(box + "new").Concat(Directory.GetFiles(box + "cur")) : new string[0];
        }

        static List<MimeMessage> Mailbox(string address)
        {
            return Messages(address).Select(file => MimeMessage.Load(file)).ToList();
        }

        static void Poll(SafeDataManager settings, UtilitiesManager utilities)
        {
            // Builds a new manager and PrintManager on each call, as a fresh agent pass would.
            new POPEmailManager(settings, utilities, new PrintManager(settings, utilities)).PollEmailForNewJobs();
        }

        static void AssertSaved(string document)
        {
            // Assert.Single makes a second reply, or none at all, a failure.
            MimeMessage reply = Assert.Single(Mailbox(Sender));
            Assert.Equal(Printer, reply.From.Mailboxes.Single().Address);
            Assert.Equal(Complete, reply.Subject);
            Assert.Contains("Document: " + document, reply.TextBody);
            Assert.Equal(Pdf, File.ReadAllBytes(Downloads + "/" + document));
        }

        [Fact]
        public void PopJobIsSavedRepliedToAndDeletedAndOtherMailIsLeft()
        {
            UtilitiesManager utilities;
            SafeDataManager settings = Setup(out utilities);
            DateTime sent = DateTime.Now.AddHours(-1);
            // The text before the XML in the ticket attachment must not stop the job.
            Send(Title, Date(sent), "report.pdf", "Ticket for report.pdf:\r\n" + Ticket("save-only"));
            // Mail without the exact title is not a job and must be left in the mailbox.
            Send("Holiday photos", Date(sent), "beach.pdf", Ticket("save-only"));

            Poll(settings, utilities);

            AssertSaved("report.pdf");
            Assert.Equal("Holiday photos", Assert.Single(Mailbox(Printer)).Subject);
            // The tracking date becomes the job's Date header in local time. ToString drops the
            // milliseconds that sent has and the header lacks, so the two strings match.
            Assert.Equal(sent.ToString(), settings.TrackingDate);
            Assert.Empty(Directory.GetDirectories(settings.PrintJobPath));
        }

        [Fact]
        public void ImapJobIsTakenInAndFailedImapLoginLeavesTheMailForPop()
        {
            UtilitiesManager utilities;
            SafeDataManager settings = Setup(out utilities);
            Send(Title, Date(DateTime.Now), "report.pdf", Ticket("save-only"));
            PrintManager printManager = new PrintManager(settings, utilities);

            settings.EmailPassword = "wrong";
            // When the IMAP login is refused, the call returns false and the job mail stays in the
            // mailbox.
            Assert.False(new IMAPEmailManager(settings, utilities, printManager).PollEmailForNewJobs());
            Assert.Single(Mailbox(Printer));

            settings.EmailPassword = "secret";
            // A successful IMAP pass saves the job and removes its mail.
            Assert.True(new IMAPEmailManager(settings, utilities, printManager).PollEmailForNewJobs());
            AssertSaved("report.pdf");
            Assert.Empty(Mailbox(Printer));
        }

        [Fact]
        public void ImapJobWhoseDocumentCannotBeSavedStaysInTheMailbox()
        {
            UtilitiesManager utilities;
            SafeDataManager settings = Setup(out utilities);
            Send(Title, Date(DateTime.Now), "report.pdf", Ticket("save-only"), "JVBERi0x*not base64*");

            // The poll itself reports success. Still, the job whose document cannot be decoded is
            // neither saved nor left as a job folder, and its mail stays.
            Assert.True(new IMAPEmailManager(settings, utilities, new PrintManager(settings, utilities)).PollEmailForNewJobs());

            Assert.Single(Mailbox(Printer));
            Assert.Empty(Directory.GetDirectories(settings.PrintJobPath));
            Assert.False(File.Exists(Downloads + "/report.pdf"));
        }

        [Fact]
        public void EachFailedJobIsRepliedToTheSender()
        {
            UtilitiesManager utilities;
            SafeDataManager settings = Setup(out utilities);
            string date = Date(DateTime.Now);
            // Four different failures: a ticket asking for a newer agent version, a wrong service
            // password, a file type that cannot be printed, and a ticket that is not XML.
            Send(Title, date, "newer.pdf", Ticket("none", version: "9.0"));
            Send(Title, date, "password.pdf", Ticket("none", password: "k2"));
            Send(Title, date, "archive.zip", Ticket("none"));
            Send(Title, date, "broken.pdf", "not a ticket");

            Poll(settings, utilities);

            // Keyed by trimmed body, so ToDictionary throws if two replies share a body. Four keys
            // therefore means four different replies.
            Dictionary<string, string> replies = Mailbox(Sender).ToDictionary(reply => reply.TextBody.Trim(), reply => reply.Subject);
            Assert.Equal(4, replies.Count);
            Assert.All(replies.Values, subject => Assert.Equal(NotCompleted, subject));
            Assert.Contains(replies.Keys, body => body.StartsWith("The print job for newer.pdf needs a newer print agent."));
            Assert.Contains(replies.Keys, body => body.StartsWith("The print job was refused because the service password"));
            Assert.Contains(replies.Keys, body => body.StartsWith("The document archive.zip is of a type that cannot be printed."));
            Assert.Contains(replies.Keys, body => body.StartsWith("The document broken.pdf could not be printed on"));
            Assert.Empty(Directory.GetDirectories(settings.PrintJobPath));
        }

        [Fact]
        public void JobLeftOnDiskIsResubmittedAtStart()
        {
            UtilitiesManager utilities;
            SafeDataManager settings = Setup(out utilities);
            string job = settings.PrintJobPath + "/" + Guid.NewGuid();
            Directory.CreateDirectory(job);
            File.WriteAllBytes(job + "/report.pdf", Pdf);
            File.WriteAllText(job + "/report.pdf.ticket", Ticket("save-only"));

            // Only the constructor runs. Building the manager picks up the job folder left in
            // PrintJobPath, saves its document and removes the folder, with no poll.
            new POPEmailManager(settings, utilities, new PrintManager(settings, utilities));

            Assert.Equal(Pdf, File.ReadAllBytes(Downloads + "/report.pdf"));
            Assert.Empty(Directory.GetDirectories(settings.PrintJobPath));
        }

        [Fact]
        public void ValidateEmailDataAcceptsOnlyTheMailboxLogin()
        {
            UtilitiesManager utilities;
            SafeDataManager settings = Setup(out utilities);
            POPEmailManager manager = new POPEmailManager(settings, utilities, new PrintManager(settings, utilities));

            // Only the password the mailbox accepts passes.
            Assert.True(manager.ValidateEmailData(Printer, "secret", "corp.example"));
            Assert.False(manager.ValidateEmailData(Printer, "wrong", "corp.example"));
        }

        [Fact]
        public void OnlyTitledMailNewerThanTheTrackingDateIsAJob()
        {
            UtilitiesManager utilities;
            SafeDataManager settings = Setup(out utilities);
            DateTime tracking = DateTime.Now.AddDays(-1);
            settings.TrackingDate = tracking.ToString();
            // Date headers in the forms mail programs write: with a zone comment, without a weekday.
            Send(Title, Date(tracking.AddHours(-1)) + " (UTC)", "older.pdf", Ticket("save-only"));
            // Sent after the tracking date but with a lower-case subject. Because the title match
            // is case-sensitive, this mail is not a job.
            Send(Title.ToLower(), Date(tracking.AddHours(1)), "lower.pdf", Ticket("save-only"));
            Send(Title, Date(DateTime.Now.AddDays(1)).Substring(5), "future.pdf", Ticket("save-only"));

            // One second earlier than now, because the stored tracking date is text without
            // fractions of a second. Parsing it back can land just before the moment polling
            // began.
            DateTime before = DateTime.Now.AddSeconds(-1);
            Poll(settings, utilities);

            AssertSaved("future.pdf");
            // The first attachment of each mail left behind is its document, so its file name
            // shows which mails were not taken as jobs.
            Assert.Equal(new[] { "older.pdf", "lower.pdf" }.OrderBy(name => name), Mailbox(Printer).Select(message => message.Attachments.First().ContentDisposition.FileName).OrderBy(name => name));
            // A date in the future moves the tracking date to now.
            Assert.InRange(DateTime.Parse(settings.TrackingDate), before, DateTime.Now);
        }

        [Fact]
        public void LongTicketIsCleanedOnlyBeforeItsXml()
        {
            UtilitiesManager utilities;
            SafeDataManager settings = Setup(out utilities);
            // A comment of over 6000 characters placed inside the XML, with blank lines before the
            // XML. The job must still be saved.
            string padding = "<!-- " + new string('x', 6000) + " -->";
            Send(Title, Date(DateTime.Now), "report.pdf", "\r\n\r\n" + Ticket("save-only", padding: padding));

            Poll(settings, utilities);

            AssertSaved("report.pdf");
        }
    }
}
