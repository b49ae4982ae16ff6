/*
 * Holds three on/off feature flags for a queue: color, plex and stapling support.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace MobilePrintAPI
{

    [DataContract]
    public class PrintCapabilities
    {
        [DataMember]
        public bool Color { get; set; }
        [DataMember]
        public bool Plex { get; set; }
        [DataMember]
        public bool Stapling { get; set; }
    }
}
