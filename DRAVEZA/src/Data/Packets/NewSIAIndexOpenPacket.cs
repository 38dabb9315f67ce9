using System.Collections.Generic;
using DRAVEZA.Data.Common;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// Indexes an SIA drawer to a compartment and opens it (new style): 32 bytes, 0-3 the PC, 4-7
    /// the controller, byte 12 = 0x41, byte 13 the drawer, byte 14 the compartment, byte 15 = 1
    /// with tamper detection, byte 16 = 1 with jam detection, byte 29 = 0x46.
    /// </summary>
    public class NewSIAIndexOpenPacket : Packet
    {
        public NewSIAIndexOpenPacket(List<byte> data) : base(data)
        {
        }

        public NewSIAIndexOpenPacket(ControllerAddress address, Constants.SIADrawer drawer, Constants.SIAPosition position, bool tamperDetect, bool jamDetect)
        {
            List<byte> data = NewFrame(32, address);
            data[29] = 0x46;
            this.Data = CompleteFrame(data, 12, 0x41, (byte)drawer, (byte)position, (byte)(tamperDetect ? 1 : 0), (byte)(jamDetect ? 1 : 0));
        }
    }
}
