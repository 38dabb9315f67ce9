/*
 * Holds an SIA controller address and drawer, and builds a new old-style SIA open command with its
 * frame on each Create call.
 */
using DRAVEZA.Data.Commands;
using DRAVEZA.Data.Common;
using DRAVEZA.Data.Packets;

namespace DRAVEZA.Data.Creators
{
    /// <summary>
    /// Creates the command that opens an SIA drawer (old style).
    /// </summary>
    public class SIAOpenCreator : CommandCreator
    {
        private readonly ControllerAddress address;
        private readonly Constants.SIADrawer drawer;

        public SIAOpenCreator(ControllerAddress address, Constants.SIADrawer drawer)
        {
            this.address = address;
            this.drawer = drawer;
        }

        public override Command Create()
        {
            // Acknowledgements are matched against this same address, by its ToLong value.
            return new SIAOpenCommand(this.address, new SIAOpenPacket(this.address, this.drawer));
        }
    }
}
