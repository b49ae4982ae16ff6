using System;
using System.Linq;
using System.IO;

namespace ZenviBex
{
    /// <summary>
    /// Class that logs print job and error messages to the history log file.
    /// </summary>
    class StatusLogManager
    {

        public StatusLogManager()
        {
        }

        /// <summary>
        /// Logs a message to the sLogFile file. If the log holds more than 58 entries,
        /// the first two entries are removed.
        /// </summary>
        /// <param name="sLogFile">The path to the log file.</param>
        /// <param name="sMessage">The text to write to the log file.</param>
        /// <param name="sEntryDivider">The string that divides log entries.</param>
        public void LogMessage(String sLogFile, String sMessage, String sEntryDivider)
        {

            // A missing file is created holding only the message, with no trimming.
            if (!File.Exists(sLogFile))
            {
                StreamWriter sWriter = new StreamWriter(sLogFile);

                sWriter.Write(sMessage);

                sWriter.Close();
                return;
            }

            bool bOpen = true;
            // Retries once a second for as long as an IOException occurs, blocking the caller
            // while the file is held elsewhere. Other exceptions propagate.
            while (bOpen)
            {
                try
                {
                    StreamReader sReader = new StreamReader(sLogFile);

                    String sText = "";
                    String sLine = "";
                    int count = 0;

                    using (sReader)
                    {
                        while (!sReader.EndOfStream)
                        {
                            sLine = sReader.ReadLine();

                            if (sLine.Contains(sEntryDivider))
                            {
                                count++;
                            }

                            sText += sLine + Environment.NewLine;
                        }

                        sReader.Close();
                    }

                    // Each entry is framed by a divider on both ends, so past 58 entries (116
                    // dividers) the text is cut to start at the fifth divider: the first two
                    // entries and anything before them are dropped.
                    if (count > 2 * 58) // 60 is enough for one busy week
                    {
                        int index = sText.IndexOf(sEntryDivider);

                        for (int i = 0; i < 4; i++)
                        {
                            index = sText.IndexOf(sEntryDivider, index + sEntryDivider.Length);
                        }

                        sText = sText.Substring(index);
                    }
                    
                    sText += sMessage;
                    StreamWriter sWriter = new StreamWriter(sLogFile);

                    using (sWriter)
                    {
                        sWriter.Write(sText);

                        sWriter.Close();
                    }

                    bOpen = false;
                }
                catch (IOException e)
                {
                    e.HelpLink = "";

                    System.Threading.Thread.Sleep(1000);
                }


            }
        }

    }
}
