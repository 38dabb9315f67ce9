using System.Collections.Generic;
using DRAVEZA.Data.Common;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// Writes a register: 21 bytes, 0-3 the PC, 4-7 the controller, byte 16 = 0xE0, byte 17 the
    /// register, byte 18 the value.
    /// </summary>
    public class RegisterWritePacket : Packet
    {
        public RegisterWritePacket(List<byte> data) : base(data)
        {
        }

        public RegisterWritePacket(ControllerAddress address, int register, byte registerValue)
        {
            this.Data = CompleteFrame(NewFrame(21, address), 16, 0xE0, (byte)register, registerValue);
        }
    }
}
