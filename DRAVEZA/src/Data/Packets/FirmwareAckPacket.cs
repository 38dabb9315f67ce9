using System.Collections.Generic;
using DRAVEZA.Data.Common;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// An acknowledgement from a controller to the PC: 16 bytes, 0-3 the controller's address,
    /// byte 10 = 3, byte 11 = 1 when it asks to be acknowledged in turn, byte 12 the panel byte.
    /// </summary>
    public class FirmwareAckPacket : Packet
    {
        public FirmwareAckPacket(List<byte> data) : base(data)
        {
            if (this.Data.Count >= 4)
            {
                this.Address = ControllerAddress.FromWire(this.Data, 0);
            }
        }

        public ControllerAddress Address { get; private set; }

        public bool WantsAcknowledged
        {
            get { return this.Data.Count > 11 && this.Data[11] == 1; }
        }
    }
}
