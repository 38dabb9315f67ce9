/*
 * Checks the command side of DRAVEZA.Data without a serial line. Each creator's command is asked
 * for its packet, and that packet is compared with a frame built by hand in Frames. Hand-built
 * acknowledgement and register-value frames are then fed to the commands to see how Status and the
 * read value change. Expected frames are written without their two check bytes, and
 * Utility.IsValidPacket judges the check bytes separately.
 */
using System.Collections.Generic;
using System.Linq;
using DRAVEZA.Data.Commands;
using DRAVEZA.Data.Common;
using DRAVEZA.Data.Creators;
using DRAVEZA.Data.Packets;
using DRAVEZA.Data.Utilities;
using Xunit;

namespace DRAVEZA.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// The constructor takes the address highest byte first, while frames carry it lowest byte
        /// first. So Tower's 0C 01 02 03 is expected on the wire as 03 02 01 0C.
        /// </summary>
        private static readonly ControllerAddress Flex = new ControllerAddress(0x1A, 0x00, 0x00, 0x01);
        private static readonly ControllerAddress Drawers = new ControllerAddress(0x0A, 0x00, 0x00, 0x01);
        private static readonly ControllerAddress NonSensor = new ControllerAddress(0x06, 0x00, 0x00, 0x01);
        private static readonly ControllerAddress Sia = new ControllerAddress(0x2A, 0x00, 0x00, 0x01);
        private static readonly ControllerAddress Elm = new ControllerAddress(0x0B, 0x00, 0x00, 0x01);
        private static readonly ControllerAddress Tower = new ControllerAddress(0x0C, 0x01, 0x02, 0x03);

        [Fact]
        public void EachCreatorsCommandHandsOutTheFrameOfTheProtocol()
        {
            // Each case pairs a creator with the body its command must produce. The body starts
            // with the PC's wire address 01 00 00 00, then the destination. The command bytes
            // follow from index 12, or from 16 for register access. The end-transaction frame
            // instead carries the tower's address at index 10.
            var cases = new List<KeyValuePair<CommandCreator, List<byte>>>
            {
                Case(new FlexDrawerOpenCreator(Flex, (Constants.FlexDrawer)3), Frames.Body(34, "01 00 00 00 01 00 00 1A", 12, "40 03")),
                Case(new DrawerModuleOpenCreator(Drawers, (Constants.SensorDrawerModuleDrawer)3), Frames.Body(34, "01 00 00 00 01 00 00 0A", 12, "40 03")),
                Case(new NonSensorDrawerModuleOpenCreator(NonSensor, (Constants.NonSensorDrawerModuleDrawer)3), Frames.Body(34, "01 00 00 00 01 00 00 06", 12, "40 03")),
                Case(new SIAOpenCreator(Sia, (Constants.SIADrawer)2), Frames.Body(31, "01 00 00 00 01 00 00 2A", 12, "40 02 00 00 00 D7")),
                Case(new SIAIndexOpenCreator(Sia, (Constants.SIADrawer)2, (Constants.SIAPosition)4), Frames.Body(31, "01 00 00 00 01 00 00 2A", 12, "40 02 04 00 00 D5")),
                Case(new SIAIndexCreator(Sia, (Constants.SIADrawer)2, (Constants.SIAPosition)4), Frames.Body(31, "01 00 00 00 01 00 00 2A", 12, "40 02 04 00 00 D3")),
                Case(new NewSIAOpenCreator(Sia, (Constants.SIADrawer)2), Frames.Body(32, "01 00 00 00 01 00 00 2A", 12, "41 02")),
                Case(new NewSIAIndexOpenCreator(Sia, (Constants.SIADrawer)2, (Constants.SIAPosition)4, true, false),
                     Frames.Body(32, "01 00 00 00 01 00 00 2A", 12, "41 02 04 01 00 00 00 00 00 00 00 00 00 00 00 00 00 46")),
                Case(new NewSIAIndexOpenCreator(Sia, (Constants.SIADrawer)2, (Constants.SIAPosition)4, false, true),
                     Frames.Body(32, "01 00 00 00 01 00 00 2A", 12, "41 02 04 00 01 00 00 00 00 00 00 00 00 00 00 00 00 46")),
                Case(new ELMOpenCreator(Elm, (Constants.ELM)5), Frames.Body(46, "01 00 00 00 01 00 00 0B", 12, "40 05")),
                Case(new SupplyCabinetOpenCreator(Tower, (Constants.SupplyCabinetTower)2), Frames.Body(49, "01 00 00 00 03 02 01 0C", 12, "40 02")),
                Case(new EndTransactionCreator(Tower), Frames.Body(25, "01 00 00 00", 10, "03 02 01 0C")),
                Case(new RegisterReadCreator(Drawers, 9, false), Frames.Body(21, "01 00 00 00 01 00 00 0A", 16, "00 09")),
                Case(new RegisterReadCreator(Sia, 0, true), Frames.Body(21, "01 00 00 00 01 00 00 2A", 16, "C0 00")),
                Case(new RegisterWriteCreator(Drawers, 9, 0x42), Frames.Body(21, "01 00 00 00 01 00 00 0A", 16, "E0 09 42")),
            };

            foreach (var c in cases)
            {
                Command command = c.Key.Create();
                // Each command here sends a single frame. The first GetNextPacket returns it, the
                // second returns null, and PacketsSent then holds that same object once.
                Packet frame = command.GetNextPacket();
                // The last two bytes are dropped so the comparison covers only the body. The check
                // bytes are tested on the next line, with the frame's hex as the failure message.
                Assert.Equal(Frames.Hex(c.Value), Frames.Hex(frame.Data.Take(frame.Data.Count - 2)));
                Assert.True(Utility.IsValidPacket(frame.Data), Frames.Hex(frame.Data));
                Assert.Null(command.GetNextPacket());
                Assert.Same(frame, command.PacketsSent.Single());
            }

            // An EndCommandPacket for the ELC controller is a 16-byte frame, so its first 14 bytes
            // are compared. It counts as acknowledged from construction, as the next assert shows.
            Assert.Equal(Frames.Hex(Frames.Body(16, "01 00 00 00 01 00 00 0B", 10, "03 00 20")),
                         Frames.Hex(new EndCommandPacket(Elm).Data.Take(14)));
            Assert.True(new EndCommandPacket(Elm).AckReceived);
        }

        /// <summary>
        /// Lets the case list above read as a table of creator and expected body.
        /// </summary>
        private static KeyValuePair<CommandCreator, List<byte>> Case(CommandCreator creator, List<byte> body)
        {
            return new KeyValuePair<CommandCreator, List<byte>>(creator, body);
        }

        /// <summary>
        /// Builds a controller's acknowledgement to the PC: the sender's wire address, then the
        /// PC's, with 03 01 80 at index 10. It is parsed with no pending reads.
        /// </summary>
        private static Packet AckFrom(string wireAddress)
        {
            return Utility.TryToConvert(Frames.Make(16, wireAddress + " 01 00 00 00", 10, "03 01 80"), null);
        }

        [Fact]
        public void AnOpenSucceedsOnlyOnItsOwnControllersAcknowledgement()
        {
            // A fresh command stays NotStarted until its packet is taken.
            Command command = new DrawerModuleOpenCreator(Drawers, (Constants.SensorDrawerModuleDrawer)1).Create();
            Assert.Equal(Constants.CommandStatus.NotStarted, command.Status);

            command.GetNextPacket();
            // An acknowledgement from controller 0A000002 instead of 0A000001 is not this
            // command's, so the command stays InProgess.
            command.ProcessReceivedPacket(AckFrom("02 00 00 0A"));
            Assert.Equal(Constants.CommandStatus.InProgess, command.Status);

            command.ProcessReceivedPacket(AckFrom("01 00 00 0A"));
            Assert.Equal(Constants.CommandStatus.Success, command.Status);

            // Status also follows the sent packet: marking it TimedOut turns the command to
            // Timeout without any reply arriving.
            Command late = new FlexDrawerOpenCreator(Flex, (Constants.FlexDrawer)1).Create();
            late.GetNextPacket().TimedOut = true;
            Assert.Equal(Constants.CommandStatus.Timeout, late.Status);
        }

        [Fact]
        public void AReadTakesItsValueFromItsOwnRegisterOnly()
        {
            var command = (RegisterReadCommand)new RegisterReadCreator(Drawers, 9, false).Create();
            command.GetNextPacket();

            // After the acknowledgement the read still waits for a register-value frame, so Status
            // stays InProgess.
            command.ProcessReceivedPacket(AckFrom("01 00 00 0A"));
            // This value frame is for register 8, not 9, so it is ignored: Value stays null and
            // WaitForRegValuePacket stays set.
            command.ProcessReceivedPacket(Utility.TryToConvert(Frames.Make(26, "01 00 00 0A 01 00 00 00", 11, "08 07"), null));
            Assert.Null(command.Value);
            Assert.True(command.WaitForRegValuePacket);
            Assert.Equal(Constants.CommandStatus.InProgess, command.Status);

            // Register 9's byte 0x2A becomes Value 42, clears WaitForRegValuePacket and ends the
            // command with Success.
            command.ProcessReceivedPacket(Utility.TryToConvert(Frames.Make(26, "01 00 00 0A 01 00 00 00", 11, "09 2A"), null));
            Assert.Equal((byte)42, command.Value);
            Assert.False(command.WaitForRegValuePacket);
            Assert.Equal(Constants.CommandStatus.Success, command.Status);
        }
    }
}
