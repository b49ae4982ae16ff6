using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace ZenviBex
{
 	/// <summary>
 	/// Builds a whole multipart/form-data body in memory and posts it with a bearer token.
 	/// </summary>
 	public static class HttpFormUpload
	{
        static readonly Encoding encoding = Encoding.UTF8;

        public static HttpWebResponse MultipartFormDataPost(string postUrl, string accessToken, Dictionary<string, object> postParameters)
		{
			// Guid format N is 32 hex digits, so the boundary is ten dashes plus 32 characters; a
			// new one per request makes a match inside the file data unlikely.
			string formDataBoundary = string.Format("----------{0:N}", Guid.NewGuid());
			string contentType = "multipart/form-data; boundary=" + formDataBoundary;

			byte[] formData = GetMultipartFormData(postParameters, formDataBoundary);

			return PostForm(postUrl, accessToken, contentType, formData);
		}

		private static HttpWebResponse PostForm(string postUrl, string accessToken, string contentType, byte[] formData)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(postUrl);

			if (request == null)
			{
				throw new NullReferenceException("request is not a http request");
			}
    
			// Set up the request properties.
			request.Method = "POST";
            request.Headers.Add("Authorization: Bearer " + accessToken);
			request.ContentType = contentType;
			request.CookieContainer = new CookieContainer();
			request.ContentLength = formData.Length;
    
			// Send the form data to the request.
			try
			{
				using (Stream requestStream = request.GetRequestStream())
				{
					requestStream.Write(formData, 0, formData.Length);
					requestStream.Close();
				}
				// Returns null on any failure, including error statuses raised as WebException, so
				// callers must check for null.
				return request.GetResponse() as HttpWebResponse;
			}
			catch (Exception e)
			{
				e.HelpLink = "";
				return null;
			}
		}
 
		private static byte[] GetMultipartFormData(Dictionary<string, object> postParameters, string boundary)
		{
			Stream formDataStream = new System.IO.MemoryStream();
			bool needsCRLF = false;
		
			// Parts are written in the dictionary's enumeration order.
			foreach (var param in postParameters)
			{
				// Add a CRLF to allow multiple parameters to be added.
				// Skip it on the first parameter, add it to subsequent parameters.
				if (needsCRLF)
					formDataStream.Write(encoding.GetBytes("\r\n"), 0, encoding.GetByteCount("\r\n"));
			
				needsCRLF = true;
			
				// FileParameter values become file parts; any other value is written as its
				// ToString text, and null as an empty field.
				if (param.Value is FileParameter)
				{
					FileParameter fileToUpload = (FileParameter)param.Value;
				
					// Add just the first part of this param, since we will write the file data directly to the Stream
					string header = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\";\r\nContent-Type: {3}\r\n\r\n",
					                              boundary,
					                              param.Key,
					                              fileToUpload.FileName ?? param.Key,
					                              fileToUpload.ContentType ?? "application/octet-stream");

					formDataStream.Write(encoding.GetBytes(header), 0, encoding.GetByteCount(header));

					// Write the file data directly to the Stream, rather than serializing it to a string.
					formDataStream.Write(fileToUpload.File, 0, fileToUpload.File.Length);
				}
				else
				{
					string postData = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}",
					                                boundary,
					                                param.Key,
					                                param.Value);
					formDataStream.Write(encoding.GetBytes(postData), 0, encoding.GetByteCount(postData));
				}
			}
		
			// Add the end of the request.  Start with a newline
			string footer = "\r\n--" + boundary + "--\r\n";
			// The closing delimiter is the boundary followed by "--"; without it the server cannot
			// tell that the last part has ended.
			formDataStream.Write(encoding.GetBytes(footer), 0, encoding.GetByteCount(footer));
		
			// Dump the Stream into a byte[]
			formDataStream.Position = 0;
			byte[] formData = new byte[formDataStream.Length];
			formDataStream.Read(formData, 0, formData.Length);
			formDataStream.Close();
		
			return formData;
		}
         
		/// <summary>
		/// Bytes of one file part. A null FileName falls back to the form field name and a null
		/// ContentType to application/octet-stream.
		/// </summary>
		public class FileParameter
		{
			public byte[] File { get; set; }
			public string FileName { get; set; }
			public string ContentType { get; set; }
			public FileParameter(byte[] file) : this(file, null) { }
			public FileParameter(byte[] file, string filename) : this(file, filename, null) { }
			public FileParameter(byte[] file, string filename, string contenttype)
			{
				File = file;
				FileName = filename;
				ContentType = contenttype;
			}
		}
	}
}
