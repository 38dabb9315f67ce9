using System.Collections.Generic;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// An ELM sensor change (registers 0-7). A sensor is open when its value is not 0.
    /// </summary>
    public class ELMSensorChangePacket : ELMRegisterValuePacket
    {
        public ELMSensorChangePacket(List<byte> data) : base(data)
        {
        }

        public bool IsOpen
        {
            get { return this.RegisterValue != null && this.RegisterValue != 0; }
        }
    }
}
