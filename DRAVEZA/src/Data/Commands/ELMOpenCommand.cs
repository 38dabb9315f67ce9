/*
 * Sends one ELM open frame; the command succeeds once the controller at its address acknowledges
 * that frame.
 */
using DRAVEZA.Data.Common;
using DRAVEZA.Data.Packets;

namespace DRAVEZA.Data.Commands
{
    /// <summary>
    /// Opens an ELM position.
    /// </summary>
    public class ELMOpenCommand : Command
    {
        public ELMOpenCommand(ControllerAddress address, ELMOpenPacket packet) : base(address, packet)
        {
        }
    }
}
