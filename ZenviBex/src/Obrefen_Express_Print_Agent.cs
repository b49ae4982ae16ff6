/*
 * Runs a hidden Windows Forms host that keeps a single agent process alive and polls print sources
 * on a worker thread. The constructor looks for other copies of the executable, and can kill them
 * first. Only a sole instance builds the data, print and hold-print managers and watches the
 * hold-print queue files. Load either closes a duplicate, or hides the form and starts
 * ProcessPrintJobs, which loops over Dropbox, Box, mobile print or email polling until
 * m_bOSShutdown is set. FormClosing sets that flag and then takes the lock the worker holds for
 * its whole run, so managers are closed only after the loop ends.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Collections.Generic;

using Microsoft.Win32;

using Utilities;
using StringResourceLoader;
using Koolwired.Imap;
using POP3 = OpenPOP.POP3;
using MIME = OpenPOP.MIME;
using PrintJobSettings;
using EmailAccountDataNamespace;

namespace ZenviBex
{
	public class Obrefen_Express_Print_Agent : Form
	{
		private const string m_sEMAIL_DOMAIN_HOTMAIL = "hotmail.com";
		private const string m_sEMAIL_DOMAIN_MSN = "msn.com";
		private const string m_sEMAIL_DOMAIN_WINDOWS_LIVE = "live.com";
		/// <summary>
		/// Built in the field initializer, before the constructor body runs, so logging is
		/// available from the constructor's first line.
		/// </summary>
		private UtilitiesManager m_UtilitiesManager = new UtilitiesManager(@"C:\Obrefen\ObrefenMobileLogs" , @"\ObrefenPrintLog.log");
		private SafeDataManager m_DataManager;
		private EmailAccountData m_oEmailAccountData;
		private PrintManager m_PrintManager;
		private FileSystemWatcher m_oReleasedJobsFileWatcher;
		private FileSystemWatcher m_oCancelledJobsFileWatcher;
		private HoldPrintUI m_oHoldPrintUI;
		private HoldPrintManager m_oHoldPrintManager;
		private StringLoader m_oStringLoader;
		/// <summary>
		/// Held by the polling thread for its entire run; FormClosing takes it to wait until that
		/// thread has left its loop.
		/// </summary>
		private Object m_ProcessPrintJobShutdownLock = new Object();
		/// <summary>
		/// Set when another agent is found or after ShutdownAgents; Load then closes this instance
		/// instead of starting the polling thread.
		/// </summary>
		private bool m_bShutdown = false;
		/// <summary>
		/// Stop flag read by the polling loop and its sleep steps; set on session end, on form
		/// closing and by ShutdownAgents.
		/// </summary>
		private bool m_bOSShutdown = false;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Ends polling when the operating system session ends; the loop notices at its next check,
		/// at most one 500 ms sleep step later.
		/// </summary>
		private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
		{
			m_bOSShutdown = true;
		}


		/// <summary>
		/// iAction 1 shows a dialog saying the agent was already running or is now running; 2 first
		/// kills other agent processes and marks this instance to close; any other value does
		/// neither.
		/// </summary>
		public Obrefen_Express_Print_Agent(int iAction = 0)
		{
			if (m_UtilitiesManager != null)
			{
				m_UtilitiesManager.DebugLogMessage("Obrefen_Express_Print_Agent: Entering; iAction = {0}", iAction);
			}

            InitializeComponent();

			SystemEvents.SessionEnding += new SessionEndingEventHandler(this.SystemEvents_SessionEnding);

			m_oStringLoader = new StringLoader();

            if (iAction == 2)
            {
                if (m_UtilitiesManager != null)
                {
                    m_UtilitiesManager.DebugLogMessage("Obrefen_Express_Print_Agent: calling ShutdownAgents");
                }
                // This leaves both flags true, so even if no other copy remains, Load closes this
                // instance and the polling loop never runs.
                ShutdownAgents();
            }


            string currentVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

			// A duplicate skips all manager setup, leaving those fields null, which the null
			// checks in FormClosing allow for.
			if (IsProcessOpen())
			{
				if (m_UtilitiesManager != null)
				{
					m_UtilitiesManager.DebugLogMessage("Obrefen_Express_Print_Agent: Process already running");
				}

				m_bShutdown = true;

				if (iAction == 1)
				{
					string sMessageBox = m_oStringLoader.GetString("IDS_DIALOG_MESSAGE_AGENT_ALREADY_RUNNING");
					int iReplaceIndex = sMessageBox.IndexOf("xxx");
					string sCompleteMessageBox = sMessageBox.Substring(0, iReplaceIndex) + currentVersion + sMessageBox.Substring(iReplaceIndex + 3);
					MessageBox.Show(sCompleteMessageBox, m_oStringLoader.GetString("IDS_OBREFEN_PRINT_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				}
			}
			else
			{
				if (iAction == 1)
				{
					string sMessageBox = m_oStringLoader.GetString("IDS_DIALOG_MESSAGE_AGENT_NOW_RUNNING");
					int iReplaceIndex = sMessageBox.IndexOf("xxx");
					string sCompleteMessageBox = sMessageBox.Substring(0, iReplaceIndex) + currentVersion + sMessageBox.Substring(iReplaceIndex + 3);
					MessageBox.Show(sCompleteMessageBox, m_oStringLoader.GetString("IDS_OBREFEN_PRINT_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				}

				if (m_UtilitiesManager != null)
				{
					m_UtilitiesManager.DebugLogMessage("Obrefen_Express_Print_Agent: Setup internal vars");
				}

				// SafeDataManager is created before the managers that take it, and
				// HoldPrintManager must exist before InitFileSystemWatchers reads its file names
				// and directory.
				m_oEmailAccountData = new EmailAccountData();
				m_DataManager = new SafeDataManager(m_UtilitiesManager);

				m_oHoldPrintManager = new HoldPrintManager(m_DataManager);

				m_PrintManager = new PrintManager(m_DataManager, m_UtilitiesManager);

				m_oHoldPrintUI = new HoldPrintUI(m_DataManager);

                m_oHoldPrintUI.HideNotification();

				InitFileSystemWatchers();
			}

			if (m_UtilitiesManager != null)
			{
				m_UtilitiesManager.DebugLogMessage("Obrefen_Express_Print_Agent: Exiting");
			}
		}

		/// <summary>
		/// Kills every process that IsAgentProcess matches except this one. An exception from any
		/// process, such as one that exits or refuses access, ends the loop and leaves the rest
		/// running, but the shutdown flags are still set afterwards.
		/// </summary>
		private void ShutdownAgents()
        {
			if (m_UtilitiesManager != null)
			{
				m_UtilitiesManager.DebugLogMessage("ShutdownAgents: Entering");
			}

            string sThisProcess = m_oStringLoader.GetString("IDS_OBREFEN_PRINT_EXECUTABLE_NAME");
            int iThisProcessID = Process.GetCurrentProcess().Id;

            Process[] processes = Process.GetProcesses();
            try
            {
                foreach (Process eachProcess in processes)
                {
                    if(IsAgentProcess(eachProcess, sThisProcess) && (eachProcess.Id != iThisProcessID) )
                    {
                        eachProcess.Kill();
                    }
                }
            }
            catch(Exception e)
            {
                e.HelpLink = "";
            }

			m_bOSShutdown = true;
			m_bShutdown = true;

			if (m_UtilitiesManager != null)
			{
				m_UtilitiesManager.DebugLogMessage("ShutdownAgents: Exiting");
			}
        }

		/// <summary>
		/// On Mono another program's ProcessName is the runtime's ("mono-sgen"); its command line
		/// names the program it runs.
		/// </summary>
		private static bool IsAgentProcess(Process oProcess, string sThisProcess)
		{
			try
			{
				// Matches on the exact process name. Under Mono it also accepts a "mono..."
				// process whose /proc/<pid>/cmdline contains the name plus ".exe". Any exception
				// while reading a process counts as no match.
				return oProcess.ProcessName.Equals(sThisProcess) || (Type.GetType("Mono.Runtime") != null && oProcess.ProcessName.StartsWith("mono")
					&& File.ReadAllText("/proc/" + oProcess.Id + "/cmdline").Contains(sThisProcess + ".exe"));
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// The current process matches itself, so one other running agent gives a count of 2 and a
		/// result of true, while a lone instance gives 1 and false.
		/// </summary>
		private Boolean IsProcessOpen()
		{
			if (m_UtilitiesManager != null)
			{
				m_UtilitiesManager.DebugLogMessage("IsProcessOpen: Entering");
			}

			string sThisProcess = m_oStringLoader.GetString("IDS_OBREFEN_PRINT_EXECUTABLE_NAME");
			int iExecutableFoundCount = 0;

			Process[] processes = Process.GetProcesses();
			foreach (Process eachProcess in processes)
			{
				if (IsAgentProcess(eachProcess, sThisProcess))
				{
					iExecutableFoundCount++;
				}
			}

			if (iExecutableFoundCount > 1)
			{
				if (m_UtilitiesManager != null)
				{
					m_UtilitiesManager.DebugLogMessage("IsProcessOpen: Exiting: True");
				}
				return true;
			}

			if (m_UtilitiesManager != null)
			{
				m_UtilitiesManager.DebugLogMessage("IsProcessOpen: Exiting: False");
			}
			return false;
		}

		private void Obrefen_Express_Print_Agent_Load(object sender, EventArgs e)
		{
			if (m_UtilitiesManager != null)
			{
				m_UtilitiesManager.DebugLogMessage("Obrefen_Express_Print_Agent_Load: Entering; m_bShutdown = {0}", m_bShutdown);
			}
			if (m_bShutdown)
			{
				// Closing inside Load ends a duplicate instance before it shows or starts any
				// work. On Mono a disabled form does not close in Load, so the process exits.
				if (Type.GetType("Mono.Runtime") != null)
				{
					Environment.Exit(0);
				}
				Close();
			}
			else
			{
				// The polling thread is a foreground thread by default, so the process stays alive
				// until ProcessPrintJobs returns even though the form stays hidden.
				this.Hide();
				Thread thread = new Thread(new ThreadStart(ProcessPrintJobs));
				thread.Start();
			}
			if (m_UtilitiesManager != null)
			{
				m_UtilitiesManager.DebugLogMessage("Obrefen_Express_Print_Agent_Load: Exiting");
			}
		}

		/// <summary>
		/// Setting the flag before locking lets the worker leave its sleep within 500 ms and
		/// release the lock. The lock blocks this thread until then. In a duplicate instance no
		/// worker holds it, so it passes at once.
		/// </summary>
		private void Obrefen_Express_Print_Agent_FormClosing(object sender, EventArgs e)
		{
			if (m_UtilitiesManager != null)
			{
				m_UtilitiesManager.DebugLogMessage("Obrefen_Express_Print_Agent_FormClosing: Entering");
			}

			m_bOSShutdown = true;

			lock (m_ProcessPrintJobShutdownLock)
			{
				if (m_UtilitiesManager != null)
				{
					m_UtilitiesManager.DebugLogMessage("Obrefen_Express_Print_Agent_FormClosing: ProcessEmail thread has stopped");
				}
			}

			if (m_oHoldPrintUI != null)
			{
				m_oHoldPrintUI.Close();
			}

			if (m_DataManager != null)
			{
				m_DataManager.Close();
			}

			if (m_UtilitiesManager != null)
			{
				m_UtilitiesManager.DebugLogMessage("Obrefen_Express_Print_Agent_FormClosing: Exiting");
			}
		}

		/// <summary>
		/// Polls one source per pass until m_bOSShutdown is set, holding the shutdown lock
		/// throughout so FormClosing waits for the cleanup at the end.
		/// </summary>
		private void ProcessPrintJobs()
		{
			m_UtilitiesManager.DebugLogMessage("ZenviBex::ProcessPrintJobs: Entered");
		
			lock (m_ProcessPrintJobShutdownLock)
			{
				POPEmailManager oPOPEmailManager = new POPEmailManager(m_DataManager, m_UtilitiesManager, m_PrintManager);
				IMAPEmailManager oIMAPEmailManager = new IMAPEmailManager(m_DataManager, m_UtilitiesManager, m_PrintManager);

                // The Dropbox manager is built up front only when Dropbox is installed, and starts
                // watching before the loop if Dropbox is also selected.
                DropBoxManager oDropboxManager = null;
                if (DropBoxManager.isDropBoxInstalled)
                {
                    oDropboxManager = new DropBoxManager(m_DataManager, m_UtilitiesManager, m_PrintManager);
                }

                BoxNetManager oBoxNetManager = null;
                if (m_DataManager.UseDropBox && DropBoxManager.isDropBoxInstalled && (oDropboxManager != null))
                {
					oDropboxManager.StartWatching();
				}

				MobilePrintManager oMobilePrintManager = new MobilePrintManager(m_DataManager, m_UtilitiesManager, m_PrintManager);

				// Source priority on each pass is Dropbox (selected and installed), then Box, then
				// mobile print, then email. Leaving Dropbox mode stops its watcher; leaving Box
				// mode drops its manager so it is rebuilt and reinitialized on return.
				while (!m_bOSShutdown)
				{
                    if (m_DataManager.UseDropBox && DropBoxManager.isDropBoxInstalled)
                    {
                        if (oBoxNetManager != null)
                        {
                            m_UtilitiesManager.DebugLogMessage("ZenviBex::ProcessPrintJobs: Doing Dropbox, set oBoxNetManager = null");
                            oBoxNetManager = null;
                        }

                        if (oDropboxManager == null)
                        {
                            m_UtilitiesManager.DebugLogMessage("ZenviBex::ProcessPrintJobs: oDropboxManager is null, create it!");

                            oDropboxManager = new DropBoxManager(m_DataManager, m_UtilitiesManager, m_PrintManager);
                        }

                        if (oDropboxManager != null)
                        {
                            // The print folder is fetched only when the stored value is an empty
                            // string; a null value skips the fetch.
                            if ((m_DataManager.DropBoxPrintFolder != null) && (m_DataManager.DropBoxPrintFolder.Length == 0))
                            {
                                oDropboxManager.GetAndStoreDropboxPrintFolder();
                            }

                            if (oDropboxManager.isWatchingFolder == false)
                            {
                                oDropboxManager.StartWatching();
                            }

							if (!m_bOSShutdown)
							{
								m_UtilitiesManager.DebugLogMessage("ZenviBex::ProcessPrintJobs: Call PrintAvailableDocuments()");

								oDropboxManager.PrintAvailableDocuments();
							}
                        }
                    }
                    else if (m_DataManager.UseBoxNet)
                    {
                        if ((oDropboxManager != null) && (oDropboxManager.isWatchingFolder == true))
                        {
                            m_UtilitiesManager.DebugLogMessage("ZenviBex::ProcessPrintJobs: Stop watching Dropbox!");
                            oDropboxManager.StopWatching();
                        }

                        if (oBoxNetManager == null)
                        {
                            m_UtilitiesManager.DebugLogMessage("ZenviBex::ProcessPrintJobs: oBoxNetManager is NULL, Create it!");
                            oBoxNetManager = new BoxNetManager(m_DataManager, m_UtilitiesManager, m_PrintManager);
                        }

                        // A manager that fails to initialize is discarded at the else branch, so
                        // the next pass builds and tries a new one.
                        if ((oBoxNetManager != null) && (oBoxNetManager.IsInitialized() == true))
                        {
                            m_UtilitiesManager.DebugLogMessage("ZenviBex::ProcessPrintJobs: oBoxNetManager is valid, initialized");

                            // No account linked yet: the user signs in through the browser first.
                            if (!oBoxNetManager.IsAuthenticated())
                            {
                                oBoxNetManager.StartAuthentication();
                            }
                            oBoxNetManager.PollBoxNetForPrintJobs();
                        }
                        else
                        {
                            m_UtilitiesManager.DebugLogMessage("ZenviBex::ProcessPrintJobs: oBoxNetManager FAILED to initialize");
                            oBoxNetManager = null;
                        }
				    }
				    else if(m_DataManager.UseMobilePrint)
				    {
					    if ((oDropboxManager != null) && (oDropboxManager.isWatchingFolder == true))
					    {
						    oDropboxManager.StopWatching();
					    }

						m_UtilitiesManager.DebugLogMessage("ZenviBex::ProcessPrintJobs: Calling PollMobilePrintForJobs");
				    
				        oMobilePrintManager.PollMobilePrintForJobs();
				    }
				    else
				    {
						m_UtilitiesManager.DebugLogMessage("ZenviBex::ProcessPrintJobs: Must be email service provider; m_bOSShutdown = {0}", m_bOSShutdown);
				    
				        if (oBoxNetManager != null)
				        {
				            oBoxNetManager = null;
				        }

					    if ((oDropboxManager != null) && (oDropboxManager.isWatchingFolder == true))
					    {
						    oDropboxManager.StopWatching();
					    }
				    
						if (!m_bOSShutdown)
						{
							m_UtilitiesManager.DebugLogMessage("ZenviBex::ProcessPrintJobs: Calling PollEmailForNewJobs");

							// POP3 is polled when IMAP could not log in.
							if (!oIMAPEmailManager.PollEmailForNewJobs())
							{
								oPOPEmailManager.PollEmailForNewJobs();
							}
						}
			        }
				    
                    // The delay is 10 s for Dropbox and Box and 30 s for mobile print. Email uses
                    // EmailPollingDelay, raised to 120000 ms when the domain contains hotmail.com,
                    // msn.com or live.com, e.g. 60000 becomes 120000 while 300000 is kept.
                    if (!m_bOSShutdown)
                    {
					    
                        //  Sleep execution for a bit
                        int iSleepTime = 10000;
                        if (m_DataManager.UseMobilePrint)
                        {
                            iSleepTime = 30000;
                        }
                        else if (!m_DataManager.UseDropBox && !m_DataManager.UseBoxNet)
                        {
                            iSleepTime = m_DataManager.EmailPollingDelay;

                            // If the email provider is hotmail, increase the sleep delay so as not to exceed the poll rate
                            if (m_DataManager.EmailDomain.Contains(m_sEMAIL_DOMAIN_HOTMAIL) ||
                                m_DataManager.EmailDomain.Contains(m_sEMAIL_DOMAIN_MSN) ||
                                m_DataManager.EmailDomain.Contains(m_sEMAIL_DOMAIN_WINDOWS_LIVE))
                            {
                                if (iSleepTime < 120000)
                                {
                                    // Wait at least 2 minutes between checks to hotmail/msn
                                    iSleepTime = 120000;
                                }
                            }
                        }

						// Sleep in increments of 1/2 second (500 ms) so we can check
						// if agent has been shut down
						int iIncrement = 500;

						// E.g. 10000 / 500 = 20 steps. The remainder is dropped, so 1250 ms sleeps
						// 1000 ms, and a delay under 500 ms does not sleep at all.
						int iIterations = iSleepTime / iIncrement;

						for (int i = 0; i < iIterations; i++)
						{
							if (m_bOSShutdown)
							{
								break;
							}
							Thread.Sleep(iIncrement);
						}
						
                        // Logs the requested delay even when shutdown cut the sleep short.
                        m_UtilitiesManager.DebugLogMessage("ZenviBex::ProcessPrintJobs: Sleep for {0} ms", iSleepTime);
                    }
				}


			    // Releasing the lock at the end of this block is what lets a waiting FormClosing
			    // continue.
			    if (oDropboxManager != null)
			    {
				    oDropboxManager.StopWatching();
			    }

				m_UtilitiesManager.DebugLogMessage("ZenviBex::ProcessPrintJobs: Exited");
			}
		}

		/// <summary>
		/// Both watchers share the hold-print directory, each filtered to one queue file and
		/// subscribed only to Changed. Their handlers run on thread-pool threads, alongside the
		/// polling thread and each other.
		/// </summary>
		private void InitFileSystemWatchers()
		{
			m_oReleasedJobsFileWatcher = new FileSystemWatcher();
			m_oReleasedJobsFileWatcher.Filter = m_oHoldPrintManager.GetReleasedJobsQueueFile();
			m_oReleasedJobsFileWatcher.Path = m_oHoldPrintManager.GetDirectoryToWatch();
			m_oReleasedJobsFileWatcher.Changed += new FileSystemEventHandler(ReleasedJobsFileEventRaised);
			m_oReleasedJobsFileWatcher.EnableRaisingEvents = true;

			m_oCancelledJobsFileWatcher = new FileSystemWatcher();
			m_oCancelledJobsFileWatcher.Filter = m_oHoldPrintManager.GetCancelledJobsQueueFile();
			m_oCancelledJobsFileWatcher.Path = m_oHoldPrintManager.GetDirectoryToWatch();
			m_oCancelledJobsFileWatcher.Changed += new FileSystemEventHandler(CancelledJobsFileEventRaised);
			m_oCancelledJobsFileWatcher.EnableRaisingEvents = true;
		}

		private void ReleasedJobsFileEventRaised(Object sender, FileSystemEventArgs eArgs)
		{
			// A single write to the file can raise more than one Changed event, and each event
			// reloads whatever the file holds at that moment.
			switch (eArgs.ChangeType)
			{
				case WatcherChangeTypes.Changed:
				{
					PrintJobsFromReleasedJobsFile();
					break;
				}
			}
		}

		private void CancelledJobsFileEventRaised(Object sender, FileSystemEventArgs eArgs)
		{
			switch (eArgs.ChangeType)
			{
				case WatcherChangeTypes.Changed:
				{
					CancelJobsFromCancelledJobsFile();
					break;
				}
			}
		}
		
		/// <summary>
		/// The file is deleted right after loading, so a later change event reads a fresh file
		/// instead of printing these entries again. Each job is printed with its path, file name
		/// and reply-to address.
		/// </summary>
		private void PrintJobsFromReleasedJobsFile()
		{
			List<JobSettings> oReleasedJobs = new List<JobSettings>();
			m_oHoldPrintManager.LoadReleasedJobsFromFile(ref oReleasedJobs);
			m_oHoldPrintManager.DeleteReleasedJobsFile();
			
			for (int i = 0; i < oReleasedJobs.Count; ++i)
			{
				string sFilePath = oReleasedJobs[i].GetFilePath();
				string sFileName = oReleasedJobs[i].GetFileName();
				string sEmailSender = oReleasedJobs[i].GetReplyToAddress();
				m_PrintManager.PrintDocument(sFilePath, sFileName, sEmailSender, true);
			}
		}
		
		/// <summary>
		/// Mirrors PrintJobsFromReleasedJobsFile: loads, deletes the file, then cancels each job by
		/// its path and file name.
		/// </summary>
		private void CancelJobsFromCancelledJobsFile()
		{
			List<JobSettings> oCancelledJobs = new List<JobSettings>();
			m_oHoldPrintManager.LoadCancelledJobsFromFile(ref oCancelledJobs);
			m_oHoldPrintManager.DeleteCancelledJobsFile();
			
			for (int i = 0; i < oCancelledJobs.Count; ++i)
			{
				string sFilePath = oCancelledJobs[i].GetFilePath();
				string sFileName = oCancelledJobs[i].GetFileName();
				m_PrintManager.CancelJob(sFilePath, sFileName);
			}
		}

		/// <summary>
		/// Releases designer components, then lets the base form dispose its handle.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The form is tiny, disabled, minimized and kept out of the taskbar, so it serves only as
		/// a hidden message-loop host. Load and FormClosing are wired here.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Obrefen_Express_Print_Agent));
			this.SuspendLayout();
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(104, 10);
			this.Enabled = false;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "Obrefen_Express_Print_Agent";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Obrefen_Express_Print_Agent_FormClosing);
			this.Load += new System.EventHandler(this.Obrefen_Express_Print_Agent_Load);
			this.ResumeLayout(false);
		}
	}
}
