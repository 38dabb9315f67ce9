using System.Collections.Generic;
using DRAVEZA.Data.Common;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// Indexes an SIA drawer to a compartment (old style): 31 bytes, 0-3 the PC, 4-7 the controller, byte 12 = 0x40, byte 13 the drawer, byte 14 the compartment, byte 17 = 0xD3.
    /// </summary>
    public class SIAIndexPacket : Packet
    {
        public SIAIndexPacket(List<byte> data) : base(data)
        {
        }

        public SIAIndexPacket(ControllerAddress address, Constants.SIADrawer drawer, Constants.SIAPosition position)
        {
            this.Data = CompleteFrame(NewFrame(31, address), 12, 0x40, (byte)drawer, (byte)position, 0, 0, 0xD3);
        }
    }
}
