/*
 * Prints a presentation file through PowerPoint COM automation from a hidden form and records the
 * outcome through OutputFile. The Load handler runs the whole print attempt up to three times,
 * waiting ten seconds between attempts, and creates a new OutputFile on each attempt.
 * PrintPowerPointDocument starts PowerPoint, opens the file, prints the requested copies, then
 * closes and releases the COM objects. Exceptions are classified by their text into
 * no-application, open or unknown failures, written only after the last attempt fails.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using AutomationOutput;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Application = Microsoft.Office.Interop.PowerPoint.Application;

namespace JALLAVIK_PowerPoint03_Print
{
	public class PowerPoint03Print : Form
	{
		private string   m_FilePath;
		private int      m_Copies  = 1;
		/// <summary>
		/// Counts remaining attempts; set to zero after an attempt completes, decremented when one
		/// throws.
		/// </summary>
		private int      m_Retries = 3;
		private OutputFile m_Output;
		private System.ComponentModel.IContainer components;

		public PowerPoint03Print(string FilePath, int copies)
		{
			InitializeComponent();

			m_FilePath  = FilePath;
			m_Copies    = copies;
		}

		private void PowerPointPrintLoad(object sender, EventArgs e)
		{
			Hide();

			while (m_Retries > 0)
			{
				try
				{
					m_Output      = new OutputFile(m_FilePath);

					bool ResultCode = PrintPowerPointDocument();

					// Zero ends the loop whether the print returned true or false, so a false
					// result is never retried.
					m_Retries = 0;

					if (ResultCode == true)
					{ m_Output.WriteSuccess();}
					else
					{ m_Output.WriteUnknownFailure(); }

					m_Output.CloseOutput();
				}
				catch (Exception ex)
				{
					try
					{File.AppendAllText(@"C:\Obrefen\xmeplog\pp.log", ex.ToString() + "\r\n\r\n");}
					catch {}

					// Starting at 3, the first two failures sleep and retry; the third reaches 0
					// and writes the failure result.
					m_Retries -= 1;

					if (m_Retries > 0)
					{ Thread.Sleep(10000); }
					else if (m_Output != null)
					{
						// Matches text anywhere in ex.ToString(), including type names and stack
						// trace, so any interop exception type counts as a missing application.
						if (ex.ToString().Contains("Invalid Application") || ex.ToString().Contains("Microsoft.Office.Interop"))
						{m_Output.WriteFailureNoApp();}
						else if (ex.ToString().Contains("Open Failed"))
						{ m_Output.WriteFailureOpen(); }
						else
						{ m_Output.WriteUnknownFailure(); }

						m_Output.WriteExceptionInfo(ex.ToString());
						m_Output.CloseOutput();
					}
				}
			}

			Close();
		}

		private bool PrintPowerPointDocument()
		{
			bool             ReturnCode       = true;
			MsoTriState      OpenReadOnly     = MsoTriState.msoFalse;
			MsoTriState      Untitled         = MsoTriState.msoFalse;
			MsoTriState      WithWindow       = MsoTriState.msoFalse;
			Application      oApp             = (Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("91493441-5A91-11CF-8700-00AA0060263B")));
			Presentation     oPresentation    = null;

			if (oApp == null)
				throw new ApplicationException("Invalid Application");

			oApp.WindowState = PpWindowState.ppWindowMinimized;

			try
			{
				oPresentation = oApp.Presentations.Open(m_FilePath, OpenReadOnly, Untitled, WithWindow);
			}
			catch (Exception e)
			{
				e.HelpLink = "";	// reported below as an open failure
			}

			if (oPresentation == null)
			{
				// PowerPoint is quit, so a retry does not leave another instance running.
				oApp.Quit();
				System.Runtime.InteropServices.Marshal.FinalReleaseComObject(oApp);
				throw new ApplicationException("Open Failed");
			}

			int  FromPage  = -1;
			int  ToPage    = -1;
			string PrintToFileName = "";

			try
			{
				// An empty presentation skips printing, leaving ReturnCode true, so it is reported
				// as success.
				if (oPresentation.Slides != null  &&  oPresentation.Slides.Count > 0)
				{
					oPresentation.PrintOut(FromPage, ToPage, PrintToFileName, m_Copies, OpenReadOnly);

					Thread.Sleep(20 * 1000);
				}
			}
			catch (Exception e)
			{
				e.HelpLink = "";
				// Print errors end here as a false result, which the Load handler reports as an
				// unknown failure.
				ReturnCode = false;
			}

			// Collects unreferenced runtime-callable wrappers, such as those from the Slides
			// accesses, before the explicit releases below.
			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();

			// The presentation is closed and released before the application quits.
			oPresentation.Close();
			System.Runtime.InteropServices.Marshal.FinalReleaseComObject(oPresentation);
			oApp.Quit();

			System.Runtime.InteropServices.Marshal.FinalReleaseComObject(oApp);

			return ReturnCode;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PowerPoint03Print));
			this.SuspendLayout();
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(284, 262);
			this.Enabled = false;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "PowerPoint03Print";
			this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
			this.Load += new System.EventHandler(this.PowerPointPrintLoad);
			this.ResumeLayout(false);

		}
	}
}
