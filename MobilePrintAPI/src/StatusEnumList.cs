/*
 * Lists the status values, numbered implicitly from Created = 0 to Pending = 8; EnumMember makes
 * each one serialize under its own name.
 */
using System.Runtime.Serialization;

namespace MobilePrintAPI
{
    public enum StatusEnumList
    {
        [EnumMember]
        Created,
        [EnumMember]
        Processing,
        [EnumMember]
        Success,
        [EnumMember]
        Failed,
        [EnumMember]
        Online,
        [EnumMember]
        Offline,
        [EnumMember]
        ConfirmationRequired,
        [EnumMember]
        Ignored,
        [EnumMember]
        Pending
    }
}
