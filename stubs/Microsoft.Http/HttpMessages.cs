// Stand-in for Microsoft.Http.HttpRequestMessage and HttpResponseMessage (WCF REST Starter Kit,
// not served on NuGet): the request HttpClient sends and the answer it got back.
using Microsoft.Http.Headers;
using System;
using System.IO;
using System.Net;

namespace Microsoft.Http
{
    public class HttpRequestMessage
    {
        internal HttpRequestMessage(string method, string uri)
        {
            Method = method;
            Uri = new Uri(uri);
            Headers = new HttpHeaders();
        }

        public string Method { get; private set; }

        public Uri Uri { get; private set; }

        public HttpHeaders Headers { get; private set; }

        public HttpContent Content { get; set; }

        public override string ToString()
        {
            return String.Format("{0} {1} HTTP/1.1", Method, Uri);
        }
    }

    /// <summary>
    /// The whole body is read when the answer arrives, so the connection is already released.
    /// </summary>
    public class HttpResponseMessage : IDisposable
    {
        internal HttpResponseMessage(HttpWebResponse response)
        {
            StatusCode = response.StatusCode;
            StatusDescription = response.StatusDescription;
            Headers = new HttpHeaders();
            foreach (string name in response.Headers.AllKeys)
            {
                Headers[name] = response.Headers[name];
            }
            using (Stream stream = response.GetResponseStream())
            using (MemoryStream body = new MemoryStream())
            {
                stream.CopyTo(body);
                Content = new HttpContent(body.ToArray(), response.ContentType);
            }
        }

        public HttpStatusCode StatusCode { get; private set; }

        public string StatusDescription { get; private set; }

        public HttpHeaders Headers { get; private set; }

        public HttpContent Content { get; private set; }

        public override string ToString()
        {
            return String.Format("HTTP/1.1 {0} {1}", (int)StatusCode, StatusDescription);
        }

        public void Dispose()
        {
        }
    }
}
