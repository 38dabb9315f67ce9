using System.Collections.Generic;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// An acknowledgement from a drawer module.
    /// </summary>
    public class DrawerModuleOpenAckPacket : FirmwareAckPacket
    {
        public DrawerModuleOpenAckPacket(List<byte> data) : base(data)
        {
        }
    }
}
