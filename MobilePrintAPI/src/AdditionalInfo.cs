using System.Runtime.Serialization;



namespace MobilePrintAPI
{
    /// <summary>
    /// Class co-relating to additional info nodes received from cloud service
    /// </summary>
    [DataContract]
    public class AdditionalInfo
    {
        /// <summary>
        /// Additional params label
        /// </summary>
        [DataMember(Name = "Label")]
        public string Label { get; set; }

        /// <summary>
        /// URL of the additional param
        /// </summary>
        [DataMember(Name = "URL")]
        public string URL { get; set; }
    }
}
