/*
 * Registration command with no fields of its own; its command type is always Register, which
 * hashes to 1.
 */
using Newtonsoft.Json;

namespace MobilePrintAPI
{
    public class WorkerRegisterCommand : WorkerCommand
    {
        protected override CommandType BaseCommandType
        {
            get { return new CommandType() { CommandName = "Register", CommandTypeId = CommandTypeEnum.Register }; }
        }
    }
}
