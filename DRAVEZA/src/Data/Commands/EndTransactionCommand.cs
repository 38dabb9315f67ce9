using DRAVEZA.Data.Common;
using DRAVEZA.Data.Packets;

namespace DRAVEZA.Data.Commands
{
    /// <summary>
    /// Locks a supply tower's doors; the tower it names acknowledges it.
    /// </summary>
    public class EndTransactionCommand : Command
    {
        public EndTransactionCommand(ControllerAddress address, EndTransactionPacket packet) : base(address, packet)
        {
        }
    }
}
