/*
 * Runs a multi-step sign-in against a login service, registers this machine with a home-worker
 * service, and then exchanges print commands, documents and job status with it. The constructor
 * loads saved state from the SafeDataManager: the server address, registration id, registered flag
 * and home-worker URL. StartAuthentication, AuthenticationNextStep and ResetPasswordStep each
 * replace SessionAuthenticationResponse, and AuthenticationLastStep fills
 * SessionAuthenticationResult, which holds the token and service URLs. Register must follow a
 * successful last step, because it reads PrimaryURL, SecondaryURL and ReturnToken. Register
 * chooses m_sHomeWorkerURL, which GetRegistrations, GetCommands, GetDocument, UpdateJob and
 * DeleteRegistration then need. Failures record server error details in SessionErrorResult for
 * GetErrorResult and GetErrorDetails to return.
 */
namespace MobilePrintAPI
{
    using System;
    using System.Configuration;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Security;
    using System.Net.NetworkInformation;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Runtime.Serialization.Json;
    using System.Text;
    using System.Xml.Serialization;
    using Microsoft.Http;
    using Microsoft.Http.Headers;
    using Newtonsoft.Json;
    using Utilities;
    using StringResourceLoader;

    public class MobilePrintClient
    {
        /// <summary>
        /// Two-letter language code that CreateHttpClient sends as AcceptLanguage on every
        /// login-service request; the constructor sets it from the installed UI culture.
        /// </summary>
        private string m_SelectedLanguage;
        /// <summary>
        /// Base URL of the login service used by StartAuthentication; a non-empty argument to
        /// StartAuthentication or a SetServerAddress call replaces it in memory only.
        /// </summary>
        private string m_sServerAddress;
        /// <summary>
        /// True once Register gets a 200 OK; it is mirrored to the SafeDataManager by Register and
        /// DeleteRegistration, while StartAuthentication clears only this in-memory copy.
        /// </summary>
        private bool m_bClientRegistered;
        /// <summary>
        /// Home-worker base URL chosen by Register (or loaded from storage); while it is null, the
        /// registration, command, document and job calls refuse to run.
        /// </summary>
        private string m_sHomeWorkerURL;
        /// <summary>
        /// Device identity sent with Register and used in the registration and command URLs; it
        /// stays Guid.Empty only until the constructor loads or derives it.
        /// </summary>
        private Guid Registration_Id = Guid.Empty;
        /// <summary>
        /// Parameters supplied through SetUIParameters; when non-null they take priority over the
        /// response-derived values in AuthenticationLastStep, and nothing here resets them.
        /// </summary>
        private Dictionary<string, string> m_Parameters;
        private SafeDataManager m_SafeDataManager;
        private UtilitiesManager m_UtilitiesManager;
        private StringLoader m_StringLoader;

        #region Properties
        /// <summary>
        /// ContentTypes.
        /// </summary>
        public class ContentTypes
        {
            /// <summary>
            /// XML.
            /// </summary>
            public const string XML = "application/xml";

            /// <summary>
            /// JSON.
            /// </summary>
            public const string JSON = "application/json";
        }
        #endregion

        #region Language
        /// <summary>
        /// Languages.
        /// </summary>
        public class Languages
        {
            /// <summary>
            /// Constant ENGLISH.
            /// </summary>
            public const string ENGLISH = "en";

            /// <summary>
            /// Constant SPANISH.
            /// </summary>
            public const string SPANISH = "es";

            /// <summary>
            /// Constant FRENCH.
            /// </summary>
            public const string FRENCH = "fr";

            /// <summary>
            /// Constant PORTUGUESE.
            /// </summary>
            public const string PORTUGUESE = "pt";

            /// <summary>
            /// Constant ITALIAN.
            /// </summary>
            public const string ITALIAN = "it";

            /// <summary>
            /// Constant GERMAN.
            /// </summary>
            public const string GERMAN = "de";

            /// <summary>
            /// Constant RUSSIAN.
            /// </summary>
            public const string RUSSIAN = "ru";
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the MobilePrintClient class.
        /// </summary>
        public MobilePrintClient(SafeDataManager safeDataManager, UtilitiesManager utilitiesManager)
        {
            // The validation callback is process-wide static state, so it is added only when none
            // is set: many clients don't stack handlers, and a callback installed elsewhere stays
            // in charge.
            if (ServicePointManager.ServerCertificateValidationCallback == null)
            {
                ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(SSLRemoteCertificateValidationCallback);
            }

            m_UtilitiesManager = utilitiesManager;
            m_SafeDataManager = safeDataManager;
            // Persisted values are read first so that IsRegistered and the home-worker calls work
            // across restarts without registering again.
            m_bClientRegistered = m_SafeDataManager.MobilePrintRegistered;
            m_sHomeWorkerURL = m_SafeDataManager.MobilePrintHomeWorkerURL;

            // Logging has to wait until m_UtilitiesManager is assigned just above.
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::Constructor: Entering");

            m_StringLoader = new StringLoader();

            // A null or empty stored address falls back to the "CommonLoginServiceUrl" app
            // setting, which may itself be null if that key is absent.
            if ((m_SafeDataManager.MobilePrintServerAddress != null) && (m_SafeDataManager.MobilePrintServerAddress.Length > 0))
            {
                m_sServerAddress = m_SafeDataManager.MobilePrintServerAddress;
            }
            else
            {
                m_sServerAddress = ConfigurationManager.AppSettings["CommonLoginServiceUrl"];
            }

            string strRegId = m_SafeDataManager.MobilePrintRegistrationID;

            // A stored id is parsed with the Guid string constructor, so a malformed stored value
            // throws FormatException here.
            if ((strRegId != null) && (strRegId.Length > 0))
            {
                Registration_Id = new Guid(strRegId);
            }
            else
            {
                // generate registration id
                NetworkInterface[] thisDevicesNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                // The id is derived from the hardware address of the first interface in the order
                // GetAllNetworkInterfaces returns them.
                System.Net.NetworkInformation.PhysicalAddress physicalAddress = thisDevicesNetworkInterfaces[0].GetPhysicalAddress();

                using (var md5 = MD5.Create())
                {
                    // MD5 produces exactly 16 bytes, the length Guid(byte[]) requires, so the same
                    // hardware address always maps to the same Guid.
                    var hash = md5.ComputeHash(physicalAddress.GetAddressBytes());
                    Registration_Id = new Guid(hash);
                }
                // Persisting the derived id means later runs take the parse branch and keep the
                // same identity even if interface order changes.
                m_SafeDataManager.MobilePrintRegistrationID = Registration_Id.ToString();
            }


            // InstalledUICulture is the operating system's install language rather than the
            // current thread culture; for example an English install gives "en", which is not
            // checked against the Languages constants.
            var currentCulture = System.Globalization.CultureInfo.InstalledUICulture;
            this.SelectedLanguage = currentCulture.TwoLetterISOLanguageName;

            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::Constructor: Exiting");
        }
        #endregion

        #region Public Interface

