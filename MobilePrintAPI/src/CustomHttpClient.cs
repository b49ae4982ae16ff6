/*
 * Wraps HttpClient so every request passes through one private pipeline stage that stamps
 * application id and language headers and records text dumps of the latest request and response.
 * The public ApplicationId and AcceptLanguage properties write into that stage, and
 * RequestAsString and ResponseAsString read back what it recorded. The constructor also sets
 * process-wide ServicePointManager options and redirect handling before any request is sent.
 */
using Microsoft.Http;
using Microsoft.Http.Headers;
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace MobilePrintAPI
{
    public class CustomHttpClient : HttpClient
    {
        /* Private members -------------------------------------------------- */
        private CustomHttpClient.CustomHttpStage _customHttpStage = null;

        /* Constructors ----------------------------------------------------- */
        public CustomHttpClient()
        {
            Init();
            // One stage instance lives as long as the client, so header values and captured
            // strings carry across calls, and each new exchange overwrites the previous dump.
            _customHttpStage = new CustomHttpClient.CustomHttpStage();
            this.Stages.Add(_customHttpStage);
            // This runs after Init, so it replaces the 0 set there and redirects are followed with
            // effectively no limit.
            this.TransportSettings.MaximumAutomaticRedirections = Int32.MaxValue;
        }

        private void Init()
        {
            // ServicePointManager settings are static and affect every connection in the process,
            // not just this client.
            ServicePointManager.Expect100Continue = false;
            this.TransportSettings.MaximumAutomaticRedirections = 0;
            // The callback is registered only when no other callback is present, so an existing
            // process-wide handler stays in place. This callback accepts a certificate only when
            // the policy errors value is None.
            if (ServicePointManager.ServerCertificateValidationCallback == null)
            {
                ServicePointManager.ServerCertificateValidationCallback += SSLRemoteCertificateValidationCallback;
            }
        }
        private static bool SSLRemoteCertificateValidationCallback(object sender, X509Certificate cert, X509Chain chain, System.Net.Security.SslPolicyErrors sslError)
        {
            return sslError == SslPolicyErrors.None;
        }
        /* ------------------------------------------------------------------ */

        /// <summary>
        /// Application ID sent with the Http request header
        /// </summary>
        public string ApplicationId
        {
            get
            {
                return _customHttpStage.ApplicationId;
            }
            set
            {
                _customHttpStage.ApplicationId = value;
            }
        }

        /// <summary>
        /// Accept language sent indicating to the cloud service in which language the response should be sent.
        /// </summary>
        public string AcceptLanguage
        {
            get
            {
                return _customHttpStage.AcceptLanguage;
            }
            set
            {
                _customHttpStage.AcceptLanguage = value;
            }
        }

        /// <summary>
        /// Http request as string
        /// </summary>
        public string RequestAsString
        {
            get
            {
                return _customHttpStage.RequestAsString;
            }
        }

        /// <summary>
        /// Http response as string
        /// </summary>
        public string ResponseAsString
        {
            get
            {
                return _customHttpStage.ResponseAsString;
            }
        }

        private class CustomHttpStage : HttpStage
        {
            /* Private member ---------------------------------------------- */
            private const string HEADER_APPLICATION_ID = "appid";
            private const string HEADER_ACCEPT_LANGUAGE = "Accept-Language";
            /* ------------------------------------------------------------ */

            protected override void ProcessRequestAndTryGetResponse(HttpRequestMessage request, out HttpResponseMessage response, out object state)
            {
                // Headers are reapplied on every request from the current property values, so
                // changing them between calls affects later requests.
                request.Headers[HEADER_APPLICATION_ID] = ApplicationId;
                request.Headers[HEADER_ACCEPT_LANGUAGE] = AcceptLanguage;
                RequestAsString = String.Empty;
                ResponseAsString = String.Empty;
                if (request.Content != null)
                {
                    // Buffering lets the body be read into the dump here and still be sent
                    // afterward.
                    request.Content.LoadIntoBuffer();
                }
                RequestAsString = request.ToString()
                    + Environment.NewLine + request.Headers.ToString()
                    + Environment.NewLine + (request.Content != null ? Environment.NewLine + request.Content.ReadAsString() : String.Empty);
                // Leaving response null lets the request continue through the pipeline, and the
                // reply then arrives in ProcessResponse.
                response = null;
                state = null;
            }

            protected override void ProcessResponse(HttpResponseMessage response, object state)
            {
                if (response.Content != null)
                {
                    response.Content.LoadIntoBuffer();
                }
                // The layout matches the request dump: the message line, then the headers, then a
                // blank line and the body when content exists.
                ResponseAsString = response.ToString()
                    + Environment.NewLine + response.Headers.ToString()
                    + Environment.NewLine + (response.Content != null ? Environment.NewLine + response.Content.ReadAsString() : String.Empty);
            }

            /* Public members ---------------------------------------------- */
            public string ApplicationId { get; set; }

            public string AcceptLanguage { get; set; }

            public string RequestAsString { get; set; }

            public string ResponseAsString { get; set; }
            /* ------------------------------------------------------------ */
        }
    }
}
