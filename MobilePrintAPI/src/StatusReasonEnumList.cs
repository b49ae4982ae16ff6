using System.Runtime.Serialization;

namespace MobilePrintAPI
{
    /// <summary>
    /// Values are numbered explicitly so the numbers stay stable when members are added. Unknown is
    /// -1 so that 0 can mean success. Some names do not match their comments, for example
    /// DceEngineTimeout, so check the number as well as the name.
    /// </summary>
    public enum StatusReasonEnumList
    {
        /// Command status unknown
        [EnumMember]
        Unknown = -1,
        /// Command processed successfully
        [EnumMember]
        JobCompletedSuccessfully = 0,
        /// Command timed out
        [EnumMember]
        JobProcessingExcededAllowedTime = 1,
        /// Invalid document specified for print job
        [EnumMember]
        UnsupportedDocumentFormat = 2,
        /// Referenced document unavailable
        [EnumMember]
        DocumentDeleted = 3,
        /// Server could not generate print stream from document
        [EnumMember]
        DocumentTransformationFailure = 4,
        /// Engine could not be allocated
        [EnumMember]
        LicenseUnavailable = 5,
        /// Print Governance rules prevent print
        [EnumMember]
        PrintGovernanceRuleViolation = 6,
        /// Errors occurred during Job processing
        [EnumMember]
        DceEngineTimeout = 7,
        /// Spool attempt failed
        [EnumMember]
        DocumentSpoolingFailure = 8
    }
}
