using System.Collections.Generic;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// A new-style SIA intrusion alert: value 253 in registers 40-49.
    /// </summary>
    public class NewIntrusionAlertPacket : SIARegisterValuePacket
    {
        public NewIntrusionAlertPacket(List<byte> data) : base(data)
        {
        }
    }
}
