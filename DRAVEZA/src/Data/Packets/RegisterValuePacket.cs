using System.Collections.Generic;
using DRAVEZA.Data.Common;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// A register value from a controller: bytes 0-3 its address, 11 the register, 12 the value.
    /// A frame that starts with 0xFF moves every field up one byte.
    /// </summary>
    public class RegisterValuePacket : Packet
    {
        public RegisterValuePacket(List<byte> data) : base(data)
        {
            int offset = (this.Data.Count > 0 && this.Data[0] == 0xFF) ? 1 : 0;
            if (this.Data.Count >= offset + 4)
            {
                this.Address = ControllerAddress.FromWire(this.Data, offset);
            }
            if (this.Data.Count > offset + 11)
            {
                this.Register = this.Data[offset + 11];
            }
            if (this.Data.Count > offset + 12)
            {
                this.RegisterValue = this.Data[offset + 12];
            }
        }

        public ControllerAddress Address { get; private set; }

        public byte? Register { get; private set; }

        public byte? RegisterValue { get; private set; }
    }
}
