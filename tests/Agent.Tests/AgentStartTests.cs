/*
 * Starts the built agent executable under mono as a separate process to check how a second start
 * behaves: with argument "0" it exits with code 0 and leaves the first agent running, and with "2"
 * both processes end. StartFirstAgent takes the print job path from fresh test settings and treats
 * the appearance of that folder as the sign that the agent is up. The last test parses an XPIF
 * ticket file with PrintTicketParser, checks each setting it reads, and checks that a missing
 * ticket file gives null.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PrintJobSettings;
using Utilities;
using Xunit;
using ZenviBex;

namespace AgentTests
{
    public class AgentStartTests
    {
        private static Process StartAgent(string argument)
        {
            // The agent executable is looked up in the same folder as the assembly that holds
            // PrintManager.
            string exe = Path.Combine(Path.GetDirectoryName(typeof(PrintManager).Assembly.Location), "Obrefen_Express_Print_Agent.exe");
            // The path is quoted so spaces survive as one argument, and UseShellExecute is off so
            // the returned Process tracks the mono child itself and can report its exit code.
            return Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + argument) { UseShellExecute = false });
        }

        /// <summary>
        /// Starts an agent and waits until it has made its print job folder, so it is running.
        /// </summary>
        private static Process StartFirstAgent()
        {
            UtilitiesManager utilities;
            string jobPath = TestSetup.FreshSettings(out utilities).PrintJobPath;
            Process first = StartAgent("0");
            // Polls at most 100 times, 200 ms apart (about 20 seconds); if the folder never
            // appears the loop just ends and the HasExited check below decides.
            for (int i = 0; i < 100 && !Directory.Exists(jobPath); i++)
                Thread.Sleep(200);
            // The extra second catches an agent that makes the folder and then exits straight
            // away.
            Thread.Sleep(1000);
            Assert.False(first.HasExited);
            return first;
        }

        [Fact]
        public void SecondStartExitsAndLeavesTheFirstRunning()
        {
            Process first = StartFirstAgent();
            try
            {
                Process second = StartAgent("0");
                // A second agent that hangs instead of exiting fails here after 30 seconds.
                Assert.True(second.WaitForExit(30000));
                Assert.Equal(0, second.ExitCode);
                Assert.False(first.HasExited);
            }
            finally
            {
                // Kills the first agent so that a failed assertion does not leave a mono process
                // running into later tests.
                if (!first.HasExited)
                    first.Kill();
            }
        }

        [Fact]
        public void StartWithTwoEndsTheOtherAgentAndItself()
        {
            Process first = StartFirstAgent();
            try
            {
                Process ender = StartAgent("2");
                Assert.True(ender.WaitForExit(30000));
                Assert.True(first.WaitForExit(10000));
            }
            finally
            {
                if (!first.HasExited)
                    first.Kill();
            }
        }

        [Fact]
        public void TicketSettingsAreReadFromTheXpifTicket()
        {
            UtilitiesManager utilities;
            SafeDataManager settings = TestSetup.FreshSettings(out utilities);
            string ticket = Path.GetTempFileName();
            File.WriteAllText(ticket, "<?xml version=\"1.0\"?><xpif-ticket><print-agent-platform-version>1.0</print-agent-platform-version>"
                + "<print-settings><xpif><xpif-operation-attributes><job-originating-user-password>pw</job-originating-user-password></xpif-operation-attributes>"
                + "<job-template-attributes><copies>3</copies><job-hold-until>indefinite</job-hold-until>"
                + "<job-save-disposition><save-disposition>print-save</save-disposition><save-info><save-location>file:///Downloads</save-location></save-info></job-save-disposition>"
                + "</job-template-attributes></xpif></print-settings></xpif-ticket>");

            // The expected values: the copies element gives 3, job-hold-until "indefinite" sets
            // hold print, job-originating-user-password gives the service password, and print-save
            // maps to PrintAndSave.
            JobSettings job = new PrintTicketParser(ticket, settings).ParsePrintTicket();

            Assert.Equal("1.0", job.GetVersion());
            Assert.Equal(3, job.GetCopies());
            Assert.True(job.IsHoldPrintSet());
            Assert.Equal("pw", job.GetServicePassword());
            Assert.Equal(JobSettings.PrintJobSaveStates.PrintAndSave, job.GetSaveState());
            Assert.Equal(new[] { "file:///Downloads" }, job.GetSaveLocations());
            // A ticket path that does not exist gives null instead of throwing.
            Assert.Null(new PrintTicketParser(ticket + ".missing", settings).ParsePrintTicket());
        }
    }
}
