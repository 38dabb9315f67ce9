using DRAVEZA.Data.Commands;
using DRAVEZA.Data.Common;
using DRAVEZA.Data.Packets;

namespace DRAVEZA.Data.Creators
{
    /// <summary>
    /// Creates the command that indexes an SIA drawer to a compartment and opens it (new style), with tamper and jam detection as asked.
    /// </summary>
    public class NewSIAIndexOpenCreator : CommandCreator
    {
        private readonly ControllerAddress address;
        private readonly Constants.SIADrawer drawer;
        private readonly Constants.SIAPosition position;
        private readonly bool tamperDetect;
        private readonly bool jamDetect;

        public NewSIAIndexOpenCreator(ControllerAddress address, Constants.SIADrawer drawer, Constants.SIAPosition position, bool tamperDetect, bool jamDetect)
        {
            this.address = address;
            this.drawer = drawer;
            this.position = position;
            this.tamperDetect = tamperDetect;
            this.jamDetect = jamDetect;
        }

        public override Command Create()
        {
            return new NewSIAIndexOpenCommand(this.address, new NewSIAIndexOpenPacket(this.address, this.drawer, this.position, this.tamperDetect, this.jamDetect));
        }
    }
}
