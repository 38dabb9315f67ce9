using System;
using System.Collections.Generic;
using System.Linq;
using DRAVEZA.Data.Common;
using DRAVEZA.Data.Packets;

namespace DRAVEZA.Data.Commands
{
    /// <summary>
    /// A command to one controller: the frames it sends, in turn, and what it made of the frames
    /// that came back. A frame counts as done when the controller acknowledges it.
    /// </summary>
    public abstract class Command
    {
        protected Command(ControllerAddress address, params Packet[] packetsToSend)
        {
            this.Address = address;
            this.PacketsToSend = new List<Packet>(packetsToSend);
            this.PacketsSent = new List<Packet>();
            this.PacketsProcessed = new List<Packet>();
        }

        /// <summary>
        /// The controller the command is for, which acknowledges its frames.
        /// </summary>
        protected ControllerAddress Address { get; private set; }

        public List<Packet> PacketsToSend { get; private set; }

        public List<Packet> PacketsSent { get; private set; }

        public List<Packet> PacketsProcessed { get; private set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        /// <summary>
        /// True while the command still waits for a register value.
        /// </summary>
        public virtual bool WaitForRegValuePacket
        {
            get { return false; }
        }

        public Constants.CommandStatus Status
        {
            get
            {
                if (this.PacketsSent.Count == 0)
                {
                    return Constants.CommandStatus.NotStarted;
                }
                if (this.PacketsSent.Any(p => p.TimedOut))
                {
                    return Constants.CommandStatus.Timeout;
                }
                if (this.PacketsSent.Count == this.PacketsToSend.Count &&
                    this.PacketsSent.All(p => p.AckReceived) &&
                    !this.WaitForRegValuePacket)
                {
                    return Constants.CommandStatus.Success;
                }
                return Constants.CommandStatus.InProgess;
            }
        }

        /// <summary>
        /// Hands out the frames in turn, then null.
        /// </summary>
        public Packet GetNextPacket()
        {
            if (this.PacketsSent.Count >= this.PacketsToSend.Count)
            {
                return null;
            }
            Packet next = this.PacketsToSend[this.PacketsSent.Count];
            this.PacketsSent.Add(next);
            return next;
        }

        /// <summary>
        /// An acknowledgement from the command's controller marks the frame sent last acknowledged.
        /// </summary>
        public virtual void ProcessReceivedPacket(Packet packet)
        {
            FirmwareAckPacket ack = packet as FirmwareAckPacket;
            if (ack != null && ack.Address != null && ack.Address.ToLong() == this.Address.ToLong())
            {
                this.AcknowledgeLastSent(packet);
            }
        }

        protected void AcknowledgeLastSent(Packet packet)
        {
            this.PacketsProcessed.Add(packet);
            if (this.PacketsSent.Count > 0)
            {
                this.PacketsSent[this.PacketsSent.Count - 1].AckReceived = true;
            }
        }
    }
}