        /// <summary>
        /// Fixed to JSON, so the Accept header is always application/json and CreateDataContract
        /// always takes its JSON branch.
        /// </summary>
        private string SelectedContentType
        {
            get
            {
                return ContentTypes.JSON;
            }
        }

        private string SelectedLanguage
        {
            get
            {
                return m_SelectedLanguage;
            }

            set
            {
                this.m_SelectedLanguage = value;
            }
        }

        #region Server Communications

        /// <summary>
        /// Gets the session's authentication response data.
        /// </summary>
        /// <value>
        /// The session's authentication response.
        /// </value>
        private AuthResponse SessionAuthenticationResponse { get; set; }

        /// <summary>
        /// Gets the session's authentication result data.
        /// </summary>
        /// <value>
        /// The session's authentication result.
        /// </value>
        private AuthResult SessionAuthenticationResult { get; set; }

        /// <summary>
        /// Gets the session's error result data.
        /// </summary>
        /// <value>
        /// The session's authentication result.
        /// </value>
        private ErrorResult SessionErrorResult { get; set; }

        /// <summary>
        /// Starts the authentication process.
        /// </summary>
        /// <param name="request">The EmailLookupRequest.</param>
        /// <param name="serverAddress">The server URL.</param>
        /// <returns>
        /// True if another service session is necessary, otherwise false.
        /// </returns>
        public bool StartAuthentication(EmailLookupRequest request, string serverAddress)
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::StartAuthentication: Entering");

            // Both session objects are cleared before the lookup so no earlier sign-in's response
            // or token survives a new start; SessionErrorResult is not cleared.
            this.SessionAuthenticationResponse = null;
            this.SessionAuthenticationResult = null;

            // A non-empty argument replaces the stored server address for this and later calls;
            // null or empty keeps the current one.
            if ((serverAddress != null) && (serverAddress.Length > 0))
            {
                m_sServerAddress = serverAddress;
            }

            // The email is placed in the path after "email=" exactly as given, with no URL
            // escaping applied here.
            var url = string.Format("{0}/EmailLookup/email={1}", m_sServerAddress, request.Email);

            Dictionary<string, string> additionalQueryParameters = new Dictionary<string, string>();

            // Only flags that are true are added, and each value is the bool's ToString text, so
            // it is "True".
            if (request.EnableResetCompanyCode == true)
            {                            
                additionalQueryParameters.Add("enableResetCompanyCode", request.EnableResetCompanyCode.ToString());
            }

            if (request.ResetCompanyCode == true)
            {
                additionalQueryParameters.Add("resetCompanyCode", request.ResetCompanyCode.ToString());
            }

            if (request.EnableNewUser == true)
            {
                additionalQueryParameters.Add("enableNewUser", request.EnableNewUser.ToString());                
            }

            if (request.NewUser == true)
            {                
                additionalQueryParameters.Add("newUser", request.NewUser.ToString());
            }

            // if any of the additional parameters were included then add them to the URL
            if (additionalQueryParameters.Count > 0)
            {
                // Aggregate without a seed needs at least one element, which the Count check
                // guarantees; e.g. EnableNewUser and NewUser set gives
                // "?enableNewUser=True&newUser=True" in insertion order.
                url = url + "?" + additionalQueryParameters.Select(pair => pair.Key + "=" + pair.Value).Aggregate((first, second) => first + "&" + second);
            }

            // Sent as a GET with no body; a status other than 200 stores SessionErrorResult and
            // throws, leaving SessionAuthenticationResponse null.
            AuthResponse response = this.MakeInitialRequest(url, false);

            this.SessionAuthenticationResponse = response;

            // A new sign-in clears the in-memory registered flag, but the stored flag keeps its
            // value until Register or DeleteRegistration writes it.
            m_bClientRegistered = false;

            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::StartAuthentication: Exiting");

            // IsStep tells the caller whether to call AuthenticationNextStep again or to go on to
            // AuthenticationLastStep.
            return response.IsStep;
        }

        /// <summary>
        /// Gets the next step within the authentication process.
        /// </summary>
        /// <returns>
        /// True if another service session is necessary, otherwise false.
        /// </returns>
        public bool AuthenticationNextStep()
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::AuthenticationNextStep: Entering");

            if (this.SessionAuthenticationResponse == null)
            {
                throw new NullReferenceException("SessionAuthenticationResponse");
            }

            // Parameters come from the current response's UI params, so values written with
            // SetUIParameter are what get sent; m_Parameters is not consulted in this step.
            var parameters = this.GetParameters(this.SessionAuthenticationResponse);

            // POSTs the parameters as JSON to the URL the previous response named; if it throws,
            // the old response stays in place because the assignment below is skipped.
            var response = this.MakeStepRequest(this.SessionAuthenticationResponse.ServiceURL, parameters);

            this.SessionAuthenticationResponse = response;

            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::AuthenticationNextStep: Exiting");

            return response.IsStep;
        }

        public bool ResetPasswordStep(string URLToResetPassword)
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::ResetPasswordStep: Entering");

            if (this.SessionAuthenticationResponse == null)
            {
                throw new NullReferenceException("SessionAuthenticationResponse");
            }

            // Pass an empty set of parameters for a forgot password request
            Dictionary<string, string> resetPasswordUIParms = new Dictionary<string, string>();

            // Sent as a GET, so the empty dictionary is serialised but never sent; the URL is
            // expected to come from GetResetPasswordURL on the current response.
            var response = this.MakeStepRequest(URLToResetPassword, resetPasswordUIParms, false);

            this.SessionAuthenticationResponse = response;

            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::ResetPasswordStep: Exiting");

