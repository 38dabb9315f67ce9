using System;
using Xunit;

namespace DRAVEZA.Tests
{
    /// <summary>
    /// DIBCOM's commands as a host calls them, against the firmware stand-in: each returns its
    /// result and puts the frame that the DRAVEZA.Data packets build on the line.
    /// </summary>
    [Collection("bus")]
    public class DibcomCommandTests
    {
        private readonly Bus bus;

        public DibcomCommandTests(Bus bus)
        {
            this.bus = bus;
            // xUnit builds a new instance for each test, so Clear here drops the lines left by
            // earlier tests. WaitForFrame then matches only this test's frames.
            bus.Clear();
        }

        /// <summary>
        /// Waits for the frame body, without check bytes, that goes from the PC (01 00 00 00) to
        /// the destination with the values from index 12.
        /// </summary>
        private void AssertSent(int result, int length, string destination, string values)
        {
            Assert.Equal(0, result);
            this.bus.WaitForFrame(Frames.Body(length, "01 00 00 00 " + destination, 12, values));
        }

        [Fact]
        public void OpenFlexDrawer()
        {
            AssertSent(this.bus.Dibcom.OpenFlexDrawer("1A000001", 3), 34, "01 00 00 1A", "40 03");
        }

        [Fact]
        public void OpenSensorDrawer()
        {
            AssertSent(this.bus.Dibcom.OpenSensorDrawer("0A000001", 3), 34, "01 00 00 0A", "40 03");
        }

        [Fact]
        public void OpenNonSensorDrawer()
        {
            AssertSent(this.bus.Dibcom.OpenNonSensorDrawer("06000001", 3), 34, "01 00 00 06", "40 03");
        }

        [Fact]
        public void OpenELCThenEndsTheCommand()
        {
            AssertSent(this.bus.Dibcom.OpenELC("0B000001", 5), 46, "01 00 00 0B", "40 05");
            // Besides the open, the ELC command puts a 16-byte frame on the line with 03 00 20 at
            // index 10, the same bytes an EndCommandPacket carries.
            this.bus.WaitForFrame(Frames.Body(16, "01 00 00 00 01 00 00 0B", 10, "03 00 20"));
        }

        [Fact]
        public void OpenSIADrawer()
        {
            AssertSent(this.bus.Dibcom.OpenSIADrawer("2A000001", 2), 31, "01 00 00 2A", "40 02 00 00 00 D7");
        }

        [Fact]
        public void IndexOpenSIADrawer()
        {
            AssertSent(this.bus.Dibcom.IndexOpenSIADrawer("2A000001", 2, 4), 31, "01 00 00 2A", "40 02 04 00 00 D5");
        }

        [Fact]
        public void IndexSIADrawer()
        {
            AssertSent(this.bus.Dibcom.IndexSIADrawer("2A000001", 2, 4), 31, "01 00 00 2A", "40 02 04 00 00 D3");
        }

        [Fact]
        public void NewOpenSIADrawer()
        {
            AssertSent(this.bus.Dibcom.NewOpenSIADrawer("2A000001", 2), 32, "01 00 00 2A", "41 02");
        }

        [Fact]
        public void NewIndexOpenSIADrawer()
        {
            AssertSent(this.bus.Dibcom.NewIndexOpenSIADrawer("2A000001", 2, 4, true, true), 32, "01 00 00 2A",
                       "41 02 04 01 01 00 00 00 00 00 00 00 00 00 00 00 00 46");
        }

        [Fact]
        public void OpenTowerDoor()
        {
            AssertSent(this.bus.Dibcom.OpenTowerDoor("0C000001", 2), 49, "01 00 00 0C", "40 02");
        }

        [Fact]
        public void LockTowerDoors()
        {
            Assert.Equal(0, this.bus.Dibcom.LockTowerDoors("0C000001"));
            // Tower doors are locked with a 25-byte frame holding the tower's wire address at
            // index 10, the same layout as the end-transaction frame.
            this.bus.WaitForFrame(Frames.Body(25, "01 00 00 00", 10, "01 00 00 0C"));
        }

        [Fact]
        public void WriteRegisterThenReadRegister()
        {
            // The values start at index 12 with four zeros, so E0, register 9 and 0x2A (42) land
            // at index 16, where RegisterWriteCreator puts them.
            AssertSent(this.bus.Dibcom.WriteRegister("0A000002", 9, 42), 21, "02 00 00 0A", "00 00 00 00 E0 09 2A");
            Assert.Equal("42", this.bus.Dibcom.ReadRegister("0A000002", 9));
            this.bus.WaitForFrame(Frames.Body(21, "01 00 00 00 02 00 00 0A", 16, "00 09"));
        }

        [Fact]
        public void GetSIAFWVersion()
        {
            this.bus.Type("set 2A000003 0 7 special");
            Bus.WaitFor(() => this.bus.Printed().Contains("ok"), "the stand-in to set the register");
            Assert.Equal(7, this.bus.Dibcom.GetSIAFWVersion("2A000003"));
            this.bus.WaitForFrame(Frames.Body(21, "01 00 00 00 03 00 00 2A", 16, "C0 00"));
        }

        [Fact]
        public void TheChecksTheCommandsMake()
        {
            string message = null;
            // The DIBCOM is shared across tests, so errors queued earlier are drained first.
            // ReturnLastError returns null once none are left.
            while (this.bus.Dibcom.ReturnLastError(ref message) != null)
            {
            }

            // Each rejected call returns 1 and queues an error. The cases are a 0A controller
            // passed to the flex open, an address string too short, and a register value above
            // 255.
            Assert.Equal(1, this.bus.Dibcom.OpenFlexDrawer("0A000001", 3));
            Assert.Contains("not a 1a type", this.bus.Dibcom.ReturnLastError(ref message));
            Assert.Equal(1, this.bus.Dibcom.OpenSIADrawer("2A00", 2));
            Assert.Contains("controller address", this.bus.Dibcom.ReturnLastError(ref message));
            Assert.Equal(1, this.bus.Dibcom.WriteRegister("0A000001", 9, 256));
            // The rejected write must not reach the line, so no printed frame may match the
            // register-write head with E0 at index 16.
            Assert.Null(this.bus.Printed().Find(l => l.StartsWith("< 01 00 00 00 01 00 00 0A 00 00 00 00 00 00 00 00 E0")));
        }
    }
}
