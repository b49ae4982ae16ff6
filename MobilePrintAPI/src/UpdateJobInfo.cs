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
}