            return response.IsStep;
        }


        /// <summary>
        /// Called to make the last step in the authentication sequence.
        /// </summary>
        public void AuthenticationLastStep()
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::AuthenticationLastStep: Entering");

            if (this.SessionAuthenticationResponse == null)
            {
                throw new NullReferenceException("SessionAuthenticationResponse");
            }

            Dictionary<string, string> parameters = null;

            // Caller-supplied parameters take priority, and SetUIParameter edits are ignored when
            // m_Parameters is set.
            if (m_Parameters != null)
            {
                parameters = m_Parameters;
            }
            else
            {
                parameters = this.GetParameters(this.SessionAuthenticationResponse);
            }

            // The final POST yields an AuthResult with token and service URLs;
            // SessionAuthenticationResponse is left as it was.
            var response = this.MakeFinalRequest(this.SessionAuthenticationResponse.ServiceURL, parameters);

            this.SessionAuthenticationResult = response;

            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::AuthenticationLastStep: Exiting");
        }

        /// <summary>
        /// Gets the server address.
        /// </summary>
        /// <returns>The address.</returns>
        public string GetServerAddress()
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetServerAddress: Returning => {0}", m_sServerAddress);

            return m_sServerAddress;
        }

        /// <summary>
        /// Sets the server address.
        /// </summary>
        /// <param name="server">The address.</param>
        public void SetServerAddress(String server)
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::SetServerAddress: Setting => {0}", server);

            // The new address is held in memory only and is not written back to the
            // SafeDataManager.
            m_sServerAddress = server;
        }

        /// <summary>
        /// Gets the current Authentication response title.
        /// </summary>
        /// <value>
        /// The Authentication response title.
        /// </value>
        public string GetTitle()
        {
            if (this.SessionAuthenticationResponse == null)
            {
                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetTitle: NullReferenceException");

                throw new NullReferenceException("SessionAuthenticationResponse");
            }

            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetTitle: Returning => {0}", this.SessionAuthenticationResponse.Description);

            // The title comes from the response-level Description, while GetDescription reads the
            // first parameter group's Description.
            return this.SessionAuthenticationResponse.Description;
        }

        /// <summary>
        /// Gets the current Authentication response description.
        /// </summary>
        /// <value>
        /// The Authentication response description.
        /// </value>
        public string GetDescription()
        {
            if (this.SessionAuthenticationResponse == null)
            {
                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetDescription: NullReferenceException");

                throw new NullReferenceException("SessionAuthenticationResponse");
            }

            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetDescription: Returning => {0}", this.SessionAuthenticationResponse.UIParamGroups[0].Description);

            // Reads group zero, so a response with no parameter groups fails here instead of
            // returning null.
            return this.SessionAuthenticationResponse.UIParamGroups[0].Description;
        }

        /// <summary>
        /// SessionErrorResult is filled by a failed Make*Request, by Register and by a 401 in
        /// GetCommands; until one of those runs, this throws.
        /// </summary>
        public ErrorResult GetErrorResult()
        {
            if (SessionErrorResult == null)
            {
                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetErrorDetails: NullReferenceException");

                throw new NullReferenceException("SessionErrorResult");
            }

            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetErrorDetails: Returning => {0}", SessionErrorResult.Detail);

            return this.SessionErrorResult;
        }

        /// <summary>
        /// Same source as GetErrorResult, returning only the Detail text, for example the
        /// unsupported-service message that Register sets.
        /// </summary>
        public string GetErrorDetails()
        {
            if (this.SessionErrorResult == null)
            {
                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetErrorDetails: NullReferenceException");

                throw new NullReferenceException("SessionErrorResult");
            }

            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetErrorDetails: Returning => {0}", SessionErrorResult.Detail);

            return this.SessionErrorResult.Detail;
        }

        /// <summary>
        /// Throws instead of returning false when no response has been received yet.
        /// </summary>
        public bool GetStoragePermitted()
        {
            if (this.SessionAuthenticationResponse == null)
            {
                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetStoragePermitted: NullReferenceException");

                throw new NullReferenceException("SessionAuthenticationResponse");
            }

            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetStoragePermitted: Returning => {0}", SessionAuthenticationResponse.StoragePermitted);

            return this.SessionAuthenticationResponse.StoragePermitted;
        }

        /// <summary>
        /// Gets the value indicating if another step is required within the Authentication session.
        /// </summary>
        /// <value>
        /// The value indicating if another step is required within the Authentication session.
        /// </value>
        public bool GetIsStep()
        {
            // Reports the IsStep flag of the most recent response, the same value the step methods
            // returned.
            if (this.SessionAuthenticationResponse == null)
            {
                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetIsStep: NullReferenceException");

                throw new NullReferenceException("SessionAuthenticationResponse");
            }

            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetIsStep: Returning => {0}", this.SessionAuthenticationResponse.IsStep);

            return this.SessionAuthenticationResponse.IsStep;
        }

        /// <summary>
        /// Gets the number of UI parameters from the Authentication response.
        /// </summary>
        /// <value>
        /// The number of ResponseParameters in the Authentication response.
        /// </value>
        public int GetNumUIParameters()
        {
            if (this.SessionAuthenticationResponse == null)
            {
                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetNumUIParameters: NullReferenceException");

                throw new NullReferenceException("SessionAuthenticationResponse");
            }

            // The count spans all groups; e.g. groups holding 2 and 3 params give 5, the size of
            // the flat index space used by GetUIParameter and SetUIParameter.
            int count = 0;

            // there can be multiple param groups - add up the number of params from all the groups
            for (int i = 0; i < this.SessionAuthenticationResponse.UIParamGroups.Count; ++i)
            {
                count += this.SessionAuthenticationResponse.UIParamGroups[i].UIParams.Count;
            }

            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetNumUIParameters: Returning => {0}", count);

            return count;
        }

        /// <summary>
        /// Only available after AuthenticationLastStep or SetSessionAuthResultStr has filled
        /// SessionAuthenticationResult.
        /// </summary>
        public DateTime GetTokenExpirationDate()
        {
            if (this.SessionAuthenticationResult == null)
            {
                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetTokenExpirationDate: NullReferenceException");

                throw new NullReferenceException("SessionAuthenticationResult");
            }

            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetTokenExpirationDate: Returning => {0}", this.SessionAuthenticationResult.TokenExpirationDate);

            return this.SessionAuthenticationResult.TokenExpirationDate;
        }

        /// <summary>
        /// Gets the current Authentication dictionary of response parameters.
        /// </summary>
        /// <value>
        /// The UI parameters.
        /// </value>
        public Dictionary<string, string> GetUIParameters()
        {
            if (this.SessionAuthenticationResponse == null)
            {
                throw new NullReferenceException("SessionAuthenticationResponse");
            }

            // Builds a new dictionary on each call from the response, ignoring any set by
            // SetUIParameters; changing it does not change the response.
            return this.GetParameters(this.SessionAuthenticationResponse);
        }

        /// <summary>
        /// Sets the current Authentication dictionary of response parameters.
        /// </summary>
        /// <param name="parameters">The UI parameters dictionary object.</param>
        public void SetUIParameters(Dictionary<string, string> parameters)
        {
            // The dictionary is kept by reference, so later caller changes are seen by
            // AuthenticationLastStep; passing null returns to response-derived values.
            m_Parameters = parameters;
        }

        /// <summary>
        /// Gets the UI parameter at a specific index in the Authentication response.
        /// </summary>
        /// <param name="index">The index value of the UI parameter.</param>
        /// <returns>
        /// A UI parameter within the Authentication response.
        /// </returns>
        public UIParam GetUIParameter(int index)
        {
            if (this.SessionAuthenticationResponse == null)
            {
                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetUIParameter: NullReferenceException");

                throw new NullReferenceException("SessionAuthenticationResponse");
            }

            // Checks the flat index against the total across all groups before walking them.
            if (index < 0 || index >= this.GetNumUIParameters())
            {
                throw new ArgumentOutOfRangeException("index");
            }

            // need to count how many params there are in each Param Group to figure out
            // how to index into the group to get the param
            int groupCount = 0;
            // Walks groups, subtracting each group's size until the index fits; e.g. sizes 2 and 3
            // with index 3: 3 > 1 so index becomes 1 in group 1, and 1 > 2 is false, so group 1
            // param 1 is used.
            while (index > (this.SessionAuthenticationResponse.UIParamGroups[groupCount].UIParams.Count-1))
            {
                // subtract how many parms were in this group
                index -= this.SessionAuthenticationResponse.UIParamGroups[groupCount].UIParams.Count;

                // go to the next group
                ++groupCount;
                
                // UIParameter doesn't exist
                if (this.SessionAuthenticationResponse.UIParamGroups[groupCount] == null)               
                {                    
                    return null;
                }
            }
            
            // Returns a copy, so editing the returned object changes nothing in the session; the
            // caller must pass it back through SetUIParameter.
            UIParam uiParam = new UIParam();            
            uiParam.Description = this.SessionAuthenticationResponse.UIParamGroups[groupCount].UIParams[index].Description;
            uiParam.DictionaryName = this.SessionAuthenticationResponse.UIParamGroups[groupCount].UIParams[index].DictionaryName;
            uiParam.DictionaryValue = this.SessionAuthenticationResponse.UIParamGroups[groupCount].UIParams[index].DictionaryValue;
            uiParam.IsRequired = this.SessionAuthenticationResponse.UIParamGroups[groupCount].UIParams[index].IsRequired;
            uiParam.IsSecure = this.SessionAuthenticationResponse.UIParamGroups[groupCount].UIParams[index].IsSecure;
            uiParam.IsVisible = this.SessionAuthenticationResponse.UIParamGroups[groupCount].UIParams[index].IsVisible;
            uiParam.KeyboardType = this.SessionAuthenticationResponse.UIParamGroups[groupCount].UIParams[index].KeyboardType;
            uiParam.Label = this.SessionAuthenticationResponse.UIParamGroups[groupCount].UIParams[index].Label;
            uiParam.PlaceHolder = this.SessionAuthenticationResponse.UIParamGroups[groupCount].UIParams[index].PlaceHolder;

            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetUIParameter: Returning Description = {0}", uiParam.Description);
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetUIParameter: Returning DictionaryName = {0}", uiParam.DictionaryName);
            // Secure values are masked with asterisks in the log, while the returned object still
            // carries the real value.
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetUIParameter: Returning DictionaryValue = {0}", uiParam.IsSecure ? "********" : uiParam.DictionaryValue);
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetUIParameter: Returning IsRequired = {0}", uiParam.IsRequired);
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetUIParameter: Returning IsSecure = {0}", uiParam.IsSecure);
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetUIParameter: Returning IsSecure = {0}", uiParam.IsSecure);
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetUIParameter: Returning IsVisible = {0}", uiParam.IsVisible);
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetUIParameter: Returning KeyboardType = {0}", uiParam.KeyboardType);
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetUIParameter: Returning Label = {0}", uiParam.Label);
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetUIParameter: Returning PlaceHolder = {0}", uiParam.PlaceHolder);

            return uiParam;
        }

        /// <summary>
        /// Sets the UI parameter at a specific index in the Authentication response.
        /// </summary>
        /// <param name="index">The index value of the UI parameter.</param>
        /// <param name="uiParam">The UI parameter.</param>
        public void SetUIParameter(UIParam uiParam, int index)
        {
            if (this.SessionAuthenticationResponse == null)
            {
                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::SetUIParameter: NullReferenceException");

                throw new NullReferenceException("SessionAuthenticationResponse");
            }

            // The same secure masking as GetUIParameter applies to the logged DictionaryValue.
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::SetUIParameter: Setting Description = {0}", uiParam.Description);
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::SetUIParameter: Setting DictionaryName = {0}", uiParam.DictionaryName);
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::SetUIParameter: Setting DictionaryValue = {0}", uiParam.IsSecure ? "********" : uiParam.DictionaryValue);
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::SetUIParameter: Setting IsRequired = {0}", uiParam.IsRequired);
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::SetUIParameter: Setting IsSecure = {0}", uiParam.IsSecure);
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::SetUIParameter: Setting IsSecure = {0}", uiParam.IsSecure);
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::SetUIParameter: Setting IsVisible = {0}", uiParam.IsVisible);
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::SetUIParameter: Setting KeyboardType = {0}", uiParam.KeyboardType);
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::SetUIParameter: Setting Label = {0}", uiParam.Label);
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::SetUIParameter: Setting PlaceHolder = {0}", uiParam.PlaceHolder);

            // need to count how many params there are in each Param Group to figure out
            // how to index into the group to get the param
            int groupCount = 0;
            // Maps the flat index to a group and position in the same way as GetUIParameter, but
            // without its range check first.
            while (index > (this.SessionAuthenticationResponse.UIParamGroups[groupCount].UIParams.Count -1))
            {
                // subtract how many parms were in this group
                index -= this.SessionAuthenticationResponse.UIParamGroups[groupCount].UIParams.Count;

                // go to the next group
                ++groupCount;

                // UIParameter doesn't exist                
                if (this.SessionAuthenticationResponse.UIParamGroups[groupCount] == null)
                {                    
                    return;
                }    
            }
            
            // can only set the dictionary value - ignore all the other param settings that are sent in - they are read only
            if (this.SessionAuthenticationResponse.UIParamGroups[groupCount].UIParams[index].DictionaryName.Equals(uiParam.DictionaryName))
            {
                this.SessionAuthenticationResponse.UIParamGroups[groupCount].UIParams[index].DictionaryValue = uiParam.DictionaryValue;
            }            
        }

        public string GetResetPasswordPrompt()
        {
            if (this.SessionAuthenticationResponse == null)
            {
                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetResetPasswordPrompt: NullReferenceException");

                throw new NullReferenceException("SessionAuthenticationResponse");
            }            

            // It is ok for this to return null
            if(this.SessionAuthenticationResponse.PasswordReset != null)
            {
                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetResetPasswordPrompt: Returning => {0}", SessionAuthenticationResponse.PasswordReset.Label);

                return this.SessionAuthenticationResponse.PasswordReset.Label;                               
            }
            
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetResetPasswordPrompt: Returning => null");

            return null;                       
        }

        /// <summary>
        /// Returns the URL that ResetPasswordStep expects, or null when the response offers no
        /// reset.
        /// </summary>
        public string GetResetPasswordURL()
        {
            if (this.SessionAuthenticationResponse == null)
            {
                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetResetPasswordURL: NullReferenceException");

                throw new NullReferenceException("SessionAuthenticationResponse");
            }

            // It is ok for this to return null
            if (this.SessionAuthenticationResponse.PasswordReset != null)
            {
                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetResetPasswordURL: Returning => {0}", SessionAuthenticationResponse.PasswordReset.URL);

                return this.SessionAuthenticationResponse.PasswordReset.URL;
            }
            
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetResetPasswordURL: Returning => null");

            return null;
        }

        /// <summary>
        /// Returns the response's Alert text, or null when the server sent none.
        /// </summary>
        public string GetAlertMessage()
        {
            if (this.SessionAuthenticationResponse == null)
            {
                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetAlertMessage: NullReferenceException");

                throw new NullReferenceException("SessionAuthenticationResponse");
            }

            // It is ok for this to return null
            if (this.SessionAuthenticationResponse.Alert != null)
            {
                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetAlertMessage: Returning => {0}", SessionAuthenticationResponse.Alert);

                return this.SessionAuthenticationResponse.Alert;
            }
            
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetAlertMessage: Returning => null");

            return null;
        }

        /// <summary>
        /// Holds the JSON data contract.
        /// </summary>
        /// <param name="response">The HTTP response data.</param>
        /// <returns>
        /// The JSON data contract.
        /// </returns>
        private AuthResponse GetJsonResponse(HttpResponseMessage response)
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetJsonResponse: Entering");

            var jsonSerializer = new DataContractJsonSerializer(typeof(AuthResponse));
            // The body is read as a string and re-encoded as UTF-8 into a stream because
            // DataContractJsonSerializer reads from streams; malformed JSON throws a
            // SerializationException.
            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(response.Content.ReadAsString()));
            AuthResponse authResponse = (AuthResponse)jsonSerializer.ReadObject(stream);

            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetJsonResponse: Exiting");

            return authResponse;
        }

        /// <summary>
        /// Holds the JSON data contract.
        /// </summary>
        /// <param name="response">The HTTP response data.</param>
        /// <returns>
        /// The JSON data contract.
        /// </returns>
        private AuthResult GetJsonResult(HttpResponseMessage response)
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetJsonResult: Entering");

            // Same decoding as GetJsonResponse, but into the AuthResult shape returned by the
            // final step.
            var jsonSerializer = new DataContractJsonSerializer(typeof(AuthResult));
            
            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(response.Content.ReadAsString()));
            AuthResult authResult = (AuthResult)jsonSerializer.ReadObject(stream);

            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetJsonResult: Exiting");

            return authResult;
        }
        /// <summary>
        /// Holds the JSON data contract.
        /// </summary>
        /// <param name="response">The HTTP response data.</param>
        /// <returns>
        /// The JSON data contract.
        /// </returns>
        private ErrorResult GetJsonErrorResult(HttpResponseMessage response)
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetJsonErrorResult: Entering");

            // Decodes a non-200 body from the Microsoft.Http client used by the Make*Request
            // methods and Register.
            var jsonSerializer = new DataContractJsonSerializer(typeof(ErrorResult));
            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(response.Content.ReadAsString()));
            ErrorResult errorResult = (ErrorResult)jsonSerializer.ReadObject(stream);

            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetJsonErrorResult: Exiting");

            return errorResult;
        }

        /// <summary>
        /// Overload for System.Net responses, reading the body through the WebRequestHelper helper
        /// instead.
        /// </summary>
        private ErrorResult GetJsonErrorResult(WebResponse response)
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetJsonErrorResult: Entering");

            var jsonSerializer = new DataContractJsonSerializer(typeof(ErrorResult));
            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(WebRequestHelper.GetContentAsString(response)));
            ErrorResult errorResult = (ErrorResult)jsonSerializer.ReadObject(stream);

            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetJsonErrorResult: Exiting");

            return errorResult;
        }
