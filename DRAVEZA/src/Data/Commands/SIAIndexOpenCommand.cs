using DRAVEZA.Data.Common;
using DRAVEZA.Data.Packets;

namespace DRAVEZA.Data.Commands
{
    /// <summary>
    /// Indexes an SIA drawer to a compartment and opens it (old style).
    /// </summary>
    public class SIAIndexOpenCommand : Command
    {
        public SIAIndexOpenCommand(ControllerAddress address, SIAIndexOpenPacket packet) : base(address, packet)
        {
        }
    }
}
