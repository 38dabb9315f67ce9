/*
 * Holds an SIA controller address and drawer, and builds a new-style SIA open command with its
 * frame on each Create call.
 */
using DRAVEZA.Data.Commands;
using DRAVEZA.Data.Common;
using DRAVEZA.Data.Packets;

namespace DRAVEZA.Data.Creators
{
    /// <summary>
    /// Creates the command that opens an SIA drawer (new style).
    /// </summary>
    public class NewSIAOpenCreator : CommandCreator
    {
        private readonly ControllerAddress address;
        private readonly Constants.SIADrawer drawer;

        public NewSIAOpenCreator(ControllerAddress address, Constants.SIADrawer drawer)
        {
            this.address = address;
            this.drawer = drawer;
        }

        public override Command Create()
        {
            // The command completes on an acknowledgement from this same address, compared as a
            // long.
            return new NewSIAOpenCommand(this.address, new NewSIAOpenPacket(this.address, this.drawer));
        }
    }
}
