using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using DRAVEZA;
using SerialEvents;
using Xunit;

namespace DRAVEZA.Tests
{
    /// <summary>
    /// The bus as a host meets it here: socat's pseudo-terminal pair, the firmware stand-in on one
    /// end, IBSerialPort on the other (named by ComPort), one DIBCOM shared by every test, and the
    /// host's window registered with the user32 stand-in.
    /// </summary>
    public sealed class Bus : IDisposable
    {
        public const string WindowClass = "DravezaTestWindow";
        public const int WindowHandle = 0x2468;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr WndProc(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void RegisterHostWindow(string className, IntPtr handle, WndProc proc);

        private static readonly WndProc Procedure = OnMessage;
        private static readonly List<int[]> messages = new List<int[]>();
        private readonly List<string> printed = new List<string>();
        private readonly Process socat;
        private readonly Process firmware;

        public Bus()
        {
            string port = ConfigurationManager.AppSettings["ComPort"];
            this.socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + port + " pty,raw,echo=0,link=" + port + "-fw") { UseShellExecute = false });
            WaitFor(() => File.Exists(port) && File.Exists(port + "-fw"), "socat's pseudo-terminals");

            string exe = Path.Combine(Path.GetDirectoryName(typeof(Bus).Assembly.Location), "Firmware.exe");
            this.firmware = Process.Start(new ProcessStartInfo("mono", exe + " " + port + "-fw")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            this.firmware.OutputDataReceived += (sender, e) => { lock (this.printed) { this.printed.Add(e.Data); } };
            this.firmware.BeginOutputReadLine();
            WaitFor(() => this.Printed().Contains("ready"), "the firmware stand-in");

            this.Dibcom = new global::DIBCOM.DIBCOM();
            DataReceivedPump.Start(IBSerialPort.Instance);
            RegisterHostWindow(WindowClass, (IntPtr)WindowHandle, Procedure);
        }

        public global::DIBCOM.DIBCOM Dibcom { get; private set; }

        public List<string> Printed()
        {
            lock (this.printed)
            {
                return this.printed.ToList();
            }
        }

        /// <summary>
        /// The messages the window got: number, wParam, lParam.
        /// </summary>
        public static List<int[]> Messages()
        {
            lock (messages)
            {
                return messages.ToList();
            }
        }

        /// <summary>
        /// Forgets what was printed and what the window got so far.
        /// </summary>
        public void Clear()
        {
            lock (this.printed)
            {
                this.printed.Clear();
            }
            lock (messages)
            {
                messages.Clear();
            }
        }

        /// <summary>
        /// Types a line into the firmware stand-in.
        /// </summary>
        public void Type(string line)
        {
            this.firmware.StandardInput.WriteLine(line);
            this.firmware.StandardInput.Flush();
        }

        /// <summary>
        /// Puts bytes on the line from the controllers' side, as a controller would send them.
        /// </summary>
        public void Send(byte[] bytes)
        {
            using (var line = new FileStream(ConfigurationManager.AppSettings["ComPort"] + "-fw", FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
            {
                line.Write(bytes, 0, bytes.Length);
            }
        }

        public static void WaitFor(Func<bool> condition, string what, int milliseconds = 3000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out waiting for " + what);
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Waits until the stand-in printed, so many times, that it read the frame that starts with
        /// these bytes.
        /// </summary>
        public void WaitForFrame(List<byte> body, int times = 1)
        {
            string line = "< " + Frames.Hex(body);
            WaitFor(() => this.Printed().Count(l => l != null && l.StartsWith(line)) >= times, line);
        }

        private static IntPtr OnMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            lock (messages)
            {
                messages.Add(new[] { (int)msg, (int)wParam, (int)lParam });
            }
            return IntPtr.Zero;
        }

        public void Dispose()
        {
            this.Dibcom.Dispose();
            this.firmware.StandardInput.Close();
            this.firmware.WaitForExit(2000);
            this.socat.Kill();
            this.socat.WaitForExit();
        }
    }

    [CollectionDefinition("bus")]
    public class BusCollection : ICollectionFixture<Bus>
    {
    }
}
