using System;
using System.Runtime.Serialization;

namespace MobilePrintAPI
{
    /// <summary>
    /// Class co-relating to JSON object received from cloud service for update job info.
    /// </summary>
    [DataContract]
    public class UpdateJobInfo
    {
        /// <summary>
        /// Command ID received from cloud service in response to query job passed to cloud service via PollJobCommandCompleted event
        /// </summary>
        [DataMember]
        public Guid CommandId { get; set; }

        /// <summary>
        /// Status of the updated job. Refer to the 'StatusEnumList' enum.
        /// </summary>
        [DataMember]
        public StatusEnumList Status { get; set; }

        /// <summary>
        /// Reason for updating the job. Refer to the 'StatusReasonEnumList' enum.
        /// </summary>
        [DataMember]
        public StatusReasonEnumList Reason { get; set; }

        /// <summary>
        /// Any additional message to be passed to the cloud services along with the status reason code.
        /// </summary>
        [DataMember]
        public string Message { get; set; }
    }

    /// <summary>
    /// Enumerated types to be passed in 'status' parameter while constructing update job info json.
    /// </summary>
    public enum StatusEnumList
    {
        /// <summary>
        /// Print job successfully submitted to Print Device/Flowz system
        /// </summary>
        Created,

        /// <summary>
        /// Print job has been accepted by the printer.
        /// </summary>
        Processing,

        /// <summary>
        /// Print job has completed but some error has happened.
        /// </summary>
        Error,

        /// <summary>
        /// Print job has successfully completed.
        /// </summary>
        Success
    }

    /// <summary>
    /// Enumerated types to be passed into 'reason' parameter while constructing update job info json.
    /// </summary>
    public enum StatusReasonEnumList
    {
        /// <summary>
        /// This reason code is used when the device does not support the file format and it would not be possible to print this file by any means
        /// </summary>
        MobilePrintClientError_DeviceDoesNotSupportFileFormat,

        /// <summary>
        /// This reason code is used when 'CancelRequest' was received from the cloud service.
        /// </summary>
        MobilePrintClientError_RequestCanceled,

        /// <summary>
        /// This reason code is applicable for OxpD driver based devices when the user is not authorized to print on the printer
        /// </summary>
        MobilePrintClientError_NotAuthorized,

        /// <summary>
        /// Error
        /// </summary>
        MobilePrintClientError_UnknownError,

        /// <summary>
        /// This reason code is applicable for OxpD driver based devices when the device holds the jobs in unknown state
        /// </summary>
        MobilePrintClientError_UnknownJobState,
        
        /// <summary>
        /// Print job accepted by the print device
        /// </summary>
        MobilePrintClientInfo_JobPrinted
    }
}
