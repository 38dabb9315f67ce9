using System.Collections.Generic;
using DRAVEZA.Data.Common;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// Opens an ELM position: 46 bytes, 0-3 the PC, 4-7 the controller, byte 12 = 0x40, byte 13 the position.
    /// </summary>
    public class ELMOpenPacket : Packet
    {
        public ELMOpenPacket(List<byte> data) : base(data)
        {
        }

        public ELMOpenPacket(ControllerAddress address, Constants.ELM position)
        {
            this.Data = CompleteFrame(NewFrame(46, address), 12, 0x40, (byte)position);
        }
    }
}
