/*
 * Holds an address, register and special flag, building a new register read command and frame on
 * each Create call.
 */
using DRAVEZA.Data.Commands;
using DRAVEZA.Data.Common;
using DRAVEZA.Data.Packets;

namespace DRAVEZA.Data.Creators
{
    /// <summary>
    /// Creates the command that reads a register, ordinary or special.
    /// </summary>
    public class RegisterReadCreator : CommandCreator
    {
        private readonly ControllerAddress address;
        private readonly int register;
        private readonly bool specialReg;

        public RegisterReadCreator(ControllerAddress address, int register, bool specialReg)
        {
            this.address = address;
            this.register = register;
            this.specialReg = specialReg;
        }

        public override Command Create()
        {
            // The register also goes to the command, which matches the reply's Register against
            // it; the flag only shapes the frame.
            return new RegisterReadCommand(this.address, this.register, new RegisterReadPacket(this.address, this.register, this.specialReg));
        }
    }
}
