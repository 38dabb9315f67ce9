using System.Collections.Generic;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// An acknowledgement from a supply tower.
    /// </summary>
    public class SupplyCabinetOpenAckPacket : FirmwareAckPacket
    {
        public SupplyCabinetOpenAckPacket(List<byte> data) : base(data)
        {
        }
    }
}
