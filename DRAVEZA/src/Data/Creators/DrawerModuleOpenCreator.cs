/*
 * Holds a controller address and drawer, and builds a fresh drawer module open command with its
 * frame on each Create call.
 */
using DRAVEZA.Data.Commands;
using DRAVEZA.Data.Common;
using DRAVEZA.Data.Packets;

namespace DRAVEZA.Data.Creators
{
    /// <summary>
    /// Creates the command that opens a drawer module drawer.
    /// </summary>
    public class DrawerModuleOpenCreator : CommandCreator
    {
        private readonly ControllerAddress address;
        /// <summary>
        /// Any value cast into this memberless enum is kept as given and becomes byte 13.
        /// </summary>
        private readonly Constants.SensorDrawerModuleDrawer drawer;

        public DrawerModuleOpenCreator(ControllerAddress address, Constants.SensorDrawerModuleDrawer drawer)
        {
            this.address = address;
            this.drawer = drawer;
        }

        public override Command Create()
        {
            // The same address goes into the frame and is what acknowledgements are matched
            // against.
            return new DrawerModuleOpenCommand(this.address, new DrawerModuleOpenPacket(this.address, this.drawer));
        }
    }
}
