using System.Collections.Generic;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// A register value from a supply tower.
    /// </summary>
    public class SupplyCabinetRegisterValuePacket : RegisterValuePacket
    {
        public SupplyCabinetRegisterValuePacket(List<byte> data) : base(data)
        {
        }
    }
}
