/*
 * Checks, one at a time, pieces the agent's managers build on. These are SafeDataManager settings
 * kept in the current user's registry, UtilitiesManager's email date parsing, the answer file
 * written beside a printed document, string resources and the pending job count. Most tests start
 * from TestSetup.FreshSettings, whose defaults the first test pins down.
 */
using System;
using Microsoft.Win32;
using Utilities;
using Xunit;

namespace AgentTests
{
    public class LibraryTests
    {
        [Fact]
        public void EncryptedSettingIsStoredAsCipherTextAndReadBack()
        {
            UtilitiesManager utilities;
            SafeDataManager settings = TestSetup.FreshSettings(out utilities);
            Assert.Equal("1.0", settings.SupportVersion);
            Assert.False(settings.UseDropBox);
            Assert.Equal("", settings.EmailPassword);

            settings.EmailPassword = "s3cret pass";
            // The stored value must differ from the plain text and must decode as Base64;
            // Convert.FromBase64String throws if it does not. A new SafeDataManager over the same
            // key then reads the plain text back.
            string stored = (string)Registry.CurrentUser.OpenSubKey(TestSetup.SettingsKey).GetValue("EmailPassword");
            Assert.NotEqual("s3cret pass", stored);
            Convert.FromBase64String(stored);
            Assert.Equal("s3cret pass", new SafeDataManager(utilities).EmailPassword);
        }

        [Theory]
        [InlineData("Sat, 02 Nov 2013 02:29:00 +0000 (UTC)", "2013-11-02T02:29:00Z")]
        [InlineData("Fri, 1 Nov 2013 20:29:43 -0600", "2013-11-02T02:29:43Z")]
        [InlineData("TBD, 28 Oct 2013 09:10:10 +0000", "2013-10-28T09:10:10Z")]
        public void EmailDateHeadersAreReadAsLocalTime(string header, string utc)
        {
            // The expected value is the UTC time converted to local time. For example, 20:29:43 at
            // -0600 is 02:29:43 UTC on the next day. The zone comment and the unknown weekday name
            // must not break parsing.
            DateTime expected = DateTime.Parse(utc, null, System.Globalization.DateTimeStyles.AdjustToUniversal).ToLocalTime();
            Assert.Equal(expected, new UtilitiesManager(System.IO.Path.GetTempPath(), "\\tests.log").GetEmailDateTime(header));
        }

        [Fact]
        public void BooleanSettingNeverWrittenReadsAsFalse()
        {
            UtilitiesManager utilities;
            SafeDataManager settings = TestSetup.FreshSettings(out utilities);
            // Removes the value outright, so the property has nothing stored to read.
            Registry.CurrentUser.OpenSubKey(TestSetup.SettingsKey, true).DeleteValue("UseDropbox");
            Assert.False(settings.UseDropBox);
        }

        [Fact]
        public void PrinterAnswerIsWrittenBesideItsDocument()
        {
            string folder = System.IO.Path.GetTempPath() + "answers-" + Guid.NewGuid().ToString("N") + ".d";
            System.IO.Directory.CreateDirectory(folder);
            // Only the last extension is replaced: report.v2.docx answers in report.v2.out. The
            // dot in the folder's name is left alone.
            AutomationOutput.OutputFile output = new AutomationOutput.OutputFile(folder + "/report.v2.docx");
            output.WriteSuccess();
            output.CloseOutput();
            Assert.StartsWith("success", System.IO.File.ReadAllText(folder + "/report.v2.out"));
        }

        [Fact]
        public void StringsOfALanguageNotShippedAreTheEnglishOnes()
        {
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // A culture for which no string resources ship.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Equal("Obrefen PrintBack", new StringResourceLoader.StringLoader().GetString("IDS_OBREFEN_PRINT_TITLE"));
                // A culture asked for by name that is not there fails at once.
                Assert.ThrowsAny<Exception>(() => new StringResourceLoader.StringLoader("de"));
            }
            finally
            {
                // The thread's culture is restored even when an assert fails; otherwise it would
                // carry into later tests on this thread.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void JobCountReturnsToNoJobsPending()
        {
            UtilitiesManager utilities;
            SafeDataManager settings = TestSetup.FreshSettings(out utilities);
            Assert.True(settings.NoJobsPending());
            settings.IncrementJobCount();
            settings.IncrementJobCount();
            // Two increments and one decrement leave one job pending.
            settings.DecrementJobCount();
            Assert.False(settings.NoJobsPending());
            settings.DecrementJobCount();
            Assert.True(settings.NoJobsPending());
        }
    }
}
