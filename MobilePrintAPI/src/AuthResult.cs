/*
 * Carries the outcome of an authentication as a data contract: a return token with its creation
 * and expiry times, primary and secondary URLs, and a flag for whether storage is permitted.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

using System;

namespace MobilePrintAPI
{

    [DataContract]
    public class AuthResult
    {
        [DataMember(Name = "PrimaryURL")]
        public string PrimaryURL { get; set; }
        [DataMember(Name = "ReturnToken")]
        public string ReturnToken { get; set; }
        [DataMember(Name = "SecondaryURL")]
        public string SecondaryURL { get; set; }
        [DataMember(Name = "StoragePermitted")]
        public bool StoragePermitted { get; set; }
        [DataMember(Name = "TokenCreationDate")]
        public DateTime TokenCreationDate { get; set; }
        [DataMember(Name = "TokenExpirationDate")]
        public DateTime TokenExpirationDate { get; set; }

    }
}
