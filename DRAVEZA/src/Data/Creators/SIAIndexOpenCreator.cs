using DRAVEZA.Data.Commands;
using DRAVEZA.Data.Common;
using DRAVEZA.Data.Packets;

namespace DRAVEZA.Data.Creators
{
    /// <summary>
    /// Creates the command that indexes an SIA drawer to a compartment and opens it (old style).
    /// </summary>
    public class SIAIndexOpenCreator : CommandCreator
    {
        private readonly ControllerAddress address;
        private readonly Constants.SIADrawer drawer;
        private readonly Constants.SIAPosition position;

        public SIAIndexOpenCreator(ControllerAddress address, Constants.SIADrawer drawer, Constants.SIAPosition position)
        {
            this.address = address;
            this.drawer = drawer;
            this.position = position;
        }

        public override Command Create()
        {
            return new SIAIndexOpenCommand(this.address, new SIAIndexOpenPacket(this.address, this.drawer, this.position));
        }
    }
}
