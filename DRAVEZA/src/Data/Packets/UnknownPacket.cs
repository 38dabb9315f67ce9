using System.Collections.Generic;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// A frame whose check bytes pass but whose layout is not known.
    /// </summary>
    public class UnknownPacket : Packet
    {
        public UnknownPacket(List<byte> data) : base(data)
        {
        }
    }
}
