using DRAVEZA.Data.Common;
using DRAVEZA.Data.Packets;

namespace DRAVEZA.Data.Commands
{
    /// <summary>
    /// Opens an SIA drawer (new style).
    /// </summary>
    public class NewSIAOpenCommand : Command
    {
        public NewSIAOpenCommand(ControllerAddress address, NewSIAOpenPacket packet) : base(address, packet)
        {
        }
    }
}
