using System.Collections.Generic;
using DRAVEZA.Data.Common;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// Locks a supply tower's doors: 25 bytes, 0-3 the PC, 4-9 zero, so that the first ten bytes
    /// add up to 1, and 10-13 the tower's address.
    /// </summary>
    public class EndTransactionPacket : Packet
    {
        public EndTransactionPacket(List<byte> data) : base(data)
        {
        }

        public EndTransactionPacket(ControllerAddress tower)
        {
            List<byte> data = new List<byte>(new byte[23]);
            data[0] = 1;
            this.Data = CompleteFrame(data, 10, tower.ToWire());
        }
    }
}
