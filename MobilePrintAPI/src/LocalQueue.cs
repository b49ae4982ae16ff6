/*
 * Describes a named print queue together with the printing capabilities it supports.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace MobilePrintAPI
{

    [DataContract]
    public class LocalQueue
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public PrintCapabilities PrintCapabilities { get; set; }
    }
}
