using DRAVEZA.Data.Common;
using DRAVEZA.Data.Packets;

namespace DRAVEZA.Data.Commands
{
    /// <summary>
    /// Reads one register. The controller answers with a register value for that register, which
    /// is the read's acknowledgement and gives Value.
    /// </summary>
    public class RegisterReadCommand : Command
    {
        private readonly int register;

        public RegisterReadCommand(ControllerAddress address, int register, RegisterReadPacket packet) : base(address, packet)
        {
            this.register = register;
        }

        /// <summary>
        /// The register's value; null until it has come back.
        /// </summary>
        public byte? Value { get; private set; }

        public override bool WaitForRegValuePacket
        {
            get { return this.Value == null; }
        }

        public override void ProcessReceivedPacket(Packet packet)
        {
            RegisterValuePacket value = packet as RegisterValuePacket;
            if (value != null && this.Value == null && value.Address != null &&
                value.Address.ToLong() == this.Address.ToLong() && value.Register == this.register)
            {
                this.Value = value.RegisterValue;
                this.AcknowledgeLastSent(packet);
            }
        }
    }
}
