/*
 * Holds an SIA controller address, drawer and compartment position, and builds a new old-style SIA
 * index command with its frame on each Create call.
 */
using DRAVEZA.Data.Commands;
using DRAVEZA.Data.Common;
using DRAVEZA.Data.Packets;

namespace DRAVEZA.Data.Creators
{
    /// <summary>
    /// Creates the command that indexes an SIA drawer to a compartment (old style).
    /// </summary>
    public class SIAIndexCreator : CommandCreator
    {
        private readonly ControllerAddress address;
        private readonly Constants.SIADrawer drawer;
        /// <summary>
        /// The enum has no members, so any value the caller casts in is kept as given.
        /// </summary>
        private readonly Constants.SIAPosition position;

        public SIAIndexCreator(ControllerAddress address, Constants.SIADrawer drawer, Constants.SIAPosition position)
        {
            this.address = address;
            this.drawer = drawer;
            this.position = position;
        }

        public override Command Create()
        {
            return new SIAIndexCommand(this.address, new SIAIndexPacket(this.address, this.drawer, this.position));
        }
    }
}
