using DRAVEZA.Data.Common;
using DRAVEZA.Data.Packets;

namespace DRAVEZA.Data.Commands
{
    /// <summary>
    /// Opens a supply tower door.
    /// </summary>
    public class SupplyCabinetOpenCommand : Command
    {
        public SupplyCabinetOpenCommand(ControllerAddress address, SupplyCabinetOpenPacket packet) : base(address, packet)
        {
        }
    }
}
