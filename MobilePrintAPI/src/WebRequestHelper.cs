using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace MobilePrintAPI
{
    /// <summary>
    /// Extension helpers over HttpWebRequest; each adds the Authorization and Accept-Language
    /// headers, so a request object must be used for one call only.
    /// </summary>
    public static class WebRequestHelper
    {
        /// <summary>
        /// Post data using an http web request.  This method only supports posting json objects.  The object passed
        /// will be encoded into a json string and written as the body of the request. The entire response is returned.
        /// </summary>
        /// <param name="request">Web request containing the information required to make the call including the url, header parameters, etc.</param>
        /// <param name="authToken">The authorization token.</param>
        /// <param name="obj">Object that will be converted into a json string and written as the body of the request.</param>
        /// <returns>Returns the full response from the service call.</returns>
        public static HttpWebResponse PostAsJsonSync(this HttpWebRequest request, string authToken, object obj = null)
        {
            request.Headers.Add("Authorization", authToken);
            request.Headers.Add(HttpRequestHeader.AcceptLanguage, "en");
            request.Method = "POST";
            request.KeepAlive = false;
            request.ContentLength = 0;
            request.ContentType = "application/json; charset=UTF-8";

            if (obj != null)
            {
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj));
                // Length must be set before GetRequestStream, because the request cannot be
                // changed once the stream is open.
                request.ContentLength = buffer.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(buffer, 0, buffer.Length);
                    stream.Close();
                }
            }
            // GetResponse throws WebException for non-success status codes, so error bodies are
            // reached only through the exception's Response.
            return (HttpWebResponse)request.GetResponse();
        }

        public static HttpWebResponse Delete(this HttpWebRequest request, string authToken)
        {
            request.Headers.Add("Authorization", authToken);
            request.Headers.Add(HttpRequestHeader.AcceptLanguage, "en");
            request.Method = "DELETE";
            request.KeepAlive = false;
            request.ContentLength = 0;
            return (HttpWebResponse)request.GetResponse();
        }

        public static HttpWebResponse Get(this HttpWebRequest request, string authToken)
        {
            request.Headers.Add("Authorization", authToken);
            request.Headers.Add(HttpRequestHeader.AcceptLanguage, "en");
            request.Method = "GET";
            request.ContentType = "application/json";
            request.KeepAlive = false;
            request.ContentLength = 0;
            return (HttpWebResponse)request.GetResponse();
        }

        /// <summary>
        /// Get the response stream as a string.
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public static string GetContentAsString(this WebResponse response)
        {
            // Disposing the reader also closes the response stream; the stream can be read only
            // once, so only one call per response works.
            using (Stream stream = response.GetResponseStream())
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The response is disposed after reading, so it cannot be inspected afterwards.
        /// </summary>
        public static T GetAs<T>(this HttpWebRequest request, string authToken)
        {
            using (var response = request.Get(authToken))
            {
                var content = response.GetContentAsString();
                return JsonConvert.DeserializeObject<T>(content);
            }
        }

        /// <summary>
        /// Leaves the response open; the caller still owns it and must dispose it.
        /// </summary>
        public static T GetAs<T>(this WebResponse response)
        {
            string responseText = response.GetContentAsString();
            return JsonConvert.DeserializeObject<T>(responseText);
        }       
    }
}
