using System.Runtime.Serialization;

namespace MobilePrintAPI
{
    /// <summary>
    /// Class co-relating to the JSON response received from cloud service for error result from cloud service.
    /// </summary>
    [DataContract]
    public class ErrorResult
    {
        /// <summary>
        /// TALRIRA Error code from cloud services
        /// </summary>
        [DataMember(Name = "Code")]
        public string Code { get; set; }
        
        /// <summary>
        /// User UI enabled detailed message
        /// </summary>
        [DataMember(Name = "Detail")]
        public string Detail { get; set; }
        
        /// <summary>
        /// Development specific detailed message for API using developers
        /// </summary>
        [DataMember(Name = "DevDetail")]
        public string DevDetail { get; set; }
        
        /// <summary>
        /// TALRIRA Error code received in the cloud service response
        /// </summary>
        [DataMember(Name = "TalriraErrorCode")]
        public string TalriraErrorCode { get; set; }
    }
}
