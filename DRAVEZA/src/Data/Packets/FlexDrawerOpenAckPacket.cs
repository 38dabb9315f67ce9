using System.Collections.Generic;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// An acknowledgement from a Flex controller.
    /// </summary>
    public class FlexDrawerOpenAckPacket : FirmwareAckPacket
    {
        public FlexDrawerOpenAckPacket(List<byte> data) : base(data)
        {
        }
    }
}
