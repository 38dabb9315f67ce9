/*
 * Feeds hand-built frames to Utility.TryToConvert and checks which Packet class comes back and
 * which fields it reads. Frames are made by Frames.Make with real check bytes. The class depends
 * on the sender's type byte, the frame length, the register and value bytes, and the dictionary of
 * pending register reads. A bad check byte or a null list gives null, and a leading 0xFF is
 * skipped.
 */
using System;
using System.Collections.Generic;
using DRAVEZA.Data.Packets;
using DRAVEZA.Data.Utilities;
using Xunit;

namespace DRAVEZA.Tests
{
    public class UtilityTests
    {
        // Wire addresses, lowest byte first: the PC and one controller of each type.
        private const string PC = "01 00 00 00";
        /// <summary>
        /// The last byte is the controller type. 33 matches none of the others, so it gets the
        /// generic register-value and acknowledgement classes.
        /// </summary>
        private const string DM = "01 00 00 0A";
        private const string NSDM = "01 00 00 06";
        private const string FLEX = "01 00 00 1A";
        private const string SIA = "01 00 00 2A";
        private const string ELM = "01 00 00 0B";
        private const string TOWER = "01 00 00 0C";
        private const string OTHER = "01 00 00 33";

        /// <summary>
        /// Builds a controller-to-PC frame with register and value at index 11. Callers pick 28 or
        /// 26 bytes.
        /// </summary>
        private static List<byte> Value(string from, int length, string registerAndValue)
        {
            return Frames.Make(length, from + " " + PC, 11, registerAndValue);
        }

        /// <summary>
        /// Builds a 16-byte acknowledgement to the PC with 03 01 80 at index 10.
        /// </summary>
        private static List<byte> Ack(string from)
        {
            return Frames.Make(16, from + " " + PC, 10, "03 01 80");
        }

        /// <summary>
        /// Builds a PC-to-controller frame, the shape the command packets send.
        /// </summary>
        private static List<byte> ToController(int length, string to, int index, string values)
        {
            return Frames.Make(length, PC + " " + to, index, values);
        }

        [Fact]
        public void EachFrameFamilyComesBackAsItsClass()
        {
            // Length and bytes select the class. From a DM, register 2 in a 28-byte frame is a
            // sensor change, while register 9 in 26 bytes is a register value; an NSDM frame of
            // the same 28-byte shape is only a register value. On the SIA, register 0x29 gives a
            // new intrusion alert with FD, a jam with 0F and a plain register value with 07. A
            // 25-byte frame from a DM or NSDM with 01 at index 12 is an open-drawer response, and
            // a bare 20-byte DM frame is unknown.
            var cases = new List<Tuple<List<byte>, Type>>
            {
                Tuple.Create(Value(DM, 28, "02 01"), typeof(DrawerModuleSensorChangePacket)),
                Tuple.Create(Value(DM, 26, "09 05"), typeof(DrawerModuleRegisterValuePacket)),
                Tuple.Create(Value(NSDM, 28, "02 01"), typeof(NonSensorDrawerModuleRegisterValuePacket)),
                Tuple.Create(Value(FLEX, 28, "03 01"), typeof(FlexDrawerSensorChangePacket)),
                Tuple.Create(Value(FLEX, 26, "0C 01"), typeof(FlexDrawerRegisterValuePacket)),
                Tuple.Create(Value(SIA, 28, "01 01"), typeof(SIASensorChangePacket)),
                Tuple.Create(Value(SIA, 28, "19 01"), typeof(IntrusionAlertPacket)),
                Tuple.Create(Value(SIA, 28, "29 FD"), typeof(NewIntrusionAlertPacket)),
                Tuple.Create(Value(SIA, 28, "29 0F"), typeof(SIAJamPacket)),
                Tuple.Create(Value(SIA, 28, "29 07"), typeof(SIARegisterValuePacket)),
                Tuple.Create(Value(ELM, 28, "02 01"), typeof(ELMSensorChangePacket)),
                Tuple.Create(Value(ELM, 26, "08 01"), typeof(ELMRegisterValuePacket)),
                Tuple.Create(Value(TOWER, 28, "02 01"), typeof(SupplyCabinetSensorChangePacket)),
                Tuple.Create(Value(TOWER, 26, "0A 01"), typeof(SupplyCabinetRegisterValuePacket)),
                Tuple.Create(Value(OTHER, 26, "02 01"), typeof(RegisterValuePacket)),
                Tuple.Create(Ack(FLEX), typeof(FlexDrawerOpenAckPacket)),
                Tuple.Create(Ack(DM), typeof(DrawerModuleOpenAckPacket)),
                Tuple.Create(Ack(NSDM), typeof(NonSensorDrawerModuleOpenAckPacket)),
                Tuple.Create(Ack(SIA), typeof(SIADrawerOpenAckPacket)),
                Tuple.Create(Ack(ELM), typeof(ELMOpenAckPacket)),
                Tuple.Create(Ack(TOWER), typeof(SupplyCabinetOpenAckPacket)),
                Tuple.Create(Ack(OTHER), typeof(FirmwareAckPacket)),
                Tuple.Create(ToController(34, FLEX, 12, "40 03"), typeof(FlexDrawerOpenPacket)),
                Tuple.Create(ToController(34, DM, 12, "40 03"), typeof(DrawerModuleOpenPacket)),
                Tuple.Create(ToController(34, NSDM, 12, "40 03"), typeof(NonSensorDrawerModuleOpenPacket)),
                Tuple.Create(ToController(31, SIA, 12, "40 02 00 00 00 D7"), typeof(SIAOpenPacket)),
                Tuple.Create(ToController(31, SIA, 12, "40 02 03 00 00 D5"), typeof(SIAIndexOpenPacket)),
                Tuple.Create(ToController(31, SIA, 12, "40 02 03 00 00 D3"), typeof(SIAIndexPacket)),
                Tuple.Create(ToController(32, SIA, 12, "41 02"), typeof(NewSIAOpenPacket)),
                Tuple.Create(ToController(32, SIA, 12, "41 02 03 01 01 00 00 00 00 00 00 00 00 00 00 00 00 46"), typeof(NewSIAIndexOpenPacket)),
                Tuple.Create(ToController(46, ELM, 12, "40 02"), typeof(ELMOpenPacket)),
                Tuple.Create(ToController(49, TOWER, 12, "40 02"), typeof(SupplyCabinetOpenPacket)),
                Tuple.Create(ToController(21, DM, 16, "C0 05"), typeof(RegisterReadPacket)),
                Tuple.Create(ToController(21, DM, 16, "E0 05 07"), typeof(RegisterWritePacket)),
                Tuple.Create(Frames.Make(25, PC, 10, TOWER), typeof(EndTransactionPacket)),
                Tuple.Create(Frames.Make(25, DM + " " + PC, 12, "01"), typeof(OpenDrawerResponsePacket)),
                Tuple.Create(Frames.Make(25, NSDM + " " + PC, 12, "01"), typeof(OpenDrawerResponsePacket)),
                Tuple.Create(ToController(16, DM, 10, "03 00 55"), typeof(NewCommandPacket)),
                Tuple.Create(ToController(16, DM, 10, "03 00 20"), typeof(EndCommandPacket)),
                Tuple.Create(Frames.Make(16, "01 00 00 0A 01 00 00 00 00 00 00 00 BB 5C"), typeof(UserAssignHexPacket)),
                Tuple.Create(Frames.Make(20, DM), typeof(UnknownPacket)),
            };

            foreach (var c in cases)
            {
                // An empty pending dictionary is passed, so no case is read as the answer to a
                // register read.
                Packet packet = Utility.TryToConvert(c.Item1, new Dictionary<long, int>());
                // On a wrong class or null, the message shows the frame in hex and both class
                // names.
                Assert.True(packet != null && packet.GetType() == c.Item2,
                            Frames.Hex(c.Item1) + " gave " + packet?.GetType().Name + ", not " + c.Item2.Name);
            }

            // The address bytes 01 00 00 0A are read lowest byte first, giving 0x0A000001.
            // Register 2 with value 01 is open, and with 00 it is closed.
            var sensor = (DrawerModuleSensorChangePacket)Utility.TryToConvert(Value(DM, 28, "02 01"), null);
            Assert.Equal(0x0A000001L, sensor.Address.ToLong());
            Assert.Equal((byte)2, sensor.Register);
            Assert.True(sensor.IsOpen);
            Assert.False(((DrawerModuleSensorChangePacket)Utility.TryToConvert(Value(DM, 28, "02 00"), null)).IsOpen);
            // Null is accepted for the pending dictionary. An acknowledgement from a DM asks to be
            // acknowledged in turn.
            Assert.True(((FirmwareAckPacket)Utility.TryToConvert(Ack(DM), null)).WantsAcknowledged);
        }

