using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MobilePrintAPI
{
    /// <summary>
    /// Class co-relating to the JSON response received from cloud service for an authentication response
    /// </summary>
    [DataContract]
    public class AuthResponse
    {
        /// <summary>
        /// Text about the current UI group
        /// </summary>
        [DataMember(Name = "Alert")]
        public string Alert { get; set; }

        /// <summary>
        /// Text about the UI Param
        /// </summary>
        [DataMember(Name = "Description")]
        public string Description { get; set; }

        /// <summary>
        /// Indicates whether this is a step auth?
        /// </summary>
        [DataMember(Name = "IsStep")]
        public bool IsStep { get; set; }

        /// <summary>
        /// Validate password link
        /// </summary>
        [DataMember(Name = "PasswordReset")]
        public AdditionalInfo PasswordReset { get; set; }

        /// <summary>
        /// URL of the user/session cloud services
        /// </summary>
        [DataMember(Name = "ServiceURL")]
        public string ServiceURL { get; set; }

        /// <summary>
        /// Is settings storage permitted?
        /// </summary>
        [DataMember(Name = "StoragePermitted")]
        public bool StoragePermitted { get; set; }

        /// <summary>
        /// Contains support info related links
        /// </summary>
        [DataMember(Name = "SupportInfoRef")]
        public AdditionalInfo SupportInfoRef { get; set; }

        /// <summary>
        /// Token transform/printing ticket service
        /// </summary>
        [DataMember(Name = "TokenTransfromServiceURI")]
        public string TokenTransfromServiceURI { get; set; }

        /// <summary>
        /// List of UI groups received
        /// </summary>
        [DataMember(Name = "UIParamGroups")]
        public List<UIParamGroup> UIParamGroups { get; set; }
    }
}
