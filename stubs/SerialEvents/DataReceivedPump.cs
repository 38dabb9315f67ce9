// Stand-in for the serial driver's receive notification that raises SerialPort.DataReceived on
// Windows. Mono's SerialPort never raises DataReceived, so IBSerialPort, which reads only from
// that event, would hear nothing under Mono. Start(port) runs one background thread per port that
// polls every 5 ms and, while bytes wait, raises the event through Mono's internal
// SerialPort.OnDataReceived(SerialDataReceivedEventArgs), called through reflection. Exceptions
// from the handler are swallowed and polling goes on; the thread ends once the port, having been
// open, is closed or disposed.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reflection;
using System.Threading;

namespace SerialEvents
{
    public static class DataReceivedPump
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        private static readonly MethodInfo OnDataReceived = typeof(SerialPort).GetMethod(
            "OnDataReceived", Members, null, new[] { typeof(SerialDataReceivedEventArgs) }, null);

        private static readonly ConstructorInfo ArgsCtor = typeof(SerialDataReceivedEventArgs).GetConstructor(
            Members, null, new[] { typeof(SerialData) }, null);

        private static readonly HashSet<SerialPort> Pumped = new HashSet<SerialPort>();

        /// <summary>
        /// Starts the pump for this port; a second call for the same port does nothing.
        /// </summary>
        public static void Start(SerialPort port)
        {
            lock (Pumped)
            {
                if (!Pumped.Add(port))
                {
                    return;
                }
            }
            new Thread(() => Run(port)) { IsBackground = true, Name = "DataReceivedPump" }.Start();
        }

        private static void Run(SerialPort port)
        {
            object[] args = { ArgsCtor.Invoke(new object[] { SerialData.Chars }) };
            bool seenOpen = false;
            while (true)
            {
                Thread.Sleep(5);
                try
                {
                    if (!port.IsOpen)
                    {
                        if (seenOpen)
                        {
                            return;
                        }
                        continue;
                    }
                    seenOpen = true;
                    if (port.BytesToRead > 0)
                    {
                        OnDataReceived.Invoke(port, args);
                    }
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (Exception)
                {
                    // A failing handler, or a port closed between the checks: the next pass decides.
                }
            }
        }
    }
}
