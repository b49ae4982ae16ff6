using System;
using System.IO;
using System.Net;

namespace ZenviBex
{
    public class BoxDownloadFileResponse
    {
        /// <summary>
        /// Returns OK only when the whole stream was copied to the file; a null stream or any
        /// exception returns NotFound.
        /// </summary>
        public HttpStatusCode ParseResponse(Stream respStream, string destnationPath, string destinationFileName)
        {
            var buf = new byte[8192];
            int count;
            var statusCode = HttpStatusCode.NotFound;
            if (respStream != null)
            {
                try
                {
                    // The path is joined with a backslash, so destnationPath should not end with
                    // one; File.Create overwrites an existing file.
                    using (var f = File.Create(destnationPath + @"\" + destinationFileName))
                    {
                        if (f != null)
                        {
                            while ((count = respStream.Read(buf, 0, buf.Length)) > 0)
                            {
                                f.Write(buf, 0, count);
                            }
                            f.Flush();
                            f.Close();
                            statusCode = HttpStatusCode.OK;
                        }
                    }
                }
                catch (Exception perEx)
                {
                    // Swallows the failure, so a partly written file can remain while NotFound is
                    // returned.
                    perEx.HelpLink = "";
                }
            }
            return statusCode;
        }
    }
}
