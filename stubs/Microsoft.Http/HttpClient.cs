// Stand-in for Microsoft.Http.HttpClient (WCF REST Starter Kit, not served on NuGet): runs a request
// through its stages, then sends it with System.Net.HttpWebRequest. A non-2xx answer is returned,
// not thrown; a failure to reach the server is thrown as the WebException.
using Microsoft.Http.Headers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace Microsoft.Http
{
    public class HttpClient
    {
        public HttpClient()
        {
            Stages = new List<HttpStage>();
            TransportSettings = new HttpWebRequestTransportSettings();
            DefaultHeaders = new HttpHeaders();
        }

        public IList<HttpStage> Stages { get; private set; }

        public HttpWebRequestTransportSettings TransportSettings { get; private set; }

        /// <summary>
        /// Headers sent with every request unless the request sets its own.
        /// </summary>
        public HttpHeaders DefaultHeaders { get; private set; }

        public HttpResponseMessage Get(string uri)
        {
            return Send(new HttpRequestMessage("GET", uri));
        }

        public HttpResponseMessage Post(string uri, string contentType, HttpContent body)
        {
            HttpRequestMessage request = new HttpRequestMessage("POST", uri);
            request.Headers["Content-Type"] = contentType;
            request.Content = body;
            return Send(request);
        }

        private HttpResponseMessage Send(HttpRequestMessage request)
        {
            foreach (KeyValuePair<string, string> header in DefaultHeaders)
            {
                if (!request.Headers.ContainsKey(header.Key))
                {
                    request.Headers[header.Key] = header.Value;
                }
            }

            // A stage may answer the request itself; the stages that ran then see the response in
            // reverse order.
            Stack<KeyValuePair<HttpStage, object>> ran = new Stack<KeyValuePair<HttpStage, object>>();
            HttpResponseMessage response = null;
            foreach (HttpStage stage in Stages)
            {
                object state;
                stage.ProcessRequestAndTryGetResponse(request, out response, out state);
                ran.Push(new KeyValuePair<HttpStage, object>(stage, state));
                if (response != null)
                {
                    break;
                }
            }

            if (response == null)
            {
                response = Transport(request);
            }

            foreach (KeyValuePair<HttpStage, object> stage in ran)
            {
                stage.Key.ProcessResponse(response, stage.Value);
            }
            return response;
        }

        private HttpResponseMessage Transport(HttpRequestMessage request)
        {
            HttpWebRequest web = (HttpWebRequest)WebRequest.Create(request.Uri);
            web.Method = request.Method;
            web.AllowAutoRedirect = TransportSettings.MaximumAutomaticRedirections > 0;
            if (web.AllowAutoRedirect)
            {
                web.MaximumAutomaticRedirections = TransportSettings.MaximumAutomaticRedirections;
            }

            foreach (KeyValuePair<string, string> header in request.Headers)
            {
                if (header.Value == null)
                {
                    continue;
                }
                // HttpWebRequest takes these two through properties only.
                if (String.Equals(header.Key, "Accept", StringComparison.OrdinalIgnoreCase))
                {
                    web.Accept = header.Value;
                }
                else if (String.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    web.ContentType = header.Value;
                }
                else
                {
                    web.Headers[header.Key] = header.Value;
                }
            }

            if (request.Content != null)
            {
                if (web.ContentType == null)
                {
                    web.ContentType = request.Content.ContentType;
                }
                byte[] body = request.Content.ReadAsByteArray();
                web.ContentLength = body.Length;
                using (Stream stream = web.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }

            HttpWebResponse webResponse;
            try
            {
                webResponse = (HttpWebResponse)web.GetResponse();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                webResponse = (HttpWebResponse)ex.Response;
            }

            using (webResponse)
            {
                return new HttpResponseMessage(webResponse);
            }
        }
    }

    /// <summary>
    /// Settings handed on to each HttpWebRequest; 0 redirections means redirects are not followed.
    /// </summary>
    public class HttpWebRequestTransportSettings
    {
        public HttpWebRequestTransportSettings()
        {
            MaximumAutomaticRedirections = 50;
        }

        public int MaximumAutomaticRedirections { get; set; }
    }
}
