using System.Collections.Generic;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// A register value from an ELM controller.
    /// </summary>
    public class ELMRegisterValuePacket : RegisterValuePacket
    {
        public ELMRegisterValuePacket(List<byte> data) : base(data)
        {
        }
    }
}