        [Fact]
        public void APendingReadWinsOverASensorChangeOnlyForItsRegister()
        {
            // Address 0x0A000001 has a read of register 3 pending.
            var pending = new Dictionary<long, int> { { 0x0A000001L, 3 } };

            // A 26-byte frame for register 2 is still a sensor change and leaves the pending entry
            // in place.
            Assert.IsType<DrawerModuleSensorChangePacket>(Utility.TryToConvert(Value(DM, 26, "02 01"), pending));
            Assert.True(pending.ContainsKey(0x0A000001L));

            // The frame for register 3 answers the read, so it becomes a register value and its
            // entry is removed.
            Packet answer = Utility.TryToConvert(Value(DM, 26, "03 01"), pending);
            Assert.IsType<DrawerModuleRegisterValuePacket>(answer);
            Assert.Empty(pending);

            // With the entry gone, the same frame is a sensor change again.
            Assert.IsType<DrawerModuleSensorChangePacket>(Utility.TryToConvert(Value(DM, 26, "03 01"), pending));
        }

        [Fact]
        public void ARegisterValueLedBy0xFFParsesOneByteUp()
        {
            List<byte> frame = Value(SIA, 26, "29 FD");
            // A stray 0xFF is put before the frame. The address, register 0x29 and value 0xFD must
            // still be read, one byte further on.
            frame.Insert(0, 0xFF);

            var alert = Assert.IsType<NewIntrusionAlertPacket>(Utility.TryToConvert(frame, null));
            Assert.Equal(0x2A000001L, alert.Address.ToLong());
            Assert.Equal((byte)0x29, alert.Register);
            Assert.Equal((byte)0xFD, alert.RegisterValue);
        }

        [Fact]
        public void ABadCheckByteGivesNull()
        {
            List<byte> frame = Ack(FLEX);
            // Flipping the low bit of the last check byte makes the frame fail its check.
            frame[frame.Count - 1] ^= 0x01;
            Assert.Null(Utility.TryToConvert(frame, null));
            // A null list also gives null instead of throwing.
            Assert.Null(Utility.TryToConvert(null, null));
        }
    }
}
