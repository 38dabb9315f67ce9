using DRAVEZA.Data.Common;
using DRAVEZA.Data.Packets;

namespace DRAVEZA.Data.Commands
{
    /// <summary>
    /// Indexes an SIA drawer to a compartment and opens it (new style).
    /// </summary>
    public class NewSIAIndexOpenCommand : Command
    {
        public NewSIAIndexOpenCommand(ControllerAddress address, NewSIAIndexOpenPacket packet) : base(address, packet)
        {
        }
    }
}
