/*
 * Holds a controller address and drawer, and builds a new non-sensor drawer module open command
 * with its frame on each Create call.
 */
using DRAVEZA.Data.Commands;
using DRAVEZA.Data.Common;
using DRAVEZA.Data.Packets;

namespace DRAVEZA.Data.Creators
{
    /// <summary>
    /// Creates the command that opens a non-sensor drawer module drawer.
    /// </summary>
    public class NonSensorDrawerModuleOpenCreator : CommandCreator
    {
        private readonly ControllerAddress address;
        /// <summary>
        /// The drawer enum has no members, so whatever value the caller casts in is kept as given.
        /// </summary>
        private readonly Constants.NonSensorDrawerModuleDrawer drawer;

        public NonSensorDrawerModuleOpenCreator(ControllerAddress address, Constants.NonSensorDrawerModuleDrawer drawer)
        {
            this.address = address;
            this.drawer = drawer;
        }

        public override Command Create()
        {
            return new NonSensorDrawerModuleOpenCommand(this.address, new NonSensorDrawerModuleOpenPacket(this.address, this.drawer));
        }
    }
}
