using System.Collections.Generic;
using DRAVEZA.Data.Common;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// Opens a non-sensor drawer module drawer: 34 bytes, 0-3 the PC, 4-7 the controller, byte 12 = 0x40, byte 13 the drawer.
    /// </summary>
    public class NonSensorDrawerModuleOpenPacket : Packet
    {
        public NonSensorDrawerModuleOpenPacket(List<byte> data) : base(data)
        {
        }

        public NonSensorDrawerModuleOpenPacket(ControllerAddress address, Constants.NonSensorDrawerModuleDrawer drawer)
        {
            this.Data = CompleteFrame(NewFrame(34, address), 12, 0x40, (byte)drawer);
        }
    }
}
