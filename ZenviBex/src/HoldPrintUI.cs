/*
 * Keeps a hidden form whose only visible part is a tray icon announcing held print jobs. The
 * constructor loads the held jobs through a HoldPrintManager built on the shared data manager,
 * wires the tray menus, and starts a FileSystemWatcher on the held-jobs queue file. When that file
 * is created or changed, the icon appears with a balloon tip; when it is deleted, the icon goes
 * away. Choosing print or cancel (or clicking the balloon, which prints) reloads the jobs, appends
 * them to the released or cancelled jobs file, deletes the queue file and hides the icon.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using StringResourceLoader;
using PrintJobSettings;
using BoxRestLibrary;
using Utilities;

namespace ZenviBex
{
    public class HoldPrintUI : Form
    {
        /// <summary>
        /// Container that owns notifyIcon1 and contextMenuStrip1, so Dispose releases both
        /// together.
        /// </summary>
        private IContainer components;
        private Button btnCancel;
        private Button btnOK;
        private DataGridView gvHeldJobs;
        private DataGridViewTextBoxColumn Column_Document_Name;
        private DataGridViewTextBoxColumn Column_Submitted;
        private DataGridViewTextBoxColumn Column_Print;
        private NotifyIcon notifyIcon1;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem toolStripMenuItem1;
        private ToolStripMenuItem toolStripMenuItem2;

        private StringResourceLoader.StringLoader m_oStringLoader;

        /// <summary>
        /// Refilled by LoadJobsFromFile; holds whatever list the manager leaves after the by-ref
        /// call, and is what ReleaseAll and CancelAll hand on.
        /// </summary>
        private List<JobSettings> m_oHeldJobsCollection;
        private FileSystemWatcher m_oHeldJobsFileWatcher;
        private HoldPrintManager m_oHoldPrintManager;
        private SafeDataManager m_oDataManager;

        /// <summary>
        /// Disposing the container disposes notifyIcon1 as well, which takes the icon out of the
        /// tray.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout; the placeholder menu item texts set here are replaced with resource
        /// strings in InitNotifyIcon.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HoldPrintUI));
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.gvHeldJobs = new System.Windows.Forms.DataGridView();
            this.Column_Document_Name = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column_Submitted = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column_Print = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.gvHeldJobs)).BeginInit();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(361, 238);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(280, 238);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // gvHeldJobs
            // 
            this.gvHeldJobs.AllowUserToAddRows = false;
            this.gvHeldJobs.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gvHeldJobs.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column_Document_Name,
            this.Column_Submitted,
            this.Column_Print});
            this.gvHeldJobs.Location = new System.Drawing.Point(13, 13);
            this.gvHeldJobs.Name = "gvHeldJobs";
            this.gvHeldJobs.ReadOnly = true;
            this.gvHeldJobs.Size = new System.Drawing.Size(423, 191);
            this.gvHeldJobs.TabIndex = 2;
            // 
            // Column_Document_Name
            // 
            this.Column_Document_Name.HeaderText = "";
            this.Column_Document_Name.Name = "Column_Document_Name";
            this.Column_Document_Name.ReadOnly = true;
            // 
            // Column_Submitted
            // 
            this.Column_Submitted.HeaderText = "";
            this.Column_Submitted.Name = "Column_Submitted";
            this.Column_Submitted.ReadOnly = true;
            // 
            // Column_Print
            // 
            this.Column_Print.HeaderText = "";
            this.Column_Print.Name = "Column_Print";
            this.Column_Print.ReadOnly = true;
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.BalloonTipClicked += new System.EventHandler(this.ReleaseAll);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1,
            this.toolStripMenuItem2});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(169, 48);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(168, 22);
            this.toolStripMenuItem1.Text = "toolStripMenuItem1";
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(168, 22);
            this.toolStripMenuItem2.Text = "toolStripMenuItem2";
            // 
            // HoldPrintUI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(448, 273);
            this.ControlBox = false;
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.gvHeldJobs);
            this.Controls.Add(this.btnCancel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "HoldPrintUI";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmHoldPrint_FormClosing);
            this.Load += new System.EventHandler(this.frmHoldPrint_Load);
            ((System.ComponentModel.ISupportInitialize)(this.gvHeldJobs)).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Order matters: the designer controls must exist before InitNotifyIcon indexes
        /// contextMenuStrip1.Items[0] and [1], and the manager must exist before jobs are loaded
        /// and before the watcher asks it for the file name and directory.
        /// </summary>
        public HoldPrintUI(SafeDataManager dataManager)
        {
            InitializeComponent();

            m_oDataManager = dataManager;
            m_oStringLoader = new StringResourceLoader.StringLoader();
            m_oHoldPrintManager = new HoldPrintManager(m_oDataManager);

            // Created empty first because LoadJobsFromFile passes it by ref to the manager.
            m_oHeldJobsCollection = new List<JobSettings>();
            LoadJobsFromFile();

            InitNotifyIcon();
            InitFileSystemWatcher();
        }

        public void HideNotification()
        {
            this.notifyIcon1.Visible = false;
        }

        /// <summary>
        /// The form is never meant to be seen: it is hidden and made fully transparent, and the
        /// icon is hidden until a watcher event shows it.
        /// </summary>
        private void frmHoldPrint_Load(object sender, EventArgs e)
        {
            this.notifyIcon1.Visible = false;
            this.Visible = false;
            this.Hide();
            this.Opacity = 0;
            this.Text = m_oStringLoader.GetString("IDS_HOLD_PRINT_FORM_TITLE");
        }

        /// <summary>
        /// Both menu kinds get the same two entries and handlers, so either one the icon shows
        /// offers print and cancel.
        /// </summary>
        private void InitNotifyIcon()
        {
            System.Windows.Forms.MenuItem mnuPrint = new System.Windows.Forms.MenuItem();
            System.Windows.Forms.MenuItem mnuCancel = new System.Windows.Forms.MenuItem();
            
            System.Windows.Forms.MenuItem[] menuItems = new System.Windows.Forms.MenuItem[] { mnuPrint, mnuCancel };
            System.Windows.Forms.ContextMenu contextMenu = new System.Windows.Forms.ContextMenu();

            contextMenu.MenuItems.AddRange(menuItems);

            mnuPrint.Index = 0;
            mnuPrint.Text = m_oStringLoader.GetString("IDS_HOLD_PRINT_PRINT_MY_JOBS");
            mnuPrint.Click += new System.EventHandler(ReleaseAll);

            mnuCancel.Index = 1;
            mnuCancel.Text = m_oStringLoader.GetString("IDS_HOLD_PRINT_CANCEL_MY_JOBS");
            mnuCancel.Click += new System.EventHandler(CancelAll);

            notifyIcon1.ContextMenu = contextMenu;
            notifyIcon1.Text = m_oStringLoader.GetString("IDS_OBREFEN_PRINT_TITLE");
            notifyIcon1.BalloonTipTitle = m_oStringLoader.GetString("IDS_OBREFEN_PRINT_TITLE");
            notifyIcon1.BalloonTipText = m_oStringLoader.GetString("IDS_HOLD_PRINT_BALLOON_TIP_MESSAGE");

            // Items[0] and Items[1] are toolStripMenuItem1 and toolStripMenuItem2, in the order
            // InitializeComponent added them.
            this.contextMenuStrip1.Items[0].Text = m_oStringLoader.GetString("IDS_HOLD_PRINT_PRINT_MY_JOBS");
            this.contextMenuStrip1.Items[0].Click += new System.EventHandler(ReleaseAll);

            this.contextMenuStrip1.Items[1].Text = m_oStringLoader.GetString("IDS_HOLD_PRINT_CANCEL_MY_JOBS");
            this.contextMenuStrip1.Items[1].Click += new System.EventHandler(CancelAll);

        }

        private void InitFileSystemWatcher()
        {
            m_oHeldJobsFileWatcher = new FileSystemWatcher();
            // Filter takes a single file name here, so only events for the held-jobs queue file in
            // the watched directory reach FileEventRaised.
            m_oHeldJobsFileWatcher.Filter = m_oHoldPrintManager.GetHeldJobsQueueFile();
            m_oHeldJobsFileWatcher.Path = m_oHoldPrintManager.GetDirectoryToWatch();
            m_oHeldJobsFileWatcher.Changed += FileEventRaised;
            m_oHeldJobsFileWatcher.Created += FileEventRaised;
            m_oHeldJobsFileWatcher.Deleted += FileEventRaised;
            if (Type.GetType("Mono.Runtime") != null)
            {
                // Mono's tray icon and balloon hang when shown from the watcher's threads, so the
                // events come on this form's thread.
                this.CreateHandle();
                // Each event is marshalled through this form, which needs the window handle
                // created just above because the form is never shown.
                m_oHeldJobsFileWatcher.SynchronizingObject = this;
            }
            // Events start only after filter, path and handlers are all in place.
            m_oHeldJobsFileWatcher.EnableRaisingEvents = true;
        }

        private void ShowMenu(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Reloads first so jobs added since the last event are included, and records them in the
        /// cancelled jobs file before the queue file is deleted.
        /// </summary>
        private void CancelAll(object sender, EventArgs e)
        {
            LoadJobsFromFile();
            m_oHoldPrintManager.AddJobCollectionToCancelledJobsFile(m_oHeldJobsCollection);
            m_oHoldPrintManager.DeleteHeldJobsFile();
            notifyIcon1.Visible = false;
        }
        
        /// <summary>
        /// Same flow as CancelAll but into the released jobs file; also the handler for a click on
        /// the balloon tip.
        /// </summary>
        private void ReleaseAll(object sender, EventArgs e)
        {
            LoadJobsFromFile();
            m_oHoldPrintManager.AddJobCollectionToReleasedJobsFile(m_oHeldJobsCollection);
            m_oHoldPrintManager.DeleteHeldJobsFile();
            notifyIcon1.Visible = false;
        }

        private void LoadJobsFromFile()
        {
            m_oHoldPrintManager.LoadHeldJobsFromFile(ref m_oHeldJobsCollection);
        }

        /// <summary>
        /// Created and Changed both show the icon and balloon, but only Changed reloads the job
        /// list; ReleaseAll and CancelAll reload on their own before using it.
        /// </summary>
        private void FileEventRaised(object sender, FileSystemEventArgs eArgs)
        {
            switch (eArgs.ChangeType)
            {
                case WatcherChangeTypes.Created:
                    {
                        this.notifyIcon1.Visible = true;
                        // The argument is a timeout in milliseconds, and Windows applies its own
                        // minimum display time, so the tip does not vanish after 7 ms. Mono has no
                        // minimum, so there it is given Windows' 10 s.
                        this.notifyIcon1.ShowBalloonTip(Type.GetType("Mono.Runtime") != null ? 10000 : 7);
                        break;
                    }
                case WatcherChangeTypes.Deleted:
                    {
                        this.notifyIcon1.Visible = false;
                        break;
                    }
                case WatcherChangeTypes.Changed:
                    {
                        LoadJobsFromFile();
                        this.notifyIcon1.Visible = true;
                        this.notifyIcon1.ShowBalloonTip(Type.GetType("Mono.Runtime") != null ? 10000 : 7);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Both buttons only hide the form; neither releases nor cancels any job.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            this.Visible = false;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Visible = false;
        }

        /// <summary>
        /// Hides the tray icon so it does not stay behind once the form closes.
        /// </summary>
        private void frmHoldPrint_FormClosing(object sender, EventArgs e)
        {
            this.notifyIcon1.Visible = false;
        }
    }
}
