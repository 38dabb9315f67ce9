/*
 * Holds a controller address and ELM position, and builds a new ELM open command with its 46-byte
 * frame on each Create call.
 */
using DRAVEZA.Data.Commands;
using DRAVEZA.Data.Common;
using DRAVEZA.Data.Packets;

namespace DRAVEZA.Data.Creators
{
    /// <summary>
    /// Creates the command that opens an ELM position.
    /// </summary>
    public class ELMOpenCreator : CommandCreator
    {
        private readonly ControllerAddress address;
        /// <summary>
        /// Written as given into byte 13 of the frame.
        /// </summary>
        private readonly Constants.ELM position;

        public ELMOpenCreator(ControllerAddress address, Constants.ELM position)
        {
            this.address = address;
            this.position = position;
        }

        public override Command Create()
        {
            return new ELMOpenCommand(this.address, new ELMOpenPacket(this.address, this.position));
        }
    }
}
