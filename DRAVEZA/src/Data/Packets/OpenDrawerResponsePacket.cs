using System.Collections.Generic;
using DRAVEZA.Data.Common;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// A controller's 25-byte answer to an open: 0-3 its address, byte 12 the sensor state.
    /// </summary>
    public class OpenDrawerResponsePacket : Packet
    {
        public OpenDrawerResponsePacket(List<byte> data) : base(data)
        {
            this.Address = ControllerAddress.FromWire(this.Data, 0);
        }

        public ControllerAddress Address { get; private set; }
    }
}
