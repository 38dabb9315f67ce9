using System.Collections.Generic;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// A register value from a drawer module.
    /// </summary>
    public class DrawerModuleRegisterValuePacket : RegisterValuePacket
    {
        public DrawerModuleRegisterValuePacket(List<byte> data) : base(data)
        {
        }
    }
}
