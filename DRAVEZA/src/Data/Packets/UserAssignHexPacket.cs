namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// A drawer module's user address assignment frame (only read; it carries no fields).
    /// </summary>
    public class UserAssignHexPacket : Packet
    {
        public UserAssignHexPacket()
        {
        }
    }
}
