/*
 * Holds an address, a register and the byte to write, and builds a new register write command with
 * its frame per Create call.
 */
using DRAVEZA.Data.Commands;
using DRAVEZA.Data.Common;
using DRAVEZA.Data.Packets;

namespace DRAVEZA.Data.Creators
{
    /// <summary>
    /// Creates the command that writes a register.
    /// </summary>
    public class RegisterWriteCreator : CommandCreator
    {
        private readonly ControllerAddress address;
        private readonly int register;
        private readonly byte registerValue;

        public RegisterWriteCreator(ControllerAddress address, int register, byte registerValue)
        {
            this.address = address;
            this.register = register;
            this.registerValue = registerValue;
        }

        public override Command Create()
        {
            // Register and value go only into the frame; the command keeps just the address to
            // match the acknowledgement.
            return new RegisterWriteCommand(this.address, new RegisterWritePacket(this.address, this.register, this.registerValue));
        }
    }
}
