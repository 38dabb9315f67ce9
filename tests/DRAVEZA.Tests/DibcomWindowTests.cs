using System.Linq;
using System.Threading;
using Xunit;

namespace DRAVEZA.Tests
{
    /// <summary>
    /// What the host's registered window is told: the controllers' own frames, typed into the
    /// firmware stand-in as change lines, and DIBCOM's errors.
    /// </summary>
    [Collection("bus")]
    public class DibcomWindowTests
    {
        /// <summary>
        /// These are the message numbers posted to the window. Activate answers a registration.
        /// </summary>
        private const int Activate = 1026, Open = 1027, Close = 1028, Intrusion = 1029, Error = 1031, Jam = 1032;

        private readonly Bus bus;

        public DibcomWindowTests(Bus bus)
        {
            this.bus = bus;
            // Registering here posts Activate, and the Clear below wipes it, so each test sees
            // only its own messages.
            bus.Dibcom.RegisterWindowHandleById(Bus.WindowHandle);
            string message = null;
            while (bus.Dibcom.ReturnLastError(ref message) != null)
            {
            }
            bus.Clear();
        }

        /// <summary>
        /// wParam and lParam default to zero, which is how Activate and Error messages are matched.
        /// </summary>
        private static bool Got(int message, int wParam = 0, int lParam = 0)
        {
            return Bus.Messages().Any(m => m[0] == message && m[1] == wParam && m[2] == lParam);
        }

        private static void WaitFor(int message, int wParam, int lParam)
        {
            Bus.WaitFor(() => Got(message, wParam, lParam), "message " + message + " " + wParam + " " + lParam);
        }

        private void MakeAnError()
        {
            // Passing a 0A address to the flex open is rejected. That queues an error and, while a
            // window is registered, posts Error.
            Assert.Equal(1, this.bus.Dibcom.OpenFlexDrawer("0A000001", 1));
        }

        [Fact]
        public void RegisterWindowHandleByIdActivatesTheWindow()
        {
            Assert.Equal(0, this.bus.Dibcom.RegisterWindowHandleById(Bus.WindowHandle));
            Assert.True(Got(Activate));
        }

        [Fact]
        public void RegisterWindowHandleByName()
        {
            // The handle registered by the constructor is removed first, so the Error seen must
            // come through the registration by class name.
            this.bus.Dibcom.UnregisterWindowHandleById(Bus.WindowHandle);
            Assert.Equal(0, this.bus.Dibcom.RegisterWindowHandleByName(Bus.WindowClass));
            MakeAnError();
            Assert.True(Got(Error));
        }

        [Fact]
        public void UnregisterWindowHandleById()
        {
            Assert.Equal(0, this.bus.Dibcom.UnregisterWindowHandleById(Bus.WindowHandle));
            MakeAnError();
            // Once the window is unregistered, an error posts nothing at all.
            Assert.Empty(Bus.Messages());
        }

        [Fact]
        public void UnregisterWindowHandleByName()
        {
            Assert.Equal(0, this.bus.Dibcom.UnregisterWindowHandleByName(Bus.WindowClass));
            MakeAnError();
            Assert.Empty(Bus.Messages());
        }

        [Fact]
        public void ASensorDrawerOpensThenCloses()
        {
            // Value 1 at 2 on 0A000005 gives Open and value 0 gives Close, each with wParam 2 and
            // lParam 0x0A000005.
            this.bus.Type("change 0A000005 2 1");
            WaitFor(Open, 2, 0x0A000005);
            this.bus.Type("change 0A000005 2 0");
            WaitFor(Close, 2, 0x0A000005);
        }

        [Fact]
        public void IntrusionsAndJams()
        {
            // On the 2A controller, 21 with 1 and 41 with 253 both give Intrusion, while 42 with
            // 15 gives Jam.
            this.bus.Type("change 2A000005 21 1");
            WaitFor(Intrusion, 21, 0x2A000005);
            this.bus.Type("change 2A000005 41 253");
            WaitFor(Intrusion, 41, 0x2A000005);
            this.bus.Type("change 2A000005 42 15");
            WaitFor(Jam, 42, 0x2A000005);
        }

        [Fact]
        public void ErrorsAreSignalledAndReturnedNewestFirst()
        {
            MakeAnError();
            Assert.Equal(1, this.bus.Dibcom.OpenSIADrawer("1A000001", 1));
            // Two rejected calls post two Error messages.
            Assert.Equal(2, Bus.Messages().Count(m => m[0] == Error));

            string message = null;
            // ReturnLastError hands the messages back newest first, also through its ref argument.
            // Once none are left it returns null and sets the argument to null.
            Assert.Contains("not a 2A type", this.bus.Dibcom.ReturnLastError(ref message));
            Assert.Contains("not a 2A type", message);
            Assert.Contains("not a 1a type", this.bus.Dibcom.ReturnLastError(ref message));
            Assert.Null(this.bus.Dibcom.ReturnLastError(ref message));
            Assert.Null(message);
        }

        [Fact]
        public void AnIdenticalOpenIsDroppedForThreeSeconds()
        {
            this.bus.Type("change 0A000006 3 1");
            WaitFor(Open, 3, 0x0A000006);
            this.bus.Type("change 0A000006 3 1");
            this.bus.WaitForFrame(Frames.Body(16, "01 00 00 00 06 00 00 0A", 10, "03 00 81"), 2);
            Thread.Sleep(3100);
            Assert.Equal(1, Bus.Messages().Count(m => m[0] == Open));

            this.bus.Type("change 0A000006 3 1");
            Bus.WaitFor(() => Bus.Messages().Count(m => m[0] == Open) == 2, "the open after three seconds");
        }

        [Fact]
        public void BadBytesAreDroppedUntilTheLineIsQuiet()
        {
            // 300 bytes of 0x01 are written from the controllers' side. After half a second of
            // quiet, the host still parses the next change frame.
            this.bus.Send(Enumerable.Repeat((byte)1, 300).ToArray());
            Thread.Sleep(500);
            this.bus.Type("change 0A000008 2 1");
            WaitFor(Open, 2, 0x0A000008);
        }

        [Fact]
        public void AnotherInstanceReleasedLeavesThisOneAlone()
        {
            // Creating and disposing a second DIBCOM must leave this instance receiving. Exactly
            // one Open after 200 ms also shows there is no duplicate delivery.
            new global::DIBCOM.DIBCOM().Dispose();
            this.bus.Type("change 0A00000B 2 1");
            WaitFor(Open, 2, 0x0A00000B);
            Thread.Sleep(200);
            Assert.Equal(1, Bus.Messages().Count(m => m[0] == Open));
        }

        [Fact]
        public void ARegisterReadsAnswerIsNotReported()
        {
            // On a 0A controller, 2 is what the change lines use for Open, so this read's answer
            // has the same register. The host acknowledges it with 03 00 81 yet posts no message.
            this.bus.Type("set 0A000007 2 1");
            Bus.WaitFor(() => this.bus.Printed().Contains("ok"), "the stand-in to set the register");
            Assert.Equal("1", this.bus.Dibcom.ReadRegister("0A000007", 2));
            this.bus.WaitForFrame(Frames.Body(16, "01 00 00 00 07 00 00 0A", 10, "03 00 81"));
            Thread.Sleep(200);
            Assert.Empty(Bus.Messages());
        }
    }
}
