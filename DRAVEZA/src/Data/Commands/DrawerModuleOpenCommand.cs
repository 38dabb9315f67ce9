using DRAVEZA.Data.Common;
using DRAVEZA.Data.Packets;

namespace DRAVEZA.Data.Commands
{
    /// <summary>
    /// Opens a drawer module drawer.
    /// </summary>
    public class DrawerModuleOpenCommand : Command
    {
        public DrawerModuleOpenCommand(ControllerAddress address, DrawerModuleOpenPacket packet) : base(address, packet)
        {
        }
    }
}
