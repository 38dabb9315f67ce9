using System.Collections.Generic;
using DRAVEZA.Data.Common;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// Reads a register: 21 bytes, 0-3 the PC, 4-7 the controller, byte 16 = 0xC0 for a special
    /// register and 0 otherwise, byte 17 the register.
    /// </summary>
    public class RegisterReadPacket : Packet
    {
        public RegisterReadPacket(List<byte> data) : base(data)
        {
        }

        public RegisterReadPacket(ControllerAddress address, int register, bool specialReg)
        {
            this.Data = CompleteFrame(NewFrame(21, address), 16, (byte)(specialReg ? 0xC0 : 0x00), (byte)register);
        }
    }
}
