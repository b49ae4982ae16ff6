using Microsoft.Win32;
using System;
using System.Diagnostics;

namespace ZenviBex
{
    class BrowserLauncher
    {

        private BoxNetManager m_oBoxNetManager;

        public BrowserLauncher( BoxNetManager oBoxNetManager)
        {
            m_oBoxNetManager = oBoxNetManager;
        }

        /// <summary>
        /// Reads the default value of HKCR\htmlfile\shell\open\command and takes the text inside
        /// its first pair of quotes, so "\"C:\b\x.exe\" -a" gives C:\b\x.exe. Returns null if the
        /// key is missing or the value has no quotes.
        /// </summary>
        private String GetDefaultBrowserPath()
        {
            String iePath = null;
            const string htmlFileOpenCommandKey = @"htmlfile\shell\open\command";
            try
            {
                
                using (RegistryKey iesKey = Registry.ClassesRoot.OpenSubKey(htmlFileOpenCommandKey, false))
                {
                    String value = (String)iesKey.GetValue(null, null);
                    iePath = value.Split('"')[1];
                    
                }

            }
            catch ( Exception e )
            {
                e.HelpLink = "";
            }

            return iePath;
        }

        /// <summary>
        /// Polls once a second for up to 120 s and stops early once the process is gone. It then
        /// closes the listener and calls FinishAuthentication, also when browserPath is null and
        /// Process.Start throws.
        /// </summary>
        public void OpenUrl(String url)
        {
            String browserPath = GetDefaultBrowserPath();

            try
            {
                BoxNetManager.m_BrowserProcess = Process.Start(browserPath, "-nomerge " + url);

                int retries = 120;  // total time to wait is 120 seconds or 2 minutes
                while (retries > 0)
                {
                    if (!IsProcessOpen(BoxNetManager.m_BrowserProcess.Id))
                    {
                        retries = 0;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep( 1000 );
                        retries--;
                    }
                }

                if ( !BoxNetManager.m_BrowserProcess.HasExited)
                {
                    BoxNetManager.m_BrowserProcess.Kill();
                }

                BoxNetManager.m_BrowserProcess.Close();
                BoxNetManager.m_BrowserProcess = null;
            }

            catch (Exception e)
            {
                e.HelpLink = "";
            }

            // Also with no browser, or one that ended before it was killed: the sign-in still ends.
            BoxNetManager.AbortListener();

            m_oBoxNetManager.FinishAuthentication();
        }

        /// <summary>
        /// Matches by process ID across all processes. If enumeration throws, only the processes
        /// counted so far are used.
        /// </summary>
        private bool IsProcessOpen(int procID)
        {

            int iCount = 0;
            int totalProc = 0;
            try
            {
                Process[] processes = Process.GetProcesses();
                foreach (Process proc in processes)
                {
                    totalProc++;

                    if (proc.Id == procID)
                        iCount = iCount + 1;

                }
            }

            catch (Exception e)
            {
                e.HelpLink = "";
            }

            if (iCount > 0)
                return true;
            else
                return false;

        }
        
    }
}
