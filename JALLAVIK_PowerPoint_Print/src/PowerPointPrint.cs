/*
 * Runs as a hidden, disabled form whose Load handler drives one print job: it opens the given
 * presentation read-only through PowerPoint automation, prints the requested number of copies and
 * reports the outcome through an output file built from the same path. A thrown exception triggers
 * another attempt after a ten-second pause, up to three attempts in all, and on the last one the
 * exception text selects which failure kind is written. Whether PowerPoint was already running is
 * checked first, so only an instance this code started gets minimized and quit.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Application = Microsoft.Office.Interop.PowerPoint.Application;
using AOutput = AutomationOutput;
using Microsoft.Office.Interop.PowerPoint;

namespace JALLAVIK_PowerPoint_Print
{
    public class PowerPointPrint : System.Windows.Forms.Form
    {
        private string m_FilePath = null;
        private int m_Copies = 1;
        private AOutput.OutputFile m_Output = null;
        /// <summary>
        /// Attempts left. The Load loop ends when this reaches zero, either because a run returned
        /// or because each exception decremented it.
        /// </summary>
        private int m_Retries = 3;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Only stores the arguments. All work starts when the Load event fires, which
        /// InitializeComponent wires to PowerPointPrintLoad.
        /// </summary>
        public PowerPointPrint(string FilePath, int copies)
        {
            InitializeComponent();
            m_FilePath = FilePath;
            m_Copies = copies;
        }

        private void PowerPointPrintLoad(object sender, EventArgs e)
        {
            this.Hide();
            while (m_Retries > 0)
            {
                try
                {
                    m_Output = new AOutput.OutputFile(m_FilePath);
                    bool print_ok = PrintPowerPointDocument();

                    // Set before reporting, so a run that returned is never retried, whether or
                    // not it printed. Only exceptions lead to another attempt.
                    m_Retries = 0;

                    if (print_ok)
                        m_Output.WriteSuccess();
                    else
                        m_Output.WriteUnknownFailure();

                    m_Output.CloseOutput();
                }
                catch (System.Exception ex)
                {
                    try
                    {
                        System.IO.File.AppendAllText("C:\\Obrefen\\xmeplog\\pp.log", ex.ToString() + "\r\n\r\n");
                    }
                    catch { }

                    m_Retries--;
                    if (m_Retries > 0)
                    {
                        // With 3 retries, the first failure leaves 2 and waits, the second leaves
                        // 1 and waits, and the third leaves 0 and writes the failure report
                        // instead.
                        System.Threading.Thread.Sleep(10000);
                    }
                    else if (m_Output != null)
                    {
                        // The failure kind comes from matching text in the exception, including
                        // the messages PrintPowerPointDocument throws. If m_Output is still null,
                        // no report is written.
                        if (ex.ToString().Contains("Invalid Application") || ex.ToString().Contains("Microsoft.Office.Interop"))
                            m_Output.WriteFailureNoApp();
                        else if (ex.ToString().Contains("Open Failed"))
                            m_Output.WriteFailureOpen();
                        else
                            m_Output.WriteUnknownFailure();

                        m_Output.WriteExceptionInfo(ex.ToString());
                        m_Output.CloseOutput();
                    }
                }
            }
            Close();
        }

        private bool IsProcessOpen()
        {
            string searchprocess = "POWERPNT";
            int processCount = 0;

            System.Diagnostics.Process[] procs =
            System.Diagnostics.Process.GetProcesses();
            foreach (System.Diagnostics.Process proc in procs)
            {
                // Names are compared case-insensitively, and any process with this name counts.
                if (proc.ProcessName.ToLower().Equals(searchprocess.ToLower()))
                    processCount++;
            }

            if (processCount > 0)
                return true;

            return false;
        }

        private bool PrintPowerPointDocument()
        {
            bool return_val = true;
            // Checked before the automation object is created, because creating it may start a
            // PowerPoint process that would then be counted.
            bool is_open = IsProcessOpen();
            Microsoft.Office.Core.MsoTriState openReadOnly = Microsoft.Office.Core.MsoTriState.msoTrue;
            Microsoft.Office.Core.MsoTriState MSO_FALSE = Microsoft.Office.Core.MsoTriState.msoFalse;

            // Create the PowerPoint application from its class id
            Application thisApp = (Application)Activator.CreateInstance
               (Type.GetTypeFromCLSID(new Guid("91493441-5A91-11CF-8700-00AA0060263B")));

            if (thisApp == null)
            {
                throw new System.ApplicationException("Invalid Application");
            }
            // An already running PowerPoint keeps its window state and is never quit here.
            if (!is_open)
            {
                // Minimize the PowerPoint application window.
                thisApp.WindowState = PpWindowState.ppWindowMinimized;
            }

            // Open document in PowerPoint
            Presentation PowerPointDocument = null;
            try
            {
                PowerPointDocument = thisApp.Presentations.Open(
                m_FilePath, openReadOnly, MSO_FALSE, MSO_FALSE);
            }
            catch (System.Exception ex)
            {
                ex.HelpLink = "";   // reported below as an open failure
            }
            if (PowerPointDocument == null)
            {
                // An instance started here is quit, so a retry does not find it open.
                if (!is_open)
                {
                    thisApp.Quit();
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(thisApp);
                }
                throw new System.ApplicationException("Open Failed");
            }

            System.Threading.Thread.Sleep(5000);

            // Print out the document.
            int FromPage = -1;
            int ToPage = -1;
            string PrintToFileName = "";

            try
            {
                // A presentation with no slides is not printed, yet the method still returns true.
                if (PowerPointDocument.Slides != null && PowerPointDocument.Slides.Count > 0)
                {
                    PowerPointDocument.PrintOut(FromPage, ToPage, PrintToFileName, m_Copies, MSO_FALSE);
                    // give it a chance to print before closing it.
                    System.Threading.Thread.Sleep(20000);
                }
            }
            catch (System.Exception ex)
            {
                ex.HelpLink = "";
                // Catching here lets the document still be closed. The caller then writes an
                // unknown failure without retrying.
                return_val = false;
            }

            // Collecting and running finalizers lets unreferenced COM wrappers be released before
            // the presentation is closed and released.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();

            // Close the document.
            PowerPointDocument.Close();
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(PowerPointDocument);

            if (!is_open)
            {
                thisApp.Quit();
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(thisApp);
            }

            return return_val;
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PowerPointPrint));
            this.SuspendLayout();
            // 
            // PowerPointPrint
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(104, 4);
            this.Enabled = false;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "PowerPointPrint";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Load += new System.EventHandler(this.PowerPointPrintLoad);
            this.ResumeLayout(false);

        }

        #endregion Windows Form Designer generated code
    }
}
