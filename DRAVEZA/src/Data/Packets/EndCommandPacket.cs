using System.Collections.Generic;
using DRAVEZA.Data.Common;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// Ends a command to a controller: 16 bytes, 0-3 the PC, 4-7 the controller, byte 10 = 3,
    /// byte 12 = 0x20. No controller acknowledges it, so a built one counts as acknowledged and is
    /// complete once its echo is back.
    /// </summary>
    public class EndCommandPacket : Packet
    {
        public EndCommandPacket(List<byte> data) : base(data)
        {
        }

        public EndCommandPacket(ControllerAddress address)
        {
            List<byte> data = NewFrame(16, address);
            data[10] = 3;
            this.Data = CompleteFrame(data, 12, 0x20);
            this.AckReceived = true;
        }
    }
}
