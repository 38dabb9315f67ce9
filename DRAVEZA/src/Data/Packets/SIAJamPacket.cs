using System.Collections.Generic;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// A new-style SIA jam alert: value 15 in registers 40-49.
    /// </summary>
    public class SIAJamPacket : SIARegisterValuePacket
    {
        public SIAJamPacket(List<byte> data) : base(data)
        {
        }
    }
}
