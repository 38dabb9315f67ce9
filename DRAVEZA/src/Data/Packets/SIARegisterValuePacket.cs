using System.Collections.Generic;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// A register value from an SIA controller.
    /// </summary>
    public class SIARegisterValuePacket : RegisterValuePacket
    {
        public SIARegisterValuePacket(List<byte> data) : base(data)
        {
        }
    }
}
