// Stand-in for Microsoft.Http.HttpContent and its data contract extensions (WCF REST Starter Kit,
// not served on NuGet): a message body held in memory with its content type.
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Microsoft.Http
{
    public class HttpContent
    {
        private readonly byte[] m_Body;

        internal HttpContent(byte[] body, string contentType)
        {
            m_Body = body;
            ContentType = contentType;
        }

        public string ContentType { get; private set; }

        public static HttpContent Create(string value)
        {
            return Create(value, Encoding.UTF8, null);
        }

        public static HttpContent Create(string value, Encoding encoding, string contentType)
        {
            return new HttpContent(encoding.GetBytes(value), contentType);
        }

        /// <summary>
        /// The body is always held in memory here, so there is nothing left to buffer.
        /// </summary>
        public void LoadIntoBuffer()
        {
        }

        internal byte[] ReadAsByteArray()
        {
            return m_Body;
        }

        /// <summary>
        /// Decodes with the charset the content type names, else UTF-8.
        /// </summary>
        public string ReadAsString()
        {
            Encoding encoding = Encoding.UTF8;
            int at = ContentType == null ? -1 : ContentType.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
            if (at >= 0)
            {
                encoding = Encoding.GetEncoding(ContentType.Substring(at + 8).Split(';')[0].Trim().Trim('"'));
            }
            return encoding.GetString(m_Body);
        }
    }

    public static class HttpContentExtensions
    {
        public static HttpContent CreateJsonDataContract<T>(this T value, Type type)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new DataContractJsonSerializer(type).WriteObject(stream, value);
                return new HttpContent(stream.ToArray(), "application/json");
            }
        }

        public static HttpContent CreateDataContract<T>(this T value, Type type)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new DataContractSerializer(type).WriteObject(stream, value);
                return new HttpContent(stream.ToArray(), "application/xml");
            }
        }
    }
}