#endregion

        /// <summary>
        /// Gets the parameters from the service response data contract.
        /// </summary>
        /// <param name="response">The service response data contract.</param>
        /// <returns>
        /// A dictionary of name-value pairs.
        /// </returns>
        private Dictionary<string, string> GetParameters(AuthResponse response)
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetParameters: Entering");

            if (response == null)
            {
                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetParameters: NullReferenceException");

                throw new ArgumentNullException("response");
            }

            // Flattens all groups in order into one list, so parameter order follows group order.
            var parameters = response.UIParamGroups.SelectMany(u => u.UIParams).ToList();
            var dict = new Dictionary<string, string>();

            foreach (var param in parameters)
            {
                // Duplicate names keep the first value; e.g. two params named "pin" with "1" and
                // "2" give pin=1. A null DictionaryName makes ContainsKey throw.
                if (!dict.ContainsKey(param.DictionaryName))
                {
                    dict.Add(param.DictionaryName, param.DictionaryValue);
                }
            }

            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetParameters: Exiting");

            return dict;
        }


#region Server Communications

        /// <summary>
        /// Performs the initial service request.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="post">Flag to indicate a POST request (else a GET request).</param>
        /// <param name="additionalHeaders">Additional http headers to be added to the request.</param>
        /// <returns>
        /// The service response data contract.
        /// </returns>
        private AuthResponse MakeInitialRequest(string url, bool post = true, Dictionary<string, string> additionalHeaders = null)
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::MakeInitialRequest: Entering");

            // A single-space JSON body is built for the POST case only; StartAuthentication calls
            // this with post false, so a GET is sent and the body is unused.
            var content = HttpContent.Create(@" ", Encoding.UTF8, this.SelectedContentType);            

            var httpClient = this.CreateHttpClient();
            // Each request gets a new client, so headers added here apply to that request alone.
            httpClient.DefaultHeaders.Add("Accept", this.SelectedContentType);

            if (additionalHeaders != null)
            {
                foreach (var header in additionalHeaders)
                {
                    httpClient.DefaultHeaders.Add(header.Key, header.Value);
                }
            }
 
            // The using block disposes the response after the body has been read or the error
            // recorded.
            using (var response = post ? httpClient.Post(url, content.ContentType, content) : httpClient.Get(url))
            {
                var requestText = httpClient.RequestAsString;
                var responseText = httpClient.ResponseAsString;

                AuthResponse retVal = null;

                // Only 200 counts as success; any other status, including other 2xx codes, takes
                // the error path.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    m_UtilitiesManager.DebugLogMessage("MobilePrintClient::MakeInitialRequest: Exiting");

                    retVal = this.GetJsonResponse(response);

                }
                else
                {
                    m_UtilitiesManager.DebugLogMessage("MobilePrintClient::MakeInitialRequest: Exception HttpStatusCode");

                    // The error body is parsed before throwing, so callers catch the generic
                    // Exception and then read details through GetErrorResult; a non-JSON error
                    // body throws a SerializationException instead and leaves the previous
                    // SessionErrorResult.
                    this.SessionErrorResult = GetJsonErrorResult(response);

                    throw new Exception("Invalid HttpStatusCode");
                }


                return retVal;
            }
        }

        /// <summary>
        /// Gets the service response from the next server step.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="parameter">The service parameters.</param>
        /// <param name="post">Flag to indicate a POST request (else a GET request).</param>
        /// <param name="additionalHeaders">Additional http headers to be added to the request.</param>
        /// <returns>
        /// The service response data contract.
        /// </returns>
        private AuthResponse MakeStepRequest(string url, Dictionary<string, string> parameter, bool post = true, Dictionary<string, string> additionalHeaders = null)
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::MakeStepRequest: Entering");
           
            // The parameter dictionary becomes a JSON body through the CreateJsonDataContract
            // extension, because SelectedContentType is JSON.
            var content = this.CreateDataContract<Dictionary<string, string>>(parameter);

            var httpClient = this.CreateHttpClient();
            httpClient.DefaultHeaders.Add("Accept", this.SelectedContentType);

            if (additionalHeaders != null)
            {
                foreach (var header in additionalHeaders)
                {
                    httpClient.DefaultHeaders.Add(header.Key, header.Value);
                }
            }

            using (var response = post ? httpClient.Post(url, content.ContentType, content) : httpClient.Get(url))
            {
                var requestText = httpClient.RequestAsString;
                var responseText = httpClient.ResponseAsString;

                AuthResponse retVal = null;

                // Same success and error handling as MakeInitialRequest, giving the next step's
                // AuthResponse.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    m_UtilitiesManager.DebugLogMessage("MobilePrintClient::MakeStepRequest: Exiting");

                    retVal = this.GetJsonResponse(response);

                }
                else
                {
                    m_UtilitiesManager.DebugLogMessage("MobilePrintClient::MakeStepRequest: Exception HttpStatusCode");

                    this.SessionErrorResult = GetJsonErrorResult(response);

                    throw new Exception("Invalid HttpStatusCode");
                }


                return retVal;
            }
        }

        /// <summary>
        /// Gets the final server response.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="parameter">The service parameters.</param>
        /// <param name="post">Flag to indicate a POST request (else a GET request).</param>
        /// <param name="additionalHeaders">Additional http headers to be added to the request.</param>
        /// <returns>
        /// The service response data contract.
        /// </returns>
        private AuthResult MakeFinalRequest(string url, Dictionary<string, string> parameter, bool post = true, Dictionary<string, string> additionalHeaders = null)
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::MakeFinalRequest: Entering");

            // Builds the same JSON body as a step request; the difference is in how the reply is
            // decoded.
            var content = this.CreateDataContract<Dictionary<string, string>>(parameter);

            var httpClient = this.CreateHttpClient();
            httpClient.DefaultHeaders.Add("Accept", this.SelectedContentType);

            if (additionalHeaders != null)
            {
                foreach (var header in additionalHeaders)
                {
                    httpClient.DefaultHeaders.Add(header.Key, header.Value);
                }
            }

            using (var response = post ? httpClient.Post(url, content.ContentType, content) : httpClient.Get(url))
            {
                var requestText = httpClient.RequestAsString;
                var responseText = httpClient.ResponseAsString;

                AuthResult retVal = null;

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    m_UtilitiesManager.DebugLogMessage("MobilePrintClient::MakeFinalRequest: Exiting");

                    // The final reply is decoded as AuthResult, which carries the token, its
                    // expiry and the primary and secondary URLs.
                    retVal = this.GetJsonResult(response);

                }
                else
                {
                    m_UtilitiesManager.DebugLogMessage("MobilePrintClient::MakeFinalRequest: Exception HttpStatusCode");

                    // As in the other requests, the error body is recorded before the generic
                    // exception is thrown.
                    this.SessionErrorResult = GetJsonErrorResult(response);

                    throw new Exception("Invalid HttpStatusCode");
                }


                return retVal;
            }
        }


        /// <summary>
        /// Creates a data contract.
        /// </summary>
        /// <typeparam name="TParameter">The type of data contract.</typeparam>
        /// <param name="parameter">The data contract parameter.</param>
        /// <returns></returns>
        private HttpContent CreateDataContract<TParameter>(TParameter parameter)
        {            
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::CreateDataContract: Entering");

            // With SelectedContentType fixed to JSON this branch always returns; the non-JSON path
            // is reached only if that property changes.
            if (this.SelectedContentType == ContentTypes.JSON)
            {
                return parameter.CreateJsonDataContract<TParameter>(typeof(TParameter));
            }
            return parameter.CreateDataContract<TParameter>(typeof(TParameter));
        }

        /// <summary>
        /// Creates an http client.
        /// </summary>
        /// <returns></returns>
        private CustomHttpClient CreateHttpClient()
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::CreateHttpClient: Entering");

            // ApplicationId is read from the "ApplicationId" app setting on every call, and
            // AcceptLanguage carries the selected language.
            return new CustomHttpClient()
            {
                ApplicationId = ConfigurationManager.AppSettings["ApplicationId"],
                AcceptLanguage = this.SelectedLanguage,
            };
        }

