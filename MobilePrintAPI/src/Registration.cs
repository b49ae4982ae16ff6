/*
 * Serializable data contract for a registration: its name, host, local queues, registration and
 * site identifiers, and supported MIME types. Members use their property names as serialized names
 * because no Name is given.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MobilePrintAPI
{
    [DataContract]
    public class Registration
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string HostName { get; set; }

        [DataMember]
        public List<LocalQueue> Queues { get; set; }

        [DataMember]
        public Guid RegistrationId { get; set; }

        [DataMember]
        public Guid SiteId { get; set; }

        [DataMember]
        public List<string> SupportedMimeTypes { get; set; }
    }
}
