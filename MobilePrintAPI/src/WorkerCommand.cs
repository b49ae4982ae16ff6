/*
 * Base for worker commands: each subclass supplies its fixed command type, and equality and
 * hashing depend on that type alone, not on the command or registration ids.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
using System;

namespace MobilePrintAPI
{
    [DataContract]
    public abstract class WorkerCommand
    {
        private CommandType _commandType;
        [DataMember]
        public Guid CommandId { get; set; }
        [DataMember]
        public Guid RegistrationId { get; set; }
        [DataMember]
        public CommandType CommandType
        {
            get
            {
                return BaseCommandType; 
            }
            set
            {
                _commandType = value;
            }
        }

        protected abstract CommandType BaseCommandType { get; }

        public override bool Equals(Object obj)
        {
            WorkerCommand other = obj as WorkerCommand;
            if (other == null)
            {
                return false;
            }
            // Two print commands with different CommandIds compare equal here, because only the
            // command kind is compared.
            return BaseCommandType.CommandTypeId == other.BaseCommandType.CommandTypeId;
        }

        public override int GetHashCode()
        {
            // Print hashes to 0 and Register to 1, which keeps the hash consistent with Equals.
            return (int) BaseCommandType.CommandTypeId;
        }
    }
}
