/*
 * Writes a run's outcome as short ASCII status lines into a ".out" file created next to the given
 * job file. The constructor opens the stream, each Write method appends one fixed line such as
 * "success" or "failure open" (or raw caller text), and CloseOutput releases it. With a null or
 * empty path no stream is made, so every write and close does nothing. Exceptions from the
 * stream's Write are caught and not rethrown.
 */
using System;
using System.Text;
using System.IO;

namespace AutomationOutput
{
    public class OutputFile
    {
        /// <summary>
        /// Null when no path was given, and again after CloseOutput; every method checks it before
        /// use.
        /// </summary>
        FileStream m_OutputFile;

        public OutputFile(string filePath)
        {
            if (filePath != null && filePath.Length > 0)
            {
                // Only the extension is replaced: "C:\runs\a.b\job.xml" gives "C:\runs\a.b\job.out",
                // beside the job file.
                string outputPath = Path.ChangeExtension(filePath, ".out");
                // FileMode.Create truncates an existing ".out" file, so each new OutputFile starts
                // an empty report.
                m_OutputFile = new FileStream(outputPath, FileMode.Create);
            }
        }

        public void WriteFailureNoApp()
        {
            if (m_OutputFile != null)
            {
                // Each status line ends in CRLF, so consecutive calls give one outcome per line.
                byte[] failureData = new ASCIIEncoding().GetBytes("failure noapp\r\n");
                try
                {
                    m_OutputFile.Write(failureData, 0, failureData.Length);
                }
                catch(Exception e)
                {
                    e.HelpLink="";
                }
            }
        }

        public void WriteFailureOpen()
        {
            if (m_OutputFile != null)
            {
                byte[] failureData = new ASCIIEncoding().GetBytes("failure open\r\n");
                try
                {
                    m_OutputFile.Write(failureData, 0, failureData.Length);
                }
                catch (Exception e)
                {
                    e.HelpLink = "";
                }
            }
        }

        public void WriteFailureMargin()
        {
            if (m_OutputFile != null)
            {
                byte[] failureData = new ASCIIEncoding().GetBytes("failure margin\r\n");
                try
                {
                    m_OutputFile.Write(failureData, 0, failureData.Length);
                }
                catch (Exception e)
                {
                    e.HelpLink = "";
                }
            }
        }

        public void WriteUnknownFailure()
        {
            if (m_OutputFile != null)
            {
                byte[] failureData = new ASCIIEncoding().GetBytes("failure unknown\r\n");
                try
                {
                    m_OutputFile.Write(failureData, 0, failureData.Length);
                }
                catch (Exception e)
                {
                    e.HelpLink = "";
                }
            }
        }

        public void WriteSuccess()
        {
            if (m_OutputFile != null)
            {
                byte[] successData = new ASCIIEncoding().GetBytes("success\r\n");
                try
                {
                    m_OutputFile.Write(successData, 0, successData.Length);
                }
                catch (Exception e)
                {
                    e.HelpLink = "";
                }
            }
        }

        public void WriteExceptionInfo(String ExceptionInfo)
        {
            if (m_OutputFile != null)
            {
                // Unlike the status methods, no line ending is added, so the caller must supply
                // "\r\n" to keep later entries on their own lines; GetBytes runs before the try,
                // so a null argument throws to the caller.
                byte[] failureData = new ASCIIEncoding().GetBytes(ExceptionInfo);
                try
                {
                    m_OutputFile.Write(failureData, 0, failureData.Length);
                }
                catch (Exception e)
                {
                    e.HelpLink = "";
                }
            }
        }

        public void CloseOutput()
        {
            if (m_OutputFile != null)
            {
                // Close flushes buffered bytes to the file; clearing the field afterwards makes
                // later writes and a second CloseOutput do nothing.
                m_OutputFile.Close();
                m_OutputFile = null;
            }
        }
    }
}
