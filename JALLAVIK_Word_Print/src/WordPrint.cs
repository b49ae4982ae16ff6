/*
 * Runs as a hidden, disabled form that, once loaded, prints one Word document through COM
 * automation and records the outcome in an OutputFile. WordPrintLoad drives up to three attempts,
 * ten seconds apart, and calls PrintWordDocument on each. PrintWordDocument starts Word, opens the
 * file read-only and runs CheckMargins against the default printer's hard margins. It then prints
 * only when that check passes, and closes the document and quits Word on its normal paths. Its
 * return code picks which success or failure record WordPrintLoad writes. Exceptions that escape
 * it are retried and, on the last attempt, classified by their text.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using System.Threading;
using System.Runtime.InteropServices;
using AutomationOutput;

namespace JALLAVIK_Word_Print
{
	public class WordPrint : System.Windows.Forms.Form
	{

		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Copy count handed to PrintOut; the constructor replaces the default of 1.
		/// </summary>
		private int m_Copies = 1;
		// The input filename.
        private string m_FilePath;
        /// <summary>
        /// Attempts left. A completed PrintWordDocument call sets it to 0 to end the loop, and each
        /// caught exception lowers it by 1.
        /// </summary>
        private int m_Retries = 3;
        /// <summary>
        /// Created on the first pass and reused by later retries, so every attempt reports to the
        /// same output.
        /// </summary>
        private OutputFile m_Output;
		
		/// <summary>
		/// FilePath names both the document Word opens and the input for OutputFile.
		/// </summary>
		public WordPrint(string FilePath, int copies)
		{
			InitializeComponent();
			m_FilePath = FilePath;
			m_Copies = copies;
		}

		/// <summary>
		/// Does all of the work during Load, then closes the form, which ends its message loop.
		/// </summary>
		private void WordPrintLoad(object sender, System.EventArgs e)
		{

            this.Hide();
            while (m_Retries > 0)
            {
                try
                {
                    if (m_Output == null)
                        m_Output = new OutputFile(m_FilePath);

                    int returnCode = PrintWordDocument();
                    // Retries are cleared before the result is written. If a write throws, the
                    // catch lowers the count to -1 and records a failure instead of retrying.
                    m_Retries = 0;
                    if (returnCode == 0)
                        m_Output.WriteSuccess();
                    else if (returnCode == 1)
                        m_Output.WriteFailureMargin();
                    else
                        m_Output.WriteUnknownFailure();
                    m_Output.CloseOutput();
                }
                catch (Exception ex)
                {
                    m_Retries -= 1;
                    // Only the final attempt writes anything. For example, the "Open Failed"
                    // ApplicationException text appears in ex.ToString(), so it becomes
                    // WriteFailureOpen.
                    if (m_Retries <= 0)
                    {
                        // Null only when the OutputFile constructor itself threw, and then nothing
                        // can be recorded.
                        if (null != m_Output)
                        {
                            if (ex.ToString().Contains("Invalid Application") || 
                                ex.ToString().Contains("Microsoft.Office.Interop"))
                                m_Output.WriteFailureNoApp();
                            else if (ex.ToString().Contains("Open Failed"))
                                m_Output.WriteFailureOpen();
                            else
                                m_Output.WriteUnknownFailure();

                            m_Output.WriteExceptionInfo(ex.ToString());
                            m_Output.CloseOutput();
                        }
                    }
                    else
                    {
                        Thread.Sleep(10000); // wait 10 seconds and then try again
                    }
                }
            }
            // Close is skipped if the form has already been disposed.
            if (!this.IsDisposed)
			    Close();
		}

        /// <summary>
        /// Returns 0 when printed, 1 when the margin check failed and 2 when PrintOut threw. It
        /// throws ApplicationException when Word is null or the document did not open.
        /// </summary>
        private int PrintWordDocument() 
		{
			int returnCode = 0;

			object missing = System.Type.Missing;

			// Word is created from its COM class ID, and a creation failure propagates to the
			// retry loop in WordPrintLoad.
			Type wordType = Type.GetTypeFromCLSID(new Guid("000209FF-0000-0000-C000-000000000046"));
            Microsoft.Office.Interop.Word.Application oWord = (Microsoft.Office.Interop.Word.Application)Activator.CreateInstance(wordType);
			Microsoft.Office.Interop.Word.Document oWordDoc = null;

            if (oWord == null)
            {
                throw new System.ApplicationException("Invalid Application");
            }

            oWord.Visible = false;
			object optional = System.Reflection.Missing.Value;
			object FileInput = m_FilePath;
			// Opened read-only; it is later closed with wdDoNotSaveChanges.
			object readOnly = true;
			try
			{
				// Any exception from Open is swallowed here, leaving oWordDoc null so that the
				// check below throws "Open Failed".
				oWordDoc = oWord.Documents.Open(ref FileInput,
                    ref missing, ref readOnly, ref missing, ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing, ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing);
			}
			catch (Exception ex)
			{
				ex.HelpLink = "";	// reported below as an open failure
			}

			if (oWordDoc == null)
			{
				// Word is quit, so a retry does not leave another instance running.
				((Microsoft.Office.Interop.Word._Application)oWord).Quit(ref missing, ref missing, ref missing);
				Marshal.FinalReleaseComObject(oWord);
                throw new System.ApplicationException("Open Failed");
			}

            // Starts as true, so a document whose margin check throws is still printed.
            bool passed = true;
			try 
			{
                passed = CheckMargins(oWordDoc);
			}
			catch(Exception ex) 
			{
				ex.HelpLink  = "";
			}
			if (!passed)
			{
				returnCode = 1;
			}
			else
			{
                // With background printing, PrintOut can return before spooling ends, which is why
                // the sleep follows.
                object oBackground = true;
                object oAppendToFile = false;
                object oRange = WdPrintOutRange.wdPrintAllDocument;
                object oFromPage = System.Type.Missing;
                object oToPage = System.Type.Missing;
                object oItem = System.Type.Missing;
                object oPrintWhat = WdPrintOutItem.wdPrintDocumentContent;
                object oCopies = m_Copies;
                object oPages = "";
                object oPageType = WdPrintOutPages.wdPrintAllPages;
                // Copies are not collated.
                object collate = false;
                object activePrinter = System.Type.Missing;
                object printToFile = System.Type.Missing;
                object pageScaling = false;
                object manualDuplex = System.Type.Missing;
                object missingObj = System.Type.Missing;
                object isStrict = System.Type.Missing;
                object zoom = System.Type.Missing;

                try
                {
                    oWordDoc.PrintOut(ref oBackground, ref oAppendToFile, ref oRange, ref oFromPage,
                        ref oToPage, ref oItem, ref oPrintWhat, ref oCopies, ref oPages,
                        ref oPageType, ref collate, ref activePrinter, ref printToFile, ref pageScaling,
                        ref manualDuplex, ref missingObj, ref isStrict, ref zoom);
                    Thread.Sleep(20000); // printing goes on in the background - if need more than 20 seconds, increase this number
                }
                catch (Exception ex)
                {
                    ex.HelpLink = "";
                    returnCode = 2;
                }
            }

			// Workaround for word leaving an extra process running
			GC.Collect();
			// Finalizers run before Close and Quit, so COM wrappers freed by the collection are
			// released first.
			GC.WaitForPendingFinalizers();

			// The document is closed and released before Word is quit and released.
			object doNotSaveChanges = Microsoft.Office.Interop.Word.WdSaveOptions.wdDoNotSaveChanges;
			((Microsoft.Office.Interop.Word._Document)oWordDoc).Close(ref doNotSaveChanges, ref optional, ref optional);
			Marshal.FinalReleaseComObject(oWordDoc);

            ((Microsoft.Office.Interop.Word._Application)oWord).Quit(ref missing, ref missing, ref missing);
			Marshal.FinalReleaseComObject(oWord);
            return returnCode;
		}

        /// <summary>
        /// Returns false at the first section whose margins are below the default printer's hard
        /// margins. A document with no sections passes. The right margin is compared with the left
        /// minimum and the bottom margin with the top minimum. For example, a left margin of 18
        /// points (25 hundredths of an inch) fails against a HardMarginX of 30.
        /// </summary>
        private bool CheckMargins(Microsoft.Office.Interop.Word.Document oWordDoc)
        {
            bool passed = true;
            // A new PrinterSettings refers to the default printer, whose hard margins are read
            // below.
            PageSettings settings = new PageSettings(new PrinterSettings());
            foreach (Microsoft.Office.Interop.Word.Section sec in oWordDoc.Sections)
            {
                // Word gives points (1/72 inch); the printer settings take hundredths of an inch.
                float topMargin = sec.PageSetup.TopMargin * 100 / 72;
                float bottomMargin = sec.PageSetup.BottomMargin * 100 / 72;
                float leftMargin = sec.PageSetup.LeftMargin * 100 / 72;
                float rightMargin = sec.PageSetup.RightMargin * 100 / 72;
                // The paper size is set to this section's page size in hundredths of an inch,
                // before the hard margins are read. For example, a width of 612 points gives 612 *
                // 100 / 72 = 850.
                settings.PaperSize = new PaperSize("Temp",
                    (int)(sec.PageSetup.PageWidth * 100 / 72), (int)(sec.PageSetup.PageHeight * 100 / 72));
                float leftMin = settings.HardMarginX;
                float topMin = settings.HardMarginY;
                if (leftMargin < leftMin || rightMargin < leftMin ||
                    topMargin < topMin || bottomMargin < topMin)
                {
                    passed = false;
                    // The loop stops at the first failing section, and later sections are not
                    // checked.
                    break;
                }
            }
            return passed;
        }

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer components are disposed only on an explicit Dispose, not when called from
			// finalization.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WordPrint));
            this.SuspendLayout();
            // 
            // WordPrint
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(104, 10);
            this.Enabled = false;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "WordPrint";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Load += new System.EventHandler(this.WordPrintLoad);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
