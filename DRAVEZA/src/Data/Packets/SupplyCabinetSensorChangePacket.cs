using System.Collections.Generic;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// A supply tower door sensor change (registers 0-9). A sensor is open when its value is not 0.
    /// </summary>
    public class SupplyCabinetSensorChangePacket : SupplyCabinetRegisterValuePacket
    {
        public SupplyCabinetSensorChangePacket(List<byte> data) : base(data)
        {
        }

        public bool IsOpen
        {
            get { return this.RegisterValue != null && this.RegisterValue != 0; }
        }
    }
}
