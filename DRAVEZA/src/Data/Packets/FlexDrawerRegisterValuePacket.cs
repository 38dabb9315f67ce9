using System.Collections.Generic;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// A register value from a Flex controller.
    /// </summary>
    public class FlexDrawerRegisterValuePacket : RegisterValuePacket
    {
        public FlexDrawerRegisterValuePacket(List<byte> data) : base(data)
        {
        }
    }
}
