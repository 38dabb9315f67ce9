using System.Collections.Generic;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// A new command frame on the line (only read).
    /// </summary>
    public class NewCommandPacket : Packet
    {
        public NewCommandPacket(List<byte> data) : base(data)
        {
        }
    }
}
