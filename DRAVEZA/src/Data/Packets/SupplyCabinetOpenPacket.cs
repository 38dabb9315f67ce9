using System.Collections.Generic;
using DRAVEZA.Data.Common;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// Opens a supply tower door: 49 bytes, 0-3 the PC, 4-7 the tower, byte 12 = 0x40, byte 13 the door.
    /// </summary>
    public class SupplyCabinetOpenPacket : Packet
    {
        public SupplyCabinetOpenPacket(List<byte> data) : base(data)
        {
        }

        public SupplyCabinetOpenPacket(ControllerAddress address, Constants.SupplyCabinetTower door)
        {
            this.Data = CompleteFrame(NewFrame(49, address), 12, 0x40, (byte)door);
        }
    }
}
