/*
 * Prints an Excel workbook through COM automation with no visible window, then records the outcome
 * in an AutomationOutput.OutputFile for the same path. The constructor only stores the path and
 * copy count. The Load handler calls PrintExcelDocument inside a retry loop and closes the form
 * when it is done. PrintExcelDocument opens, prints and closes the workbook in a hidden Excel
 * instance. When it cannot start Excel or open the file, it throws an exception whose text the
 * handler matches to pick a failure kind.
 */
using System;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Threading;

namespace JALLAVIK_Excel_Print
{
    public partial class ExcelPrint : Form
    {
        String m_FilePath;
        AutomationOutput.OutputFile m_Output;
        
        Int32 m_Copies = 1;
        /// <summary>
        /// Attempts left. Starting at 3, the Load loop makes at most three tries with two 10-second
        /// waits between them.
        /// </summary>
        Int32 m_Retries = 3;
        
        public ExcelPrint(String FilePath, Int32 copies)
        {
        	//
            // The InitializeComponent() call is required for Windows Forms designer support.
            //
            InitializeComponent();
            
            m_FilePath = FilePath;
            m_Copies = copies;
        }
        
        private void ExcelPrintLoad(object sender, EventArgs e)
        {
            this.Hide();
            
            // A pass that ends without an exception sets the counter to zero. So a false result
            // from PrintExcelDocument is reported once and not retried.
            while (m_Retries > 0)
            {
                try
                {
                    m_Output = new AutomationOutput.OutputFile(m_FilePath);
                    
                    Boolean bPrintOK = PrintExcelDocument();
                    
                    m_Retries = 0;
                    
                    if (bPrintOK)
                    {
                        m_Output.WriteSuccess();
                    }
                    else
                    {
                        m_Output.WriteUnknownFailure();
                    }
                    
                    m_Output.CloseOutput();
                }
                catch (Exception ex)
                {
                    // Output is written only after the last failed attempt. If the exception comes
                    // after the counter was zeroed, the counter drops below zero, which still ends
                    // the loop and reports the failure.
                    m_Retries--;

                    if (m_Retries > 0)
                    {
                        // sleep 10 seconds, try again
                        Thread.Sleep(10000);
                    }
                    else if (m_Output != null)
                    {
                        // ex.ToString() includes the type, message and stack trace. "Invalid
                        // Application" and "Open Failed" are the messages PrintExcelDocument
                        // throws, and the interop namespace can appear in errors raised through
                        // the Excel wrappers.
                        if (ex.ToString().Contains("Invalid Application") || ex.ToString().Contains("Microsoft.Office.Interop"))
                        {
                            m_Output.WriteFailureNoApp();
                        }
                        else if (ex.ToString().Contains("Open Failed"))
                        {
                            m_Output.WriteFailureOpen();
                        }
                        else
                        {
                            m_Output.WriteUnknownFailure();
                        }

                        m_Output.WriteExceptionInfo(ex.ToString());

                        m_Output.CloseOutput();
                    }
                }
            }

            Close();
        }

        /// <summary>
        /// Returns false only when PrintOutEx throws. Start and open failures are thrown instead,
        /// so the caller's retry loop handles them.
        /// </summary>
        private Boolean PrintExcelDocument()
        {
            Boolean bRet = true;
            
            Object oMissing = System.Type.Missing;
            //Start Excel and get Application object.
            var excelApp = (Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID((new Guid("00024500-0000-0000-C000-000000000046"))));
            
            Excel.Workbook ExcelDocument = null;
            
            if (excelApp == null)
            {
                throw (new ApplicationException("Invalid Application"));
            }
            
            excelApp.Visible = false;
            
            // Open our Excel document
            try
            {
                ExcelDocument = excelApp.Workbooks.Open(m_FilePath, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing);
            }
            catch (Exception ex)
            {
                // The error is not rethrown. ExcelDocument stays null, and the check below throws
                // "Open Failed" instead.
                ex.HelpLink = "";   // reported below as an open failure
            }

            if (ExcelDocument == null)
            {
                // Excel is quit, so a retry does not leave another instance running.
                excelApp.Quit();
                Marshal.FinalReleaseComObject(excelApp);
                throw (new ApplicationException("Open Failed"));
            }
            
            // Print out this document

            Object objCollate = System.Type.Missing;
            Object objFrom = System.Type.Missing;
            Object objTo = System.Type.Missing;
            Object objPrActCopy = System.Type.Missing;
            Object objPreview = System.Type.Missing;
            Object objActivePrinter = System.Type.Missing;
            Object objPrintToFile = System.Type.Missing;
            Object objPrToFileName = System.Type.Missing;

            try
            {
                // Only the copy count is given. The other arguments are Type.Missing, so Excel
                // applies its defaults.
                ExcelDocument.PrintOutEx(objFrom,
                              objTo,
                              m_Copies,
                              objCollate,
                              objPrActCopy,
                              objPreview,
                              objActivePrinter,
                              objPrintToFile,
                              objPrToFileName);

                // Once the command returns, the printer may still be chugging.  We
                // must wait a little while for it to finish.
                Thread.Sleep(20000);

            }
            catch (Exception ex)
            {
                ex.HelpLink = "";
                // The workbook is still closed and Excel quit below, and the caller reports an
                // unknown failure without retrying.
                bRet = false;
            }

            // Passing false closes the workbook without saving it: printing leaves the file as it was.
            ExcelDocument.Close(false, null, null);

            excelApp.Quit();
            
            if (ExcelDocument != null)
            {
                Marshal.ReleaseComObject(ExcelDocument);
                if (ExcelDocument != null)
                {
                    Marshal.FinalReleaseComObject(ExcelDocument);
                }
            }

            
            if (excelApp != null)
            {
                Marshal.ReleaseComObject(excelApp);
                if (excelApp != null)
                {
                    Marshal.FinalReleaseComObject(excelApp);
                }
            }
            
            // Collecting and waiting for finalizers lets any remaining runtime wrappers for Excel
            // objects be released before returning.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            
            return bRet;
        }
    }
}
