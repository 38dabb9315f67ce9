using System.Collections.Generic;
using DRAVEZA.Data.Common;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// Opens an SIA drawer (old style): 31 bytes, 0-3 the PC, 4-7 the controller, byte 12 = 0x40, byte 13 the drawer, byte 17 = 0xD7.
    /// </summary>
    public class SIAOpenPacket : Packet
    {
        public SIAOpenPacket(List<byte> data) : base(data)
        {
        }

        public SIAOpenPacket(ControllerAddress address, Constants.SIADrawer drawer)
        {
            this.Data = CompleteFrame(NewFrame(31, address), 12, 0x40, (byte)drawer, 0, 0, 0, 0xD7);
        }
    }
}
