using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using DIBCOM;
using DRAVEZA;
using SerialEvents;

namespace DIBCOMHost
{
    /// <summary>
    /// An example host: it does the part of the program that uses DIBCOM and no more. It creates
    /// DIBCOM as a COM client would, registers its one window with the user32 stand-in, prints each
    /// window message it gets, and calls the DRAVEZAInterface member named on each typed line.
    /// </summary>
    internal static class Program
    {
        private const string WindowClass = "DIBCOMHost";
        private const int WindowHandle = 0x1001;
        private const uint WM_USER8_EXCEPTION = 1031;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr WndProc(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void RegisterHostWindow(string className, IntPtr handle, WndProc proc);

        private static readonly WndProc Procedure = OnMessage;
        private static DRAVEZAInterface dibcom;

        private static void Main()
        {
            dibcom = (DRAVEZAInterface)Microsoft.VisualBasic.Interaction.CreateObject("DIBCOM.DIBCOM");
            DataReceivedPump.Start(IBSerialPort.Instance);
            RegisterHostWindow(WindowClass, (IntPtr)WindowHandle, Procedure);
            Console.WriteLine("window class " + WindowClass + ", handle " + WindowHandle);
            Console.WriteLine("type: Method arg ... (for example RegisterWindowHandleById " + WindowHandle + ")");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 0)
                {
                    Call(words[0], words.Skip(1).ToArray());
                }
            }
            ((IDisposable)dibcom).Dispose();
        }

        /// <summary>
        /// Calls the member by name, as a COM client's dispatch does, each argument converted to
        /// its parameter's type.
        /// </summary>
        private static void Call(string name, string[] words)
        {
            try
            {
                MethodInfo method = typeof(DRAVEZAInterface).GetMethod(name);
                if (method == null)
                {
                    Console.WriteLine("no method " + name);
                    return;
                }
                ParameterInfo[] parameters = method.GetParameters();
                object[] args = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; ++i)
                {
                    Type type = parameters[i].ParameterType.IsByRef ? parameters[i].ParameterType.GetElementType() : parameters[i].ParameterType;
                    args[i] = i < words.Length ? Convert.ChangeType(words[i], type) : null;
                }
                object result = method.Invoke(dibcom, args);
                Console.WriteLine(name + " returned " + (result ?? "null"));
            }
            catch (Exception e)
            {
                Console.WriteLine(name + ": " + (e.InnerException ?? e).Message);
            }
        }

        private static IntPtr OnMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            Console.WriteLine("message " + msg + " wParam " + wParam + " lParam " + lParam);
            if (msg == WM_USER8_EXCEPTION)
            {
                string text = null;
                Console.WriteLine("error: " + dibcom.ReturnLastError(ref text));
            }
            return IntPtr.Zero;
        }
    }
}
