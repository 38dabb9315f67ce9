using System.Collections.Generic;
using DRAVEZA.Data.Common;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// Opens an SIA drawer (new style): 32 bytes, 0-3 the PC, 4-7 the controller, byte 12 = 0x41, byte 13 the drawer.
    /// </summary>
    public class NewSIAOpenPacket : Packet
    {
        public NewSIAOpenPacket(List<byte> data) : base(data)
        {
        }

        public NewSIAOpenPacket(ControllerAddress address, Constants.SIADrawer drawer)
        {
            this.Data = CompleteFrame(NewFrame(32, address), 12, 0x41, (byte)drawer);
        }
    }
}
