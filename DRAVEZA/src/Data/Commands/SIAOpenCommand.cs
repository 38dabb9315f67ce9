using DRAVEZA.Data.Common;
using DRAVEZA.Data.Packets;

namespace DRAVEZA.Data.Commands
{
    /// <summary>
    /// Opens an SIA drawer (old style).
    /// </summary>
    public class SIAOpenCommand : Command
    {
        public SIAOpenCommand(ControllerAddress address, SIAOpenPacket packet) : base(address, packet)
        {
        }
    }
}
