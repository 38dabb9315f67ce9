using System.Collections.Generic;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// A register value from a non-sensor drawer module.
    /// </summary>
    public class NonSensorDrawerModuleRegisterValuePacket : RegisterValuePacket
    {
        public NonSensorDrawerModuleRegisterValuePacket(List<byte> data) : base(data)
        {
        }
    }
}
