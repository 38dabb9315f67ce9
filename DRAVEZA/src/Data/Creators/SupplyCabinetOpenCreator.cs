/*
 * Holds a supply tower address and door position, and builds a new supply cabinet open command
 * with its frame on each Create call.
 */
using DRAVEZA.Data.Commands;
using DRAVEZA.Data.Common;
using DRAVEZA.Data.Packets;

namespace DRAVEZA.Data.Creators
{
    /// <summary>
    /// Creates the command that opens a supply tower door.
    /// </summary>
    public class SupplyCabinetOpenCreator : CommandCreator
    {
        private readonly ControllerAddress address;
        private readonly Constants.SupplyCabinetTower position;

        public SupplyCabinetOpenCreator(ControllerAddress address, Constants.SupplyCabinetTower position)
        {
            this.address = address;
            this.position = position;
        }

        public override Command Create()
        {
            // The command succeeds once the tower at this address acknowledges the single frame.
            return new SupplyCabinetOpenCommand(this.address, new SupplyCabinetOpenPacket(this.address, this.position));
        }
    }
}
