using DRAVEZA.Data.Common;
using DRAVEZA.Data.Packets;

namespace DRAVEZA.Data.Commands
{
    /// <summary>
    /// Indexes an SIA drawer to a compartment (old style).
    /// </summary>
    public class SIAIndexCommand : Command
    {
        public SIAIndexCommand(ControllerAddress address, SIAIndexPacket packet) : base(address, packet)
        {
        }
    }
}