#endregion
        /// <summary>
        /// Registers client  This must be called after AuthenticationLastStep has successfully returned.
        /// </summary>
        /// <returns></returns>
        public HttpStatusCode Register(Registration registration)
        {
            // Stays BadRequest only if every attempt throws; otherwise the last response's status
            // is returned.
            HttpStatusCode retVal = HttpStatusCode.BadRequest;

            // The caller's RegistrationId and HostName are overwritten with this device's id and
            // machine name.
            registration.RegistrationId = Registration_Id;
            registration.HostName = Environment.MachineName;

            // guess if the token indicates a Passbook or ENS server
            string Url = String.Format("{0}homeworker/registrations", SessionAuthenticationResult.PrimaryURL);

            bool tryAltService = false;

            m_bClientRegistered = false;

            // At most two attempts: primary first, then secondary. E.g. primary 404 sets
            // tryAltService, switches to the secondary URL and loops; a second 404 records the
            // unsupported message, clears the flag and returns NotFound.
            do
            {
                string content = JsonConvert.SerializeObject(registration);
                
                var httpContent = HttpContent.Create(content);
                
                var httpClient = CreateHttpClient();
                // The token is sent as the whole Authorization value, with no scheme prefix added
                // here.
                httpClient.DefaultHeaders.Add("Authorization", SessionAuthenticationResult.ReturnToken);
                try
                {   
                    // The charset is stated in the content type because the body is JSON text from
                    // JsonConvert.
                    using (HttpResponseMessage response = httpClient.Post(Url, "application/json; charset=UTF-8", httpContent))
                    {
                        var requestText = httpClient.RequestAsString;
                        var responseText = httpClient.ResponseAsString;

                        // if the HTTP resource not found then its not a passbook so 
                        // try the other solution by swapping the URL
                        if (response.StatusCode == HttpStatusCode.NotFound)
                        {
                            // A 404 on the retry means neither service had the endpoint, so the
                            // localised unsupported message replaces any earlier detail.
                            if (tryAltService)
                            {
                                if (this.SessionErrorResult == null)
                                {
                                    this.SessionErrorResult = new ErrorResult();
                                }

                                // last chance so report the service as unsupported
                                this.SessionErrorResult.Detail = m_StringLoader.GetString("IDS_CW_MOBILE_PRINT_UNSUPPORTED_ERROR_MSG");
                                tryAltService = false;
                            }
                            else
                            {
                                tryAltService = true;
                            }
                        }
                        else if (response.StatusCode != HttpStatusCode.OK)
                        {
                            // First non-404 failure sets the flag to retry on the secondary; a
                            // failure on that retry clears it and ends the loop.
                            tryAltService = !tryAltService; // flip flop this flag
                            SessionErrorResult = GetJsonErrorResult(response);
                        }
                        else if (response.StatusCode == HttpStatusCode.OK)
                        {
                            // set the server URL to the selected one
                            // Without a secondary URL the retry went to the primary one.
                            if (tryAltService && !String.IsNullOrEmpty(SessionAuthenticationResult.SecondaryURL))
                            {
                                m_sHomeWorkerURL = SessionAuthenticationResult.SecondaryURL;
                            }
                            else
                            {
                                m_sHomeWorkerURL = SessionAuthenticationResult.PrimaryURL;
                            }

                            tryAltService = false;
                            // The chosen URL and registered flag are persisted so the home-worker
                            // calls work in later runs without registering again.
                            m_SafeDataManager.MobilePrintHomeWorkerURL = m_sHomeWorkerURL;
                            m_bClientRegistered = true;
                            m_SafeDataManager.MobilePrintRegistered = m_bClientRegistered;
                        }

                        // check if we need to try the alternate service or not
                        if (tryAltService)
                        {
                            // The URL is switched only when a secondary exists; without one the
                            // loop ends after this first failed attempt.
                            if ((SessionAuthenticationResult.SecondaryURL != null) && (SessionAuthenticationResult.SecondaryURL.Length > 0))
                            {
                                Url = String.Format("{0}homeworker/registrations", SessionAuthenticationResult.SecondaryURL);
                            }
                            else
                            {
                                // if the secondary URL was empty then stop trying
                                tryAltService = false;
                            }
                        }
                        
                        // Each pass overwrites the result, so the status of the final attempt is
                        // the one returned.
                        retVal = response.StatusCode;
                    }
                }
                catch (Exception)
                {
                    // Any exception on the retry ends the loop with the unsupported message and
                    // returns the status of an earlier pass, or BadRequest if none completed.
                    if (tryAltService)
                    {
                        if (this.SessionErrorResult == null)
                        {
                            this.SessionErrorResult = new ErrorResult();
                        }

                        // last chance so report the service as unsupported
                        SessionErrorResult.Detail = m_StringLoader.GetString("IDS_CW_MOBILE_PRINT_UNSUPPORTED_ERROR_MSG");
                        tryAltService = false;
                    }
                    else
                    {
                        // On a first exception the loop retries the secondary URL when one exists,
                        // otherwise the same primary URL once more.
                        if ((SessionAuthenticationResult.SecondaryURL != null) && (SessionAuthenticationResult.SecondaryURL.Length > 0))
                        {
                            Url = String.Format("{0}homeworker/registrations", SessionAuthenticationResult.SecondaryURL);
                        }

                        tryAltService = true;
                    }                   
                }

            } while (tryAltService);

            return retVal;           
        }

        /// <summary>
        /// Gets a list of the registered devices.
        /// 
        /// This method calls the Registrations API Get method.
        /// </summary>
        /// <returns>
        /// A list of Registration objects.
        /// </returns>
        public List<Registration> GetRegistrations()
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetRegistrations: Entering");

            // Needs both the token and a home-worker URL; the exception names
            // SessionAuthenticationResult even when only the URL is missing.
            if (this.SessionAuthenticationResult == null || m_sHomeWorkerURL == null)
            {
                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetRegistrations: ArgumentNullException");

                throw new ArgumentNullException("SessionAuthenticationResult");
            }

            // Unlike Register, a "/" is inserted after the home-worker URL here.
            var request = (HttpWebRequest)WebRequest.Create(String.Format("{0}/homeworker/registrations", m_sHomeWorkerURL));
            
            try
            {                
                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetRegistrations: Exiting");               
                // The GetAs extension sends the token and deserialises the reply into a
                // registration list; the log line is written before the call, whatever its
                // outcome.
                return request.GetAs<List<Registration>>(SessionAuthenticationResult.ReturnToken);
            }
            catch (WebException wex)
            {
                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetRegistrations: ApplicationException");

                // The error body from a WebException becomes the message of an
                // ApplicationException, so callers get the server's JSON as text.
                var jsonResponse = wex.Response.GetContentAsString();
                throw new ApplicationException(jsonResponse);
            }
        }

        /// <summary>
        /// Deletes (unregisters) the registration.
        /// 
        /// This method calls the Registrations API Delete method using the registration id.
        /// </summary>
        /// <returns></returns>
        public HttpStatusCode DeleteRegistration()
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::DeleteRegistration: Entering");

            // Returns Unauthorized instead of throwing when there is no session or home-worker
            // URL.
            if (this.SessionAuthenticationResult == null || m_sHomeWorkerURL == null)
            {
                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::DeleteRegistration: Exiting => HttpStatusCode.Unauthorized");

                return System.Net.HttpStatusCode.Unauthorized;
            }

            // Deletes by this device's Registration_Id, so only this machine's registration is
            // removed.
            var request = (HttpWebRequest)WebRequest.Create(String.Format("{0}/homeworker/registrations/{1}", m_sHomeWorkerURL, Registration_Id));

            try
            {
                using (var response = request.Delete(SessionAuthenticationResult.ReturnToken))
                {
                    // Only a 200 clears the registered flag and blanks the stored home-worker URL;
                    // m_sHomeWorkerURL keeps its value in memory.
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        m_bClientRegistered = false;
                        m_SafeDataManager.MobilePrintRegistered = m_bClientRegistered;
                        m_SafeDataManager.MobilePrintHomeWorkerURL = "";
                    }

                    m_UtilitiesManager.DebugLogMessage("MobilePrintClient::DeleteRegistration: Exiting");

                    return response.StatusCode;
                }
            }
            catch (WebException wex)
            {
                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::DeleteRegistration: ApplicationException");

                var jsonResponse = wex.Response.GetContentAsString();
                throw new ApplicationException(jsonResponse);
            }
            
        }

        /// <summary>
        /// Gets a list of the commands.
        /// 
        /// This method calls the Commands API Get method using the registration id.
        /// </summary>
        /// <returns>
        /// A list of Command objects.
        /// </returns>
        public List<WorkerPrintCommand> GetCommands()
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetCommands: Entering");

            if (this.SessionAuthenticationResult == null || m_sHomeWorkerURL == null)
            {
                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetCommands: ArgumentNullException");

                throw new ArgumentNullException("SessionAuthenticationResult");
            }

            // Commands are listed per registration, so this relies on the same id that Register
            // sent.
            var request = (HttpWebRequest)WebRequest.Create(String.Format("{0}/homeworker/registrations/{1}/commands", m_sHomeWorkerURL, Registration_Id));

            
            try
            {                
                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetCommands: Exiting");

                return request.GetAs<List<WorkerPrintCommand>>(SessionAuthenticationResult.ReturnToken);
            }
            catch (WebException wex)
            {
                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetCommands: ApplicationException");

                // Cleared first so GetErrorResult reflects only this failure; anything other than
                // a 401 leaves it null, and GetErrorResult then throws.
                SessionErrorResult = null;

                if (wex.Status == WebExceptionStatus.ProtocolError)
                {
                    HttpWebResponse response = wex.Response as HttpWebResponse;
                    if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // A 401 is recorded with Code "401" and Detail "Unauthorized", letting
                        // callers tell an expired token apart from other failures.
                        SessionErrorResult = new ErrorResult();
                        SessionErrorResult.Code = ((int)response.StatusCode).ToString();
                        SessionErrorResult.Detail = response.StatusCode.ToString();
                    }
                }

                // The message points callers to GetErrorResult because the status details are kept
                // in SessionErrorResult rather than in the exception.
                throw new ApplicationException("WebException:  Call GetErrorResult() for more information ");
            }

        }

        /// <summary>
        /// Gets the document.
        /// 
        /// This method calls the Documents API Get method using the command id.
        /// </summary>
        /// <param name="commandId">The command id.</param>
        /// <returns>
        /// The downloaded document data.
        /// </returns>
        public byte[] GetDocument(Guid commandId)
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetDocument: Entering");

            if (this.SessionAuthenticationResult == null || m_sHomeWorkerURL == null)
            {
                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetDocument: ArgumentNullException");

                throw new ArgumentNullException("SessionAuthenticationResult");
            }

            try
            {
                // WebClient downloads the whole body into memory as bytes, using the same token as
                // the Authorization header.
                WebClient w = new WebClient();
                w.Headers.Add("Authorization", SessionAuthenticationResult.ReturnToken);

                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetDocument: Exiting");

                // The Guid is formatted with its default hyphenated form in the document URL.
                return w.DownloadData(String.Format("{0}/homeworker/documents/data/{1}", m_sHomeWorkerURL, commandId));

            }
            catch (WebException wex)
            {
                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetDocument: ApplicationException");

                var jsonResponse = wex.Response.GetContentAsString();
                throw new ApplicationException(jsonResponse);
            }

        }

        public HttpStatusCode UpdateJob(UpdateJobInfo info)
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::UpdateJob: Entering");

            // A null info is rejected too, though the exception still names
            // SessionAuthenticationResult.
            if (this.SessionAuthenticationResult == null || m_sHomeWorkerURL == null || info == null)
            {
                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::UpdateJob: ArgumentNullException");

                throw new ArgumentNullException("SessionAuthenticationResult");
            }
                       
            // assume its a Passbook server and build up the request..            
            string url = String.Format("{0}/homeworker/updatejobstatus", m_sHomeWorkerURL);
                                   
            var req = (HttpWebRequest)WebRequest.Create(url);

            try
            {
                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::UpdateJob: Posting to: {0}, \r\n\tCommandId = {1}\r\n\tReason = {2}, Status = {3}, \r\n\tMessage = {4}", url, info.CommandId, info.Reason, info.Status, info.Message);

                // The PostAsJsonSync extension sends info as JSON with the token, and the returned
                // status is passed back to the caller.
                using (var response = req.PostAsJsonSync(SessionAuthenticationResult.ReturnToken, info))
                {
                    m_UtilitiesManager.DebugLogMessage("MobilePrintClient::UpdateJob: Exiting");

                    return response.StatusCode;
                }
            }
            catch (WebException wex)
            {
                // The full exception text is logged before the server's error body is turned into
                // an ApplicationException.
                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::UpdateJob: ApplicationException: {0}", wex.ToString());

                var jsonResponse = wex.Response.GetContentAsString();
                throw new ApplicationException(jsonResponse);
            }            
        }

        public string GetSessionAuthResponseStr()
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetSessionAuthResponseStr: Entering");

            if (this.SessionAuthenticationResponse == null)
            {
                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetSessionAuthResponseStr: ArgumentNullException");

                throw new ArgumentNullException("SessionAuthenticationResponse");
            }
            
            // Serialises the current response to XML using its runtime type, so a caller can save
            // the session and later restore it with SetSessionAuthResponseStr.
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(SessionAuthenticationResponse.GetType());

            using (StringWriter sw = new StringWriter())
            {
                serializer.Serialize(sw, SessionAuthenticationResponse);

                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetSessionAuthResponseStr: Exiting");

                return sw.ToString();
            }
        }

        public void SetSessionAuthResponseStr(string sessionResponse)
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::SetSessionAuthResponseStr: Entering");

            // Restores a response saved by GetSessionAuthResponseStr; a null string fails in
            // StringReader and invalid XML throws InvalidOperationException.
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(AuthResponse));

            using (TextReader reader = new StringReader(sessionResponse))
            {

                this.SessionAuthenticationResponse = (AuthResponse)serializer.Deserialize(reader);
            }

            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::SetSessionAuthResponseStr: Exiting");
        }

        public string GetSessionAuthResultStr()
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetSessionAuthResultStr: Entering");

            if (this.SessionAuthenticationResult == null)
            {
                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetSessionAuthResultStr: ArgumentNullException");

                throw new ArgumentNullException("SessionAuthenticationResult");
            }

            // Saves the token-bearing AuthResult as XML for SetSessionAuthResultStr to restore,
            // which lets a new instance skip signing in again.
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(SessionAuthenticationResult.GetType());

            using (StringWriter sw = new StringWriter())
            {
                serializer.Serialize(sw, SessionAuthenticationResult);

                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::GetSessionAuthResultStr: Exiting");

                return sw.ToString();
            }
        }

        public void SetSessionAuthResultStr(string sessionResult)
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::SetSessionAuthResultStr: Entering");

            // Restoring the result is enough for the home-worker calls once a home-worker URL is
            // also known.
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(AuthResult));

            using (TextReader reader = new StringReader(sessionResult))
            {
                this.SessionAuthenticationResult = (AuthResult)serializer.Deserialize(reader);
            }

            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::SetSessionAuthResultStr: Exiting");
        }

        public bool IsRegistered()
        {
            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::IsRegistered: Returning => {0}", m_bClientRegistered);

            // Reflects the in-memory flag, which comes from storage at construction and is updated
            // by StartAuthentication, Register and DeleteRegistration.
            return m_bClientRegistered;
        }

        public bool IsAuthenticated()
        {
            if (this.SessionAuthenticationResult == null)
            {
                m_UtilitiesManager.DebugLogMessage("MobilePrintClient::IsAuthenticated: Returning => false");

                return false;
            }

            DateTime dateTimeToken = this.SessionAuthenticationResult.TokenExpirationDate;

            // Compares local now with the stored expiry without any Kind conversion; the token
            // counts as expired from the exact expiry instant on, e.g. now 10:00 against expiry
            // 10:00 returns false.
            DateTime dateTimeNow = System.DateTime.Now;
            bool isExpired = (dateTimeNow.CompareTo(dateTimeToken) >= 0);

            m_UtilitiesManager.DebugLogMessage("MobilePrintClient::IsAuthenticated: Returning => {0}", !isExpired);

            return (isExpired == false);
        }

#endregion

#region SSL Certificate Validation
        /// <summary>
        /// SSLs the remote certificate validation callback.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="cert">The cert.</param>
        /// <param name="chain">The chain.</param>
        /// <param name="sslError">The SSL error.</param>
        /// <returns></returns>
        static bool SSLRemoteCertificateValidationCallback(Object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors sslError)
        {
            // Accepts a server certificate only when there are no policy errors, so a name
            // mismatch or untrusted chain rejects the connection.
            return sslError == SslPolicyErrors.None;
        }
#endregion
    }
}
