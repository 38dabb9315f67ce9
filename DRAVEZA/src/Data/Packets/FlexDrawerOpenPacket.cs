using System.Collections.Generic;
using DRAVEZA.Data.Common;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// Opens a Flex drawer: 34 bytes, 0-3 the PC, 4-7 the controller, byte 12 = 0x40, byte 13 the drawer.
    /// </summary>
    public class FlexDrawerOpenPacket : Packet
    {
        public FlexDrawerOpenPacket(List<byte> data) : base(data)
        {
        }

        public FlexDrawerOpenPacket(ControllerAddress address, Constants.FlexDrawer drawer)
        {
            this.Data = CompleteFrame(NewFrame(34, address), 12, 0x40, (byte)drawer);
        }
    }
}
