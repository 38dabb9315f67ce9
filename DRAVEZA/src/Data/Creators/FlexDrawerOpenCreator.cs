/*
 * Holds a Flex controller address and drawer, and builds a new command with its 34-byte open frame
 * each time Create is called.
 */
using DRAVEZA.Data.Commands;
using DRAVEZA.Data.Common;
using DRAVEZA.Data.Packets;

namespace DRAVEZA.Data.Creators
{
    /// <summary>
    /// Creates the command that opens a Flex drawer.
    /// </summary>
    public class FlexDrawerOpenCreator : CommandCreator
    {
        private readonly ControllerAddress address;
        private readonly Constants.FlexDrawer drawer;

        public FlexDrawerOpenCreator(ControllerAddress address, Constants.FlexDrawer drawer)
        {
            this.address = address;
            this.drawer = drawer;
        }

        public override Command Create()
        {
            // Each call returns a command whose sent and processed lists start empty, so its
            // status is NotStarted.
            return new FlexDrawerOpenCommand(this.address, new FlexDrawerOpenPacket(this.address, this.drawer));
        }
    }
}
