using System.Collections.Generic;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// An acknowledgement from a non-sensor drawer module.
    /// </summary>
    public class NonSensorDrawerModuleOpenAckPacket : FirmwareAckPacket
    {
        public NonSensorDrawerModuleOpenAckPacket(List<byte> data) : base(data)
        {
        }
    }
}
