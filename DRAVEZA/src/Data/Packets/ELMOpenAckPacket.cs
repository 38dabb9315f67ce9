using System.Collections.Generic;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// An acknowledgement from an ELM controller.
    /// </summary>
    public class ELMOpenAckPacket : FirmwareAckPacket
    {
        public ELMOpenAckPacket(List<byte> data) : base(data)
        {
        }
    }
}
