/*
 * Reports a command's status together with an error message and error identifier, all kept as
 * plain strings.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace MobilePrintAPI
{
    [DataContract]
    public class CommandStatus
    {
        [DataMember]
        public string Status { get; set; }
        [DataMember]
        public string ErrorMessage { get; set; }
        [DataMember]
        public string ErrorId { get; set; }
    }
}
