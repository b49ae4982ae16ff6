/*
 * Pairs a command kind with a display name; the enum's implicit values are Print = 0 and Register
 * = 1.
 */
using System.Runtime.Serialization;

namespace MobilePrintAPI
{
    [DataContract]
    public class CommandType
    {
        [DataMember]
        public CommandTypeEnum CommandTypeId { get; set; }
        [DataMember]
        public string CommandName { get; set; }
    }

    [DataContract]
    public enum CommandTypeEnum
    {
        [EnumMember]
        Print,
        [EnumMember]
        Register 
    }
}
