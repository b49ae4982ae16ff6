/*
 * Wraps the Box REST API in blocking calls for OAuth tokens, folder listing and creation,
 * deletion, download and multipart upload. Each request method resets an instance result field,
 * then sends through HttpPost or HttpGetStream with a callback that parses the response stream
 * into that field, and returns the field once the call comes back. Exceptions are swallowed, so
 * failure shows only as null, false or NotImplemented, except in UploadFile, which rethrows. Token
 * replies are written into the data manager, and later requests read the bearer token from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Runtime.Serialization.Json;


namespace ZenviBex
{
    public class BoxRESTManager
    {
        /// <summary>
        /// The callback receives the live response stream, which stays readable only until the
        /// callback returns and the response is disposed.
        /// </summary>
        public delegate void HttpGetDelegate(Stream stream);
        public delegate void HttpPostDelegate(Stream stream);

        const string BOX_API_UPLOAD_NEW_FILE = "https://upload.box.net/api/2.0/files/content";
        /// <summary>
        /// {0} takes an existing file's id; uploads with an id use this path, and new files use the
        /// plain one above.
        /// </summary>
        const string BOX_API_UPLOAD_FILE = "https://upload.box.net/api/2.0/files/{0}/content";
        const string BOX_API_DOWNLOAD_FILE = "https://api.box.com/2.0/files";
        const string BOX_API_DELETE = "https://api.box.com/2.0";
        const string BOX_API_CREATE_FOLDER = "https://api.box.com/2.0/folders";
        const string BOX_API_GET_FOLDER_ITEMS = "https://api.box.com/2.0/folders/{0}";
        const string BOX_API_GET_AUTH_TOKEN = "https://www.box.com/api/oauth2/token";
        string m_oAPI_Key;
        string m_oAuth_Token;
        /// <summary>
        /// Static and overwritten by every constructor, so all instances and the static helpers use
        /// the managers passed last; an instance must exist before HttpGet, HttpDelete or HttpPost
        /// run, since they log and read the token through these.
        /// </summary>
        static Utilities.UtilitiesManager m_oUtilitiesManager = null;
        static Utilities.SafeDataManager m_DataManager = null;

        /// <summary>
        /// These are result slots: a callback writes one and the method that started the request
        /// reads it afterwards, so calls on one instance are meant to run one at a time.
        /// </summary>
        bool GetRefreshTokenSuccess = false;
        bool GetAuthTokenSuccess = false;
        BoxFolderItems GetFolderItemsFolder = null;
        BoxObjectInfo m_CreateFolderInfo = null;
        string DownloadPath;
        string DownloadFileName;
        /// <summary>
        /// Stays NotImplemented unless the download callback replaces it, which marks a request
        /// that never produced a parsed reply.
        /// </summary>
        HttpStatusCode DownloadFileStatusCode = HttpStatusCode.NotImplemented;

        public BoxRESTManager(String api_key, Utilities.UtilitiesManager utilitiesManager, Utilities.SafeDataManager dataManager)
        {
            m_oAPI_Key = api_key;
            m_oUtilitiesManager = utilitiesManager;
            m_DataManager = dataManager;
        }

        public void setAuthToken(string auth_token)
        {
            m_oAuth_Token = auth_token;
        }

        /// <summary>
        /// Parses the token reply and stores the access token, refresh token and an absolute expiry
        /// in local-clock ticks in the data manager; the success flag is set last, so a parse
        /// failure leaves it false.
        /// </summary>
        void GetRefreshTokensCallback(Stream stream)
        {
            m_oUtilitiesManager.DebugLogMessage("BoxRestManager::GetRefreshTokensCallback: Enter");
            try
            {
                if (stream != null)
                {
                    BoxAuthTokenResponse item;
                    DataContractJsonSerializer dataSerializer =
                        new DataContractJsonSerializer(typeof(BoxAuthTokenResponse));
                    item = (BoxAuthTokenResponse)dataSerializer.ReadObject(stream);
                    m_DataManager.BoxNetAccessToken = item.access_token;
                    m_DataManager.BoxNetRefreshToken = item.refresh_token;
                    // expires_in is in seconds: 3600 gives 3600 × 10,000,000 = 36,000,000,000
                    // ticks, one hour past DateTime.Now; the long product cannot overflow for any
                    // int.
                    long expirationOffset = TimeSpan.TicksPerSecond * item.expires_in;
                    m_DataManager.BoxNetAccessTokenExpiration = DateTime.Now.Ticks + expirationOffset;
                    GetRefreshTokenSuccess = true;
                } //end if stream != null
            }
            catch (Exception ex)
            {
                ex.HelpLink = "";
            }

            m_oUtilitiesManager.DebugLogMessage("BoxRestManager::GetRefreshTokensCallback Exit");
        }

        /// <summary>
        /// Posts the refresh grant as a form body without a bearer header, because the client id
        /// and secret travel in the body; for example,
        /// grant_type=refresh_token&amp;refresh_token=R&amp;client_id=K&amp;client_secret=S.
        /// Returns true only if the callback parsed a reply during the blocking HttpPost.
        /// </summary>
        public bool RefreshAuthenticationTokens(string refreshToken, string apiKey, string apiSecret)
        {
            m_oUtilitiesManager.DebugLogMessage("BoxRestManager::GetAuthenticationToken: Enter");

            // Reset first so that a failed request does not return the previous call's success.
            GetRefreshTokenSuccess = false;

            string uri = BOX_API_GET_AUTH_TOKEN;
            string parameters = "grant_type=refresh_token";
            parameters += "&refresh_token=" + refreshToken;
            parameters += "&client_id=" + apiKey;
            parameters += "&client_secret=" + apiSecret;

            try
            {
                HttpPostDelegate callback = new HttpPostDelegate(GetRefreshTokensCallback);
                HttpPost(uri, parameters, "application/x-www-form-urlencoded", false, callback);
            }
            catch (Exception e)
            {
                e.HelpLink = "";
            }
            m_oUtilitiesManager.DebugLogMessage("BoxRestManager::GetAuthenticationToken:  returning: " + GetRefreshTokenSuccess);

            return GetRefreshTokenSuccess;
        }

        /// <summary>
        /// Parses and stores tokens the same way as GetRefreshTokensCallback, but records the
        /// result in GetAuthTokenSuccess for the authorization-code exchange.
        /// </summary>
        void GetAuthTokensCallback(Stream stream)
        {
            m_oUtilitiesManager.DebugLogMessage("BoxRestManager::GetAuthTokensCallback: Enter");
            try
            {
                if (stream != null)
                {
                    BoxAuthTokenResponse item;
                    DataContractJsonSerializer dataSerializer =
                        new DataContractJsonSerializer(typeof(BoxAuthTokenResponse));
                    item = (BoxAuthTokenResponse)dataSerializer.ReadObject(stream);
                    m_DataManager.BoxNetAccessToken = item.access_token;
                    m_DataManager.BoxNetRefreshToken = item.refresh_token;
                    long expirationOffset = TimeSpan.TicksPerSecond * item.expires_in;
                    m_DataManager.BoxNetAccessTokenExpiration = DateTime.Now.Ticks + expirationOffset;
                    GetAuthTokenSuccess = true;
                    m_oUtilitiesManager.DebugLogMessage("BoxRestManager::GetAuthTokensCallback Exit");
                } //end if stream != null
            }
            catch (Exception ex)
            {
                ex.HelpLink = "";
            }
        }

        /// <summary>
        /// Exchanges an authorization code with the authorization_code grant. The callback runs
        /// before HttpPost returns, and the tokens it stores replace any earlier ones in the data
        /// manager.
        /// </summary>
        public bool GetAuthenticationTokens(string authCode, string apiKey, string apiSecret)
        {
            m_oUtilitiesManager.DebugLogMessage("BoxRestManager::GetAuthenticationToken: Enter");

            // Cleared before the request so that only this call's callback can make the method
            // return true.
            GetAuthTokenSuccess = false;

            string uri = BOX_API_GET_AUTH_TOKEN;
            string parameters="grant_type=authorization_code";
            parameters += "&code=" + authCode;
            parameters += "&client_id=" + apiKey;
            parameters += "&client_secret=" + apiSecret;

            try
            {
                HttpPostDelegate callback = new HttpPostDelegate(GetAuthTokensCallback);
                HttpPost(uri, parameters, "application/x-www-form-urlencoded", false, callback);
            }
            catch (Exception e)
            {
                e.HelpLink = "";
            }
            m_oUtilitiesManager.DebugLogMessage("BoxRestManager::GetAuthenticationToken:  returning: " + GetAuthTokenSuccess);

            return GetAuthTokenSuccess;
        }

        public string Logout()
        {
            return null;
        }

        public string GetAccountInfo()
        {
            return null;
        }

        void GetFolderItemsCallback(Stream stream)
        {
            m_oUtilitiesManager.DebugLogMessage("BoxRestManager::GetFolderItemsCallback: Enter");
            try
            {
                if (stream != null)
                {
                    DataContractJsonSerializer dataSerializer =
                        new DataContractJsonSerializer(typeof(BoxFolderItems));
                    GetFolderItemsFolder = (BoxFolderItems)dataSerializer.ReadObject(stream);
                }
            }
            catch (Exception e)
            {
                e.HelpLink = "";
            }
            m_oUtilitiesManager.DebugLogMessage("BoxRestManager::GetFolderItemsCallback: Exit");
        }

        public BoxFolderItems GetFolderItems(string folderID)
        {
            m_oUtilitiesManager.DebugLogMessage("BoxRestManager::GetFolderItems: Enter");
            string request = String.Format(BOX_API_GET_FOLDER_ITEMS, folderID) + "/items";
            GetFolderItemsFolder = null;
            try
            {
                HttpGetDelegate callback = new HttpGetDelegate(GetFolderItemsCallback);
                HttpGetStream(request, callback);
            }
            catch (Exception e)
            {
                e.HelpLink = "";
            }
            m_oUtilitiesManager.DebugLogMessage("BoxRestManager::GetFolderItems:");
            return GetFolderItemsFolder;
        }

        void CreateFolderCallback(Stream stream)
        {
            m_oUtilitiesManager.DebugLogMessage("BoxRestManager::CreateFolderCallback: Enter");
            try
            {
                if (stream != null)
                {
                    DataContractJsonSerializer dataSerializer =
                        new DataContractJsonSerializer(typeof(BoxObjectInfo));
                    m_CreateFolderInfo = (BoxObjectInfo)dataSerializer.ReadObject(stream);
                }
            }
            catch (Exception e)
            {
                e.HelpLink = "";
            }
            m_oUtilitiesManager.DebugLogMessage("BoxRestManager::CreateFolderCallback: Exit");
        }

        /// <summary>
        /// Serializes the request as JSON, for example name Reports under parent 0 gives
        /// {"name":"Reports","parent":{"id":"0"}}, and posts it with the bearer header. Returns the
        /// parsed folder description, or null if nothing was parsed.
        /// </summary>
        public BoxObjectInfo CreateFolder(string name, string parent_id)
        {
            m_oUtilitiesManager.DebugLogMessage("BoxRestManager::CreateFolder: Enter");   string uri=BOX_API_CREATE_FOLDER;
            BoxCreateFolder folder = new BoxCreateFolder();
            m_CreateFolderInfo = null;
            folder.name = name;
            folder.parent = new Parent();
            folder.parent.id = parent_id;
            MemoryStream stream1 = new MemoryStream();
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(BoxCreateFolder));
            ser.WriteObject(stream1, folder);
            // Rewinds the stream before reading; otherwise ReadToEnd starts where WriteObject
            // stopped and yields an empty body.
            stream1.Position = 0;
            StreamReader sr = new StreamReader(stream1);
            string parameters = sr.ReadToEnd();

            try
            {
                HttpPostDelegate callback = new HttpPostDelegate(CreateFolderCallback);
                HttpPost(uri, parameters, "application/json", true, callback);
            }
            catch (Exception e)
            {
                e.HelpLink = "";
            }

            if (m_CreateFolderInfo == null)
            {
                m_oUtilitiesManager.DebugLogMessage("BoxRestManager::DelCreateFolderete: Response = null");
            }
            else
            {
                m_oUtilitiesManager.DebugLogMessage("BoxRestManager::CreateFolder: Created Folder with ID = " + m_CreateFolderInfo.id);
            }
            return m_CreateFolderInfo;
        }

        public bool Delete(String target_id, BoxDeleteType type)
        {
            m_oUtilitiesManager.DebugLogMessage("BoxRestManager::Delete: Enter");
            string type_path = (type == BoxDeleteType.Folder) ? "/folders/" : "/files/";
            string uri = BOX_API_DELETE + type_path + target_id;
            if(type == BoxDeleteType.Folder)
            {
                uri += "?recursive=true";
            }
            bool success = HttpDelete(uri);
            m_oUtilitiesManager.DebugLogMessage("BoxRestManager::Delete: Response = " + success.ToString());
            return success;
        }

        public string GetFileInfo()
        {
            return null;
        }

        /// <summary>
        /// Hands the stream to BoxDownloadFileResponse together with the target path and name;
        /// DownloadFile stores these in fields because the delegate passes only the stream.
        /// </summary>
        void DownloadFileCallback(Stream stream)
        {
            try
            {
                BoxDownloadFileResponse response = new BoxDownloadFileResponse();
                DownloadFileStatusCode = response.ParseResponse(stream, DownloadPath, DownloadFileName);
            }
            catch (Exception ex)
            {
                ex.HelpLink = "";
            }
        }

        /// <summary>
        /// Requests /files/{file_id}/content with the bearer token and returns the code the
        /// callback set, or NotImplemented if the request failed before the callback ran or the
        /// callback threw.
        /// </summary>
        public HttpStatusCode DownloadFile(string file_id, string download_path, string download_filename)
        {
            m_oUtilitiesManager.DebugLogMessage("BoxRestManager::DownloadFile: Enter");
            string uri = "https://api.box.com/2.0/files/" + file_id + "/content";
            DownloadFileStatusCode = HttpStatusCode.NotImplemented;
            DownloadPath = download_path;
            DownloadFileName = download_filename;
            HttpGetDelegate callback = new HttpGetDelegate(DownloadFileCallback);
            HttpGetStream(uri, callback);
            m_oUtilitiesManager.DebugLogMessage("BoxRestManager::DownloadFile: Response = " + DownloadFileStatusCode.ToString());
            return DownloadFileStatusCode;
        }

        /// <summary>
        /// Returns the text after the last dot, in lower case: Report.Final.PDF gives pdf, a name
        /// without a dot such as README comes back whole as readme, a trailing dot gives an empty
        /// string, and a null name returns null from the catch.
        /// </summary>
        public string GetFileExtension(string sFileName)
        {
            try
            {
                char[] separators = new char[] { '.' };
                string[] parts;
                parts = sFileName.Split(separators);
                string sExt = parts[parts.Length - 1];
                return sExt.ToLower();
            }
            catch(Exception ex)
            {
                ex.HelpLink = "";
                return null;
            }
        }

        /// <summary>
        /// Picks a MIME type from the extension. Unknown extensions keep application/octet-stream,
        /// and so does a null extension, because a switch on a null string falls to default. For
        /// example, Notes.TXT gives txt and then text/plain.
        /// </summary>
        HttpFormUpload.FileParameter GetFileParam(byte[] file, string filename)
		{
            string sExtension = null;
			string sContentType = "application/octet-stream";

            sExtension = GetFileExtension(filename);

            switch(sExtension)
            {
                // Files ending in ticket or log are sent as plain text as well.
                case "ticket":
                case "txt":
                case "log":
                    sContentType = "text/plain";
                    break;

                case "doc":
                    sContentType = "application/msword";
                    break;

                case "docx":
                    sContentType = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
                    break;

                case "jpg":
                case "jpeg":
                    sContentType = "image/jpeg";
                    break;

                case "pdf":
                    sContentType = "application/pdf";
                    break;

                case "png":
                    sContentType = "image/png";
                    break;

                case "ppt":
                    sContentType = "application/vnd.ms-powerpoint";
                    break;

                case "pptx":
                    sContentType = "application/vnd.openxmlformats-officedocument.presentationml.presentation";
                    break;

                case "rtf":
                    sContentType = "application/rtf";
                    break;

                case "xls":
                    sContentType = "application/vnd.ms-excel";
                    break;

                case "xlsx":
                    sContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                    break;

                default:
                    break;
            }

            return(new HttpFormUpload.FileParameter(file, filename, sContentType));
		}

        /// <summary>
        /// An empty fileID uploads a new file into parentDirectoryID. A non-empty fileID posts to
        /// that file's content path and sends no parent_id. A null fileID throws at the Length
        /// check, and that exception, like every other one here, reaches the caller.
        /// </summary>
        public void UploadFile(string filePath, string fileName, string parentDirectoryID, string fileID)
        {
            m_oUtilitiesManager.DebugLogMessage("BoxRestManager::UploadFile: Enter");
            m_oUtilitiesManager.DebugLogMessage("BoxRestManager::UploadFile: Uploading: " + filePath);

            try
            {
                string sUrl = null;
                if (fileID.Length > 0)
                {
                    sUrl = String.Format(BOX_API_UPLOAD_FILE, fileID);
                }
                else
                {
                    sUrl = BOX_API_UPLOAD_NEW_FILE;
                }

                // Reads the whole file into memory so it can be placed in the multipart body as
                // one byte array.
                FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                byte[] file = new byte[fs.Length];
                fs.Read(file, 0, file.Length);
                fs.Close();
                Dictionary<string, object> postParams = new Dictionary<string, object>();
                if (fileID.Length <= 0)
                {
                    postParams.Add("parent_id", parentDirectoryID);
                }
		        postParams.Add("file", GetFileParam(file, fileName));

                // The form carries the stored access token. A failed post returns null, the first
                // member access then throws, and the catch below passes it on to the caller.
                using (HttpWebResponse webResponse = ZenviBex.HttpFormUpload.MultipartFormDataPost(sUrl, m_DataManager.BoxNetAccessToken, postParams))
                {
                    using (Stream stream1 = webResponse.GetResponseStream())
                    {
                        if (stream1 != null)
                        {
                            DataContractJsonSerializer dataSerializer = new DataContractJsonSerializer(typeof(BoxFolderItems));
                            BoxFolderItems items = (BoxFolderItems)dataSerializer.ReadObject(stream1);
                        }
                    }
                    webResponse.Close();
                }
            }
            catch (Exception e)
            {
                e.HelpLink = "";
                throw;
            }
            m_oUtilitiesManager.DebugLogMessage("BoxRestManager::UploadFile: Exiting");
        }

        /// <summary>
        /// Returns the trimmed response body, or null on any exception; error status codes count as
        /// exceptions, because GetResponse throws a WebException for them.
        /// </summary>
        public static string HttpGet(string uri)
        {
            m_oUtilitiesManager.DebugLogMessage("BoxRestManager::HttpGet: Enter - Request = " + uri);
            try
            {
                WebRequest req = WebRequest.Create(uri);
                req.Headers.Add("Authorization: Bearer " + m_DataManager.BoxNetAccessToken);
                using (WebResponse resp = req.GetResponse())
                {
                    StreamReader sr = new StreamReader(resp.GetResponseStream());
                    string results = sr.ReadToEnd().Trim();
                    m_oUtilitiesManager.DebugLogMessage("BoxRestManager::HttpGet: Exiting");
                    resp.Close();
                    return results;
                }
            }
            catch (Exception e)
            {
                e.HelpLink = "";
                m_oUtilitiesManager.DebugLogMessage("BoxRestManager::HttpGet: Exception\r\n" + e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Runs the callback inside the using block, so the stream is readable only during the
        /// callback. Exceptions from the request or from the callback are caught here and only
        /// logged, leaving the caller's result field as it was reset.
        /// </summary>
        public void HttpGetStream(string uri, HttpGetDelegate callback)
        {
            m_oUtilitiesManager.DebugLogMessage("BoxRestManager::HttpGetStream: Enter - Request = " + uri);
            try
            {
                WebRequest req = WebRequest.Create(uri);
                req.Headers.Add("Authorization: Bearer " + m_DataManager.BoxNetAccessToken);
                using (WebResponse resp = req.GetResponse())
                {
                    m_oUtilitiesManager.DebugLogMessage("BoxRestManager::HttpGetStream: Exiting");
                    callback(resp.GetResponseStream());
                    resp.Close();
                }
            }
            catch (Exception e)
            {
                e.HelpLink = "";
                m_oUtilitiesManager.DebugLogMessage("BoxRestManager::HttpGetStream: Exiting");
            }
        }

        /// <summary>
        /// Success is true only for 204 No Content, so a 200 reply still returns false. Error codes
        /// make GetResponse throw, and the catch also returns false.
        /// </summary>
        public static bool HttpDelete(string uri)
        {
            m_oUtilitiesManager.DebugLogMessage("BoxRestManager::HttpDelete: Enter - Request = " + uri);
            bool Success = false;
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uri);
                req.Method = "DELETE";
			    req.Headers.Add("Authorization: Bearer " + m_DataManager.BoxNetAccessToken);
                using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                {
                    if (resp.StatusCode == HttpStatusCode.NoContent)
                    {
                        Success = true;
                    }
                    resp.Close();
                    m_oUtilitiesManager.DebugLogMessage("BoxRestManager::HttpDelete: Exiting");
                }
            }
            catch (Exception e)
            {
                e.HelpLink = "";
                m_oUtilitiesManager.DebugLogMessage("BoxRestManager::HttpDelete: Exiting");
            }
            return Success;
        }

        /// <summary>
        /// Sends parameters as a UTF-8 body with the given content type and adds the bearer token
        /// only when asked. The callback reads the reply stream before the response is disposed.
        /// Any exception, from the network or from the callback, is swallowed, so callers judge
        /// success by their own result field.
        /// </summary>
        public static void HttpPost(string uri, string parameters, string contentType, bool addAccessTokenToHeader, HttpPostDelegate callback)
        {
            try
            {
                WebRequest req = WebRequest.Create(uri);
                req.ContentType = contentType;
                req.Method = "POST";
                if (addAccessTokenToHeader)
                {
                    req.Headers.Add("Authorization: Bearer " + m_DataManager.BoxNetAccessToken);
                }
                // ContentLength must be the byte count, not the string length: a body containing
                // one é counts it as one character but two UTF-8 bytes.
                byte[] bytes = Encoding.UTF8.GetBytes(parameters);
                req.ContentLength = bytes.Length;
                using (Stream os = req.GetRequestStream())
                {
                    os.Write(bytes, 0, bytes.Length); //Push it out there
                    // Closing the request stream ends the body before GetResponse waits for the
                    // reply.
                    os.Close();
                    using (WebResponse resp = req.GetResponse())
                    {
                        // If no response object comes back, the method returns without calling the
                        // callback, and the caller's result field keeps its reset value.
                        if (resp == null) return;

                        callback(resp.GetResponseStream());
                        resp.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ex.HelpLink = "";
            }
        }
    }//end class BoxRESTManager
}//end namespace ZenviBex
