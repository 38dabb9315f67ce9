/*
 * Builds, on each Create call, a new command whose one frame locks the doors of the supply tower
 * at the stored address.
 */
using DRAVEZA.Data.Commands;
using DRAVEZA.Data.Common;
using DRAVEZA.Data.Packets;

namespace DRAVEZA.Data.Creators
{
    /// <summary>
    /// Creates the command that locks a supply tower's doors.
    /// </summary>
    public class EndTransactionCreator : CommandCreator
    {
        private readonly ControllerAddress address;

        public EndTransactionCreator(ControllerAddress address)
        {
            this.address = address;
        }

        public override Command Create()
        {
            // The same address fills the frame and picks the acknowledgement that completes the
            // command.
            return new EndTransactionCommand(this.address, new EndTransactionPacket(this.address));
        }
    }
}
