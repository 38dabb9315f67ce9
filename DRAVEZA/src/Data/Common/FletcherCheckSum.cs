namespace DRAVEZA.Data.Common
{
    /// <summary>
    /// The Fletcher check over a frame, modulo 255. A frame ends with CheckValue1 and CheckValue2
    /// over the bytes before them, and a whole frame sums to zero in both sums.
    /// </summary>
    public class FletcherCheckSum
    {
        private int sum1 = 0;
        private int sum2 = 0;
        private long bytesSummed = 0;

        public void Add(byte value)
        {
            this.sum1 = (this.sum1 + value) % 255;
            this.sum2 = (this.sum2 + this.sum1) % 255;
            ++this.bytesSummed;
        }

        public long BytesSummed()
        {
            return this.bytesSummed;
        }

        public byte CheckValue1()
        {
            return (byte)(255 - ((this.sum1 + this.sum2) % 255));
        }

        public byte CheckValue2()
        {
            return (byte)(255 - ((this.sum1 + CheckValue1()) % 255));
        }

        public bool IsValid()
        {
            return this.sum1 == 0 && this.sum2 == 0;
        }
    }
}
