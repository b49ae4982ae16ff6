/*
 * Copies a response stream into a file in 8 KB chunks and turns the outcome into an HTTP status.
 * The status is OK only when the whole copy finishes. It is NotFound for a null stream or for any
 * exception thrown while creating or writing the file.
 */
using System;
using System.IO;
using System.Net;

namespace ZenviBex
{
    public class BoxDownloadFileResponse
    {
        public HttpStatusCode ParseResponse(Stream respStream, string destinationPath, string destinationFileName)
        {
            var buf = new byte[8192];
            int count;
            // This stays NotFound unless the loop completes, so a failure partway through returns
            // NotFound and may leave a partial file behind.
            var statusCode = HttpStatusCode.NotFound;
            if (respStream != null)
            {
                try
                {
                    // The path is joined with a backslash, so destinationPath should not end with
                    // one; File.Create overwrites an existing file.
                    using (var f = File.Create(destinationPath + @"\" + destinationFileName))
                    {
                        if (f != null)
                        {
                            // Read returns 0 only at end of stream, and each short read is written
                            // using its actual count.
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
                catch (Exception ex)
                {
                    ex.HelpLink = "";
                }
            }
            return statusCode;
        }
    }
}
