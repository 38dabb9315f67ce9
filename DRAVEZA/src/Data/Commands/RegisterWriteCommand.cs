/*
 * Sends one register write frame; a FirmwareAckPacket from the addressed controller, not a
 * register value, completes it.
 */
using DRAVEZA.Data.Common;
using DRAVEZA.Data.Packets;

namespace DRAVEZA.Data.Commands
{
    /// <summary>
    /// Writes one register.
    /// </summary>
    public class RegisterWriteCommand : Command
    {
        public RegisterWriteCommand(ControllerAddress address, RegisterWritePacket packet) : base(address, packet)
        {
        }
    }
}
