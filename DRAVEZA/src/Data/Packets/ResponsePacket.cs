using System.Collections.Generic;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// The PC's answer to a controller's own frame; it waits for no acknowledgement.
    /// </summary>
    public class ResponsePacket : Packet
    {
        public ResponsePacket(List<byte> data) : base(data)
        {
            this.IsResponse = true;
        }
    }
}
