/*
 * Sends one Flex drawer open frame; an acknowledgement from the addressed controller completes it.
 */
using DRAVEZA.Data.Common;
using DRAVEZA.Data.Packets;

namespace DRAVEZA.Data.Commands
{
    /// <summary>
    /// Opens a Flex drawer.
    /// </summary>
    public class FlexDrawerOpenCommand : Command
    {
        public FlexDrawerOpenCommand(ControllerAddress address, FlexDrawerOpenPacket packet) : base(address, packet)
        {
        }
    }
}
