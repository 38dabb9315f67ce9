using System.Collections.Generic;
using DRAVEZA.Data.Common;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// Opens a drawer module drawer: 34 bytes, 0-3 the PC, 4-7 the controller, byte 12 = 0x40, byte 13 the drawer.
    /// </summary>
    public class DrawerModuleOpenPacket : Packet
    {
        public DrawerModuleOpenPacket(List<byte> data) : base(data)
        {
        }

        public DrawerModuleOpenPacket(ControllerAddress address, Constants.SensorDrawerModuleDrawer drawer)
        {
            this.Data = CompleteFrame(NewFrame(34, address), 12, 0x40, (byte)drawer);
        }
    }
}
