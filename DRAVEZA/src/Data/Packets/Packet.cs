using System;
using System.Collections.Generic;
using DRAVEZA.Data.Common;
using DRAVEZA.Data.Utilities;

namespace DRAVEZA.Data.Packets
{
    /// <summary>
    /// One frame on the line, read from the port or built to be sent. A frame read from the port
    /// is copied, because the port reuses its buffer for the next frame.
    /// </summary>
    public abstract class Packet
    {
        protected Packet()
        {
            this.Data = new List<byte>();
        }

        protected Packet(List<byte> data)
        {
            this.Data = new List<byte>(data);
        }

        public List<byte> Data { get; protected set; }

        /// <summary>
        /// When the port read the frame; null for a frame that was only built.
        /// </summary>
        public DateTime? TimeReadOnPort { get; set; }

        /// <summary>
        /// The frame is the echo of one this port wrote.
        /// </summary>
        public bool SentToFirmware { get; set; }

        /// <summary>
        /// A frame that was written has been heard back on the line.
        /// </summary>
        public bool ReadOnPort { get; set; }

        /// <summary>
        /// A frame that was written has been acknowledged by its controller.
        /// </summary>
        public bool AckReceived { get; set; }

        /// <summary>
        /// The frame answers one of the controllers' own frames and waits for no acknowledgement.
        /// </summary>
        public bool IsResponse { get; protected set; }

        /// <summary>
        /// Neither the echo nor the acknowledgement came before the command timeout.
        /// </summary>
        public bool TimedOut { get; set; }

        /// <summary>
        /// A frame from the PC to the destination, without its check bytes: bytes 0-3 hold the PC's
        /// address 01 00 00 00, bytes 4-7 the destination lowest first, and every other byte 0.
        /// </summary>
        protected static List<byte> NewFrame(int length, ControllerAddress destination)
        {
            List<byte> data = new List<byte>(new byte[length - 2]);
            data[0] = 1;
            byte[] wire = destination.ToWire();
            for (int i = 0; i < wire.Length; ++i)
            {
                data[4 + i] = wire[i];
            }
            return data;
        }

        /// <summary>
        /// Sets bytes from index on, then ends the frame with its two check bytes.
        /// </summary>
        protected static List<byte> CompleteFrame(List<byte> data, int index, params byte[] values)
        {
            for (int i = 0; i < values.Length; ++i)
            {
                data[index + i] = values[i];
            }
            Utility.AddCheckSumBytes(data);
            return data;
        }
    }
}
