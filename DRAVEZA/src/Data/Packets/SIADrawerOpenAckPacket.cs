using System.Collections.Generic;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// An acknowledgement from an SIA controller.
    /// </summary>
    public class SIADrawerOpenAckPacket : FirmwareAckPacket
    {
        public SIADrawerOpenAckPacket(List<byte> data) : base(data)
        {
        }
    }
}
