using System.Collections.Generic;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// An SIA intrusion alert: a register value in registers 20-29.
    /// </summary>
    public class IntrusionAlertPacket : SIARegisterValuePacket
    {
        public IntrusionAlertPacket(List<byte> data) : base(data)
        {
        }
    }
}
