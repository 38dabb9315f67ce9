using DRAVEZA.Data.Common;
using DRAVEZA.Data.Packets;

namespace DRAVEZA.Data.Commands
{
    /// <summary>
    /// Opens a non-sensor drawer module drawer.
    /// </summary>
    public class NonSensorDrawerModuleOpenCommand : Command
    {
        public NonSensorDrawerModuleOpenCommand(ControllerAddress address, NonSensorDrawerModuleOpenPacket packet) : base(address, packet)
        {
        }
    }
}
