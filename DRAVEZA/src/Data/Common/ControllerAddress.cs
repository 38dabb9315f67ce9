namespace DRAVEZA.Data.Common
{
    /// <summary>
    /// A controller address of four bytes, written as 8 hex digits with the controller type first,
    /// e.g. 0A000001. On the wire it takes 4 bytes, lowest first.
    /// </summary>
    public class ControllerAddress
    {
        private readonly byte[] bytes;

        public ControllerAddress(byte typeByte, byte byte2, byte byte3, byte byte4)
        {
            this.bytes = new byte[] { typeByte, byte2, byte3, byte4 };
        }

        /// <summary>
        /// Reads an address from its 4 wire bytes at offset, lowest first.
        /// </summary>
        public static ControllerAddress FromWire(System.Collections.Generic.IList<byte> data, int offset)
        {
            return new ControllerAddress(data[offset + 3], data[offset + 2], data[offset + 1], data[offset]);
        }

        public Constants.ControllerType Type
        {
            get { return (Constants.ControllerType)this.bytes[0]; }
        }

        /// <summary>
        /// The 4 wire bytes, lowest first.
        /// </summary>
        public byte[] ToWire()
        {
            return new byte[] { this.bytes[3], this.bytes[2], this.bytes[1], this.bytes[0] };
        }

        public long ToLong()
        {
            return ((long)this.bytes[0] << 24) | ((long)this.bytes[1] << 16) | ((long)this.bytes[2] << 8) | this.bytes[3];
        }

        public override string ToString()
        {
            return ToLong().ToString("X8");
        }
    }
}
