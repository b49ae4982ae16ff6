/*
 * Print command carrying a display name, print options, target queue name and MIME type, with its
 * command type fixed to Print.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace MobilePrintAPI
{
    [DataContract]
    public class WorkerPrintCommand : WorkerCommand
    {
        [DataMember]
        public string DisplayName { get; set; }
        [DataMember]
        public string PrintOptions { get; set; }
        [DataMember]
        public string QueueName { get; set; }
        [DataMember]
        public string MimeType { get; set; }

        [DataMember]
        protected override CommandType BaseCommandType
        {
            // A fresh instance is built on each read, so no CommandType object is shared between
            // reads.
            get { return new CommandType() { CommandName = "Print", CommandTypeId = CommandTypeEnum.Print }; }
        }
    }
}
