// Firmware stand-in: plays the controllers on the bus (a device this machine lacks) at the far
// end of a pseudo-terminal pair, with the frames that the DRAVEZA.Data packets build.
// It echoes every byte it reads, frames what it reads by the check bytes, answers register reads
// with the value it holds, stores register writes, acknowledges other frames from the PC longer
// than 16 bytes, and takes `set` / `change` lines on standard input. Every frame read (`<`) and
// sent (`>`) is printed in hex, one line each.
//   socat -d -d pty,raw,echo=0,link=/tmp/a pty,raw,echo=0,link=/tmp/b
//   mono Firmware.exe /tmp/b
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using DRAVEZA.Data.Common;
using DRAVEZA.Data.Utilities;

namespace Firmware
{
    internal static class Program
    {
        private static readonly byte[] Pc = { 0x01, 0x00, 0x00, 0x00 };
        private static readonly object WriteLock = new object();
        private static readonly object OutLock = new object();
        private static readonly object RegLock = new object();
        private static readonly Dictionary<long, byte[]> Ordinary = new Dictionary<long, byte[]>();
        private static readonly Dictionary<long, byte[]> Special = new Dictionary<long, byte[]>();
        private static FileStream input;
        private static FileStream output;

        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: mono Firmware.exe PORT");
                return 2;
            }
            // Two streams on the same pty, so the reader thread and the writers share no buffer.
            input = new FileStream(args[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            output = new FileStream(args[0], FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            new Thread(ReadLoop) { IsBackground = true }.Start();
            Print("ready");

            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                try { Command(line); }
                catch (Exception e) { Print("error: " + e.Message); }
            }
            Environment.Exit(0);
            return 0;
        }

        private static void Command(string line)
        {
            string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return;
            bool set = w[0] == "set", change = w[0] == "change";
            bool special = set && w.Length == 5 && w[4] == "special";
            if (!(set || change) || w.Length != (special ? 5 : 4))
                throw new FormatException("expected: set ADDR REG VALUE [special] | change ADDR REG VALUE");
            if (w[1].Length != 8) throw new FormatException("ADDR must be 8 hex digits");
            uint a = uint.Parse(w[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            var addr = new ControllerAddress((byte)(a >> 24), (byte)(a >> 16), (byte)(a >> 8), (byte)a);
            byte reg = byte.Parse(w[2], CultureInfo.InvariantCulture);
            byte value = byte.Parse(w[3], CultureInfo.InvariantCulture);
            SetReg(addr, reg, value, special);
            if (change) Send(ValueFrame(addr, reg, value, 26));
            else Print("ok");
        }

        private static void ReadLoop()
        {
            var buffer = new List<byte>();
            var chunk = new byte[256];
            try
            {
                int n;
                while ((n = input.Read(chunk, 0, chunk.Length)) > 0)
                {
                    Write(chunk, n); // the echo: the PC hears its own frames on the bus
                    for (int i = 0; i < n; i++)
                    {
                        buffer.Add(chunk[i]);
                        if (buffer.Count >= 4 && Utility.IsValidPacket(buffer))
                        {
                            var frame = buffer.ToList();
                            buffer.Clear();
                            Print("< " + Hex(frame));
                            Handle(frame);
                        }
                        else if (buffer.Count > 200)
                        {
                            buffer.Clear();
                        }
                    }
                }
                Print("error: port closed");
            }
            catch (Exception e)
            {
                Print("error: reading the port: " + e.Message);
            }
        }

        private static void Handle(List<byte> f)
        {
            if (f.Count <= 16 || !f.Take(4).SequenceEqual(Pc)) return; // 16-byte frames get no answer
            ControllerAddress d = ControllerAddress.FromWire(f, 4);
            if (f.Count == 21 && (f[16] == 0xC0 || f[16] == 0x00))
            {
                Send(ValueFrame(d, f[17], GetReg(d, f[17], f[16] == 0xC0), 24));
            }
            else if (f.Count == 21 && f[16] == 0xE0)
            {
                SetReg(d, f[17], f[18], false);
                Send(Ack(d));
            }
            else if (f.Count == 25 && f.Take(10).Sum(b => b) == 1)
            {
                Send(Ack(ControllerAddress.FromWire(f, 10))); // end transaction: the tower answers
            }
            else
            {
                Send(Ack(d));
            }
        }

        // A register value frame from addr: bodyLength bytes (24 answers a read, 26 reports a
        // change), then the two check bytes.
        private static List<byte> ValueFrame(ControllerAddress addr, byte reg, byte value, int bodyLength)
        {
            var f = new List<byte>(new byte[bodyLength]);
            Put(f, 0, addr.ToWire());
            Put(f, 4, Pc);
            f[11] = reg;
            f[12] = value;
            Utility.AddCheckSumBytes(f);
            return f;
        }

        // An acknowledgement from addr that asks to be acknowledged, panel byte 0x80.
        private static List<byte> Ack(ControllerAddress addr)
        {
            var f = new List<byte>(new byte[14]);
            Put(f, 0, addr.ToWire());
            Put(f, 4, Pc);
            f[10] = 3;
            f[11] = 1;
            f[12] = 0x80;
            Utility.AddCheckSumBytes(f);
            return f;
        }

        private static void Put(List<byte> f, int offset, byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i++) f[offset + i] = bytes[i];
        }

        private static byte[] Regs(ControllerAddress addr, bool special)
        {
            var table = special ? Special : Ordinary;
            byte[] regs;
            if (!table.TryGetValue(addr.ToLong(), out regs)) table[addr.ToLong()] = regs = new byte[256];
            return regs;
        }

        private static byte GetReg(ControllerAddress addr, byte reg, bool special)
        {
            lock (RegLock) return Regs(addr, special)[reg];
        }

        private static void SetReg(ControllerAddress addr, byte reg, byte value, bool special)
        {
            lock (RegLock) Regs(addr, special)[reg] = value;
        }

        private static void Send(List<byte> frame)
        {
            lock (WriteLock)
            {
                Write(frame.ToArray(), frame.Count);
                Print("> " + Hex(frame));
            }
        }

        private static void Write(byte[] data, int count)
        {
            lock (WriteLock)
            {
                output.Write(data, 0, count);
                output.Flush();
            }
        }

        private static string Hex(IEnumerable<byte> data)
        {
            return string.Join(" ", data.Select(b => b.ToString("X2")));
        }

        private static void Print(string line)
        {
            lock (OutLock)
            {
                Console.Out.WriteLine(line);
                Console.Out.Flush();
            }
        }
    }
}
