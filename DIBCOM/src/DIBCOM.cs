/*
 * Exposes a COM object through which a registered Windows application opens drawers, doors and
 * other modules, locks cabinet doors and reads or writes controller registers over the shared
 * IBSerialPort, and receives hardware events back as window messages. Each command method parses
 * an 8-hex-digit controller address into four bytes and checks the first byte against the module
 * type the call expects. It then sends the command through the port and turns the outcome into 0
 * for success or 1 for failure. Packets from the port pass through ibSerialPort_OnPacketReceived
 * into ProcessIncomingPacket, which swallows replies to a pending ReadRegister, drops repeated
 * open reports and posts open, close, intrusion and jam messages to the registered window. Every
 * error that is logged goes onto a static stack and triggers an exception message, after which the
 * application calls ReturnLastError to fetch the text; event messages only reach the application
 * once a window handle has been registered.
 */
namespace DIBCOM
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    using DRAVEZA;
    using DRAVEZA.Data.Commands;
    using DRAVEZA.Data.Common;
    using DRAVEZA.Data.Packets;

    using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
    using Microsoft.Practices.EnterpriseLibrary.Logging;

    //COM
    [Guid("E7482FC3-0F4E-40EE-A203-9A2F206CC5B6")]
    [ClassInterface(ClassInterfaceType.None)]
    
    [ComSourceInterfaces(typeof(DravezaEvents))]

    public class DIBCOM : DRAVEZAInterface, IDisposable
    {
        #region Member Variables & COM

        // COM
        private bool _disposed = false;
        /// <summary>
        /// Message posted to the registered window, with both parameters zero, each time Log
        /// records an Error or Critical entry; the application then calls ReturnLastError to fetch
        /// the text. It is static because Log is static, and 1031 is WM_USER (1024) plus 7.
        /// </summary>
        private static uint WM_USER8_EXCEPTION = 1031;
        public IntPtr EditHandle = IntPtr.Zero;
        /// <summary>
        /// Error texts pushed by Log and popped by ReturnLastError, newest first. Being static, it
        /// is shared by every DIBCOM instance in the process, so one instance's call can return
        /// another instance's error; the non-generic Stack holds them as objects.
        /// </summary>
        private static Stack _errors = new Stack();
        /// <summary>
        /// Target of every posted event and error message. It is static and shared by all
        /// instances, so the last registration made by any instance wins; IntPtr.Zero means no
        /// window is registered.
        /// </summary>
        public static IntPtr RegisteredWindowHandle = IntPtr.Zero;

        /// <summary>
        /// Win32 lookup of a top-level window; called here with only a class name, it returns
        /// IntPtr.Zero when no window matches.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        /// <summary>
        /// Queues a message for a window and returns at once without waiting for it to be handled,
        /// so the packet handler and Log never wait on the application's message loop.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool PostMessage(IntPtr hWnd, uint msg, int wParam, int lParam);

        /// <summary>
        /// Delivers a message and blocks until the target window procedure returns, passing back
        /// its result; only the activation message at registration uses it.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);

        /// <summary>
        /// Custom message numbers in the WM_USER range (1024 and up). The activation message is
        /// sent synchronously on registration; the others are posted with the register number as
        /// wParam and the controller address as lParam.
        /// </summary>
        private uint WM_USER3_LEGACY_DRAVEZA_ACTIVATE = 1026;
        private uint WM_USER4_OPEN = 1027;
        private uint WM_USER5_CLOSE = 1028;
        private uint WM_USER6_INTRUSION = 1029;
        private uint WM_USER7_STATUS = 1030;
        /// <summary>
        /// Jam messages use 1032, one above the exception message's 1031, so the window can tell
        /// the two apart.
        /// </summary>
        private uint WM_USER8_JAM = 1032;

        // DRAVEZA
        private IBSerialPort ibSerialPort;            // Used to communicate with all attached USB Firmware devices
        /// <summary>
        /// Copy of the last sensor-change packet forwarded to the window, together with its read
        /// time. ProcessIncomingPacket compares each new open report against it to drop repeats; it
        /// stays null until the first sensor change is forwarded.
        /// </summary>
        private RegisterValuePacket currentOpenRegValuePacket = null;
        /// <summary>
        /// Maps a controller address (ControllerAddress.ToLong) to the register that ReadRegister
        /// is reading there. There is at most one pending read per address, because a new read
        /// replaces the old one, and while an entry exists register packets from that address are
        /// not forwarded as events.
        /// </summary>
        private Dictionary<long, int> pendingRegisterReads = new Dictionary<long, int>();
        #endregion

        #region Constructor & Destructor CENTRACK
        /// <summary>
        /// Sets up logging first so every later step can be logged, then takes
        /// IBSerialPort.Instance and subscribes to its packet event. If this fails, ibSerialPort
        /// may stay null; each command then fails inside its own try and returns its failure value.
        /// </summary>
        public DIBCOM()
        {
            String log = string.Empty;
            try
            {
                // Logging must be configured before the first Log call, because Log writes through
                // the static Logger.
                InitializeLogWriter();
                Log("*************************   DRAVEZA CONSTRUCTOR   *************************", "Audit", TraceEventType.Information);

                if (ibSerialPort == null)
                {
                    log = "ibSerialPort instantiating....";
                    ibSerialPort = IBSerialPort.Instance;
                    // Removing the handler before adding it keeps this instance subscribed at most
                    // once, even if this block runs again.
                    ibSerialPort.OnPacketReceived -= ibSerialPort_OnPacketReceived;
                    ibSerialPort.OnPacketReceived += ibSerialPort_OnPacketReceived;
                }
                else
                {
                    log = "ibSerialPort instantiated already (not null)";
                }
                Log(log, "Audit", TraceEventType.Information);

            }
            catch (Exception e)
            {
                // The exception is logged, which queues it for ReturnLastError, and not rethrown,
                // so the COM client still receives an instance.
                Log("Error in DIBCOM constructor. " + e.ToString(), "Exception", TraceEventType.Error);
                // Disposing here detaches the packet handler only if the subscription had already
                // been made.
                Dispose();
            }
        }

        /// <summary>
        /// Finalizer path: it passes false, so the shared port is not touched and only the disposed
        /// flag is set.
        /// </summary>
        ~DIBCOM()
        {
            Dispose(false);
        }

        /// <summary>
        /// Public teardown for COM and .NET callers. It detaches from the shared port and stops the
        /// finalizer from running later.
        /// </summary>
        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _disposed flag makes the handler removal happen at most once. The closing audit line
        /// is still written on every call, including repeat calls and the finalizer path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Free any other managed objects here. The port is shared by every instance, so
                    // only this instance's handler is taken off it.
                    try
                    {
                        // The port can be null if the constructor failed before assigning it.
                        if (ibSerialPort != null)
                        {
                            ibSerialPort.OnPacketReceived -= ibSerialPort_OnPacketReceived;
                        }
                    }
                    catch (Exception e)
                    {
                        Log("Error disposing object. " + e.ToString(), "Exception", TraceEventType.Error);
                    }
                }

                // Free any unmanaged objects here.
                _disposed = true;
            }

            Log("*************************   DIBCOM Disposed   *************************", "Audit", TraceEventType.Information);
        }
        #endregion

        #region Logging

        /// <summary>
        /// Builds an Enterprise Library log writer from the application's configuration source and
        /// installs it on the static Logger. Exceptions are swallowed and the object is disposed,
        /// so a bad logging configuration does not stop construction.
        /// </summary>
        private void InitializeLogWriter()
        {
            try
            {
                // Get Source to Log Writer Factory
                IConfigurationSource configurationSource = ConfigurationSourceFactory.Create();

                LogWriterFactory logWriterFactory = new LogWriterFactory(configurationSource);
                // The false argument lets a writer installed by an earlier instance be replaced
                // instead of raising an exception.
                Logger.SetLogWriter(logWriterFactory.Create(), false);
            }
            catch (Exception e)
            {
                Dispose();
            }
        }

        /// <summary>
        /// Writes one entry tagged with the DIBCOM category plus the given category, at priority
        /// 100. Error and Critical entries are also pushed onto _errors and announced with
        /// WM_USER8_EXCEPTION, so the application learns of failures without polling.
        /// </summary>
        private static void Log(String message, String category, TraceEventType eventType)
        {
            try
            {
                LogEntry entry = new LogEntry();
                entry.Message = message;
                entry.Categories.Add("DIBCOM");
                entry.Severity = eventType;
                entry.Categories.Add(category);
                entry.Priority = 100;
                Logger.Write(entry);
                // If an error happens add to the exception stack and then call back to the registered program.
                // This way they have an opportunity to capture the message and display it to the user.
                if (eventType == TraceEventType.Error || eventType == TraceEventType.Critical)
                {
                    _errors.Push(message);
                    Log("Log: Logging an Error Type and Posting exception to registered app. Push Msg: " + message, "Audit", TraceEventType.Information);

                    // The message carries no data; the text waits on the stack until
                    // ReturnLastError pops it.
                    PostMessage(RegisteredWindowHandle, WM_USER8_EXCEPTION, 0, 0);
                }
            }
            catch
            {
                // Any failure from writing the entry or posting the message reaches the caller
                // unchanged.
                throw;
            }
        }
        #endregion

        #region Drawer module commands

        /// <summary>
        /// Opens a flex drawer. It returns 0 only when the port returns a command whose Status is
        /// Success. A parse error, a wrong module type, a null command, an unsuccessful status or
        /// any exception returns 1 and logs an error, which queues that error for ReturnLastError.
        /// </summary>
        public int OpenFlexDrawer(String address, int position)
        {
            ControllerAddress location = null;

            try
            {
                Log("CENTRACK INITIATING CALL --- OpenFlexDrawer called with parameters " + address + "," + position.ToString(), "Audit", TraceEventType.Information);
                // Get the bytes from the address string
                var bytes = new byte[4];
                // The address must hold at least 8 hex digits, read as four byte pairs: "1A020304"
                // gives 0x1A, 0x02, 0x03, 0x04. Characters past the eighth are ignored, and a
                // shorter or null string throws, so the catch returns 1.
                for (int i = 0; i < 4; i++)
                {
                    String byteVal = address.Substring(i * 2, 2);
                    // Parsing ignores case and culture; a non-hex pair such as "G1" throws
                    // FormatException.
                    bytes[i] = Byte.Parse(byteVal, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                }
                location = new ControllerAddress(bytes[0], bytes[1], bytes[2], bytes[3]);

                // The first byte selects the module type, and 1a is the only one accepted here;
                // the text is lowered first, so "1A" matches. The check runs after parsing, so a
                // malformed address fails in the parser before this point.
                if (address.Substring(0, 2).ToLower() != "1a")
                {
                    Log("Error in FlexDrawerOpenCommand - address is not a 1a type. Parameters: " + location + "," + position.ToString(), "Exception", TraceEventType.Error);
                    return 1;
                }
            }
            catch (Exception e)
            {
                Log("Error creating controller address. " + e.ToString(), "Exception", TraceEventType.Error);
                return 1;
            }

            // A second try separates port failures from address failures, so the log texts differ,
            // although both paths return 1.
            Command drawerOpenCommand = null;
            try
            {
                Log("1a type. Calling ibSerialPort.OpenFlexDrawer( " + address + "," + position.ToString() + ")", "Audit", TraceEventType.Information);
                // The position int is cast straight to the Constants.FlexDrawer enum; C# does not
                // check that it names a defined member, so any value reaches the port.
                drawerOpenCommand = ibSerialPort.OpenFlexDrawer(location, (Constants.FlexDrawer)position);
                if (drawerOpenCommand == null)
                {
                    Log("ibSerialPort.OpenFlexDrawer command returned as null.", "Exception", TraceEventType.Error);
                    return 1;
                }
                // Getting a command object back is not enough; its Status must also be Success.
                if (drawerOpenCommand.Status != Constants.CommandStatus.Success)
                {
                    Log("ibSerialPort.OpenFlexDrawer command returned as unsuccessful", "Exception", TraceEventType.Error);
                    return 1;
                }
            }
            catch (Exception e)
            {
                Log("Error creating and executing ibSerialPort.OpenFlexDrawer object. " + e.ToString(), "Exception", TraceEventType.Error);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Same flow as OpenFlexDrawer, but for addresses beginning with 0a, sent through
        /// OpenDrawerModuleDrawer; it returns 0 on success and 1 on any failure.
        /// </summary>
        public int OpenSensorDrawer(String address, int position)
        {
            ControllerAddress location = null;

            try
            {
                Log("CENTRACK INITIATING CALL --- OpenSensorDrawer called with parameters " + address + "," + position.ToString(), "Audit", TraceEventType.Information);
                // Get the bytes from the address string
                var bytes = new byte[4];
                for (int i = 0; i < 4; i++)
                {
                    String byteVal = address.Substring(i * 2, 2);
                    bytes[i] = Byte.Parse(byteVal, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                }

                location = new ControllerAddress(bytes[0], bytes[1], bytes[2], bytes[3]);

                // Any other prefix is rejected: "1A020304" parses without error but still returns
                // 1 here.
                if (address.Substring(0, 2).ToLower() != "0a")
                {
                    Log("Error in OpenSensorDrawer - address is not a 0a type. Parameters: " + address + "," + position.ToString(), "Exception", TraceEventType.Error);
                    return 1;
                }
            }
            catch (Exception e)
            {
                Log("Error creating controller address. " + e.ToString(), "Exception", TraceEventType.Error);
                return 1;
            }

            Command drawerOpenCommand = null;
            try
            {
                Log("0a type. Calling ibSerialPort.OpenDrawerModuleDrawer( " + address + "," + position.ToString() + ")", "Audit", TraceEventType.Information);
                // position becomes a Constants.SensorDrawerModuleDrawer value by a plain cast,
                // with no range check.
                drawerOpenCommand = ibSerialPort.OpenDrawerModuleDrawer(location, (Constants.SensorDrawerModuleDrawer)position);
                if (drawerOpenCommand == null)
                {
                    Log("ibSerialPort.OpenDrawerModuleDrawer command returned as null.", "Exception", TraceEventType.Error);
                    return 1;
                }
                if (drawerOpenCommand.Status != Constants.CommandStatus.Success)
                {
                    Log("ibSerialPort.OpenDrawerModuleDrawer command returned as unsuccessful", "Exception", TraceEventType.Error);
                    return 1;
                }
            }
            catch (Exception e)
            {
                Log("Error creating and executing ibSerialPort.OpenSensorDrawer object. " + e.ToString(), "Exception", TraceEventType.Error);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Variant for 06-type addresses, sent through OpenNonSensorDrawerModuleDrawer; it returns
        /// 0 on success and 1 otherwise.
        /// </summary>
        public int OpenNonSensorDrawer(String address, int position)
        {
            ControllerAddress location = null;

            try
            {
                Log("CENTRACK INITIATING CALL --- OpenNonSensorDrawer called with parameters " + address + "," + position.ToString(), "Audit", TraceEventType.Information);
                // Get the bytes from the address string
                var bytes = new byte[4];
                for (int i = 0; i < 4; i++)
                {
                    String byteVal = address.Substring(i * 2, 2);
                    bytes[i] = Byte.Parse(byteVal, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                }

                location = new ControllerAddress(bytes[0], bytes[1], bytes[2], bytes[3]);

                if (address.Substring(0, 2).ToLower() != "06")
                {
                    Log("Error in OpenNonSensorDrawer - address is not a 06 type. Parameters: " + address + "," + position.ToString(), "Exception", TraceEventType.Error);
                    return 1;
                }
            }
            catch (Exception e)
            {
                Log("Error creating controller address. " + e.ToString(), "Exception", TraceEventType.Error);
                return 1;
            }

            Command drawerOpenCommand = null;
            try
            {
                Log("06 type. Calling ibSerialPort.OpenNonSensorDrawerModuleDrawer( " + address + "," + position.ToString() + ")", "Audit", TraceEventType.Information);
                // position maps onto Constants.NonSensorDrawerModuleDrawer by a cast with no range
                // check.
                drawerOpenCommand = ibSerialPort.OpenNonSensorDrawerModuleDrawer(location, (Constants.NonSensorDrawerModuleDrawer)position);
                if (drawerOpenCommand == null)
                {
                    Log("ibSerialPort.OpenNonSensorDrawerModuleDrawer command returned as null.", "Exception", TraceEventType.Error);
                    return 1;
                }
                if (drawerOpenCommand.Status != Constants.CommandStatus.Success)
                {
                    Log("ibSerialPort.OpenNonSensorDrawerModuleDrawer command returned as unsuccessful", "Exception", TraceEventType.Error);
                    return 1;
                }
            }
            catch (Exception e)
            {
                Log("Error creating and executing ibSerialPort.OpenNonSensorDrawerModuleDrawer object. " + e.ToString(), "Exception", TraceEventType.Error);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// For 0b-type addresses: it calls the port's OpenELM with position cast to Constants.ELM
        /// and returns 0 or 1 as the other open methods do.
        /// </summary>
        public int OpenELC(String address, int position)
        {
            ControllerAddress location = null;

            try
            {
                Log("CENTRACK INITIATING CALL --- OpenELC called with parameters " + address + "," + position.ToString(), "Audit", TraceEventType.Information);
                // Get the bytes from the address string
                var bytes = new byte[4];
                for (int i = 0; i < 4; i++)
                {
                    String byteVal = address.Substring(i * 2, 2);
                    bytes[i] = Byte.Parse(byteVal, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                }
                location = new ControllerAddress(bytes[0], bytes[1], bytes[2], bytes[3]);

                if (address.Substring(0, 2).ToLower() != "0b")
                {
                    Log("Error in OpenELC - address is not a 0b type. Parameters: " + address + "," + position.ToString(), "Exception", TraceEventType.Error);
                    return 1;
                }
            }
            catch (Exception e)
            {
                Log("Error creating controller address. " + e.ToString(), "Exception", TraceEventType.Error);
                return 1;
            }

            Command drawerOpenCommand = null;
            try
            {
                Log("0b type. Calling ibSerialPort.OpenELM( " + address + "," + position.ToString() + ")", "Audit", TraceEventType.Information);
                drawerOpenCommand = ibSerialPort.OpenELM(location, (Constants.ELM)position);
                if (drawerOpenCommand == null)
                {
                    Log("ibSerialPort.OpenELM command returned as null.", "Exception", TraceEventType.Error);
                    return 1;
                }
                if (drawerOpenCommand.Status != Constants.CommandStatus.Success)
                {
                    Log("ibSerialPort.OpenELM command returned as unsuccessful", "Exception", TraceEventType.Error);
                    return 1;
                }
            }
            catch (Exception e)
            {
                Log("Error creating and executing ibSerialPort.OpenELM. " + e.ToString(), "Exception", TraceEventType.Error);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Opens a drawer on a 2a-type controller through the port's OpenSIADrawer, returning 0 or
        /// 1.
        /// </summary>
        public int OpenSIADrawer(String address, int position)
        {
            ControllerAddress location = null;
           
            try
            {
                Log("CENTRACK INITIATING CALL --- OpenSIADrawer called with parameters " + address + "," + position.ToString(), "Audit", TraceEventType.Information);
                // Get the bytes from the address string
                var bytes = new byte[4];
                for (int i = 0; i < 4; i++)
                {
                    String byteVal = address.Substring(i * 2, 2);
                    bytes[i] = Byte.Parse(byteVal, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                }

                location = new ControllerAddress(bytes[0], bytes[1], bytes[2], bytes[3]);

                // All the SIA methods and the firmware query accept only the 2a prefix, compared
                // without regard to case, so "2A0A0B0C" passes.
                if (address.Substring(0, 2).ToLower() != "2a")
                {
                    Log("Error in OpenSIADrawer - address is not a 2A type. Parameters: " + address + "," + position.ToString(), "Exception", TraceEventType.Error);
                    return 1;
                }
            }
            catch (Exception e)
            {
                Log("Error creating controller address. " + e.ToString(), "Exception", TraceEventType.Error);
                return 1;
            }

            Command drawerOpenCommand = null;
            try
            {
                Log("2A type. Calling ibSerialPort.OpenSIADrawer( " + address + "," + position.ToString() + ")", "Audit", TraceEventType.Information);
                drawerOpenCommand = ibSerialPort.OpenSIADrawer(location, (Constants.SIADrawer)position);
                if (drawerOpenCommand == null)
                {
                    Log("ibSerialPort.OpenSIADrawer command returned as null.", "Exception", TraceEventType.Error);
                    return 1;
                }
                if (drawerOpenCommand.Status != Constants.CommandStatus.Success)
                {
                    Log("ibSerialPort.OpenSIADrawer command returned as unsuccessful", "Exception", TraceEventType.Error);
                    return 1;
                }
            }
            catch (Exception e)
            {
                Log("Error creating and executing ibSerialPort.OpenSIADrawer. " + e.ToString(), "Exception", TraceEventType.Error);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Like OpenSIADrawer, but also passes a compartment, cast to Constants.SIAPosition, to the
        /// port's IndexOpenSIADrawer. It returns 0 on success and 1 on any failure.
        /// </summary>
        public int IndexOpenSIADrawer(String address, int position, int compartment)
        {
            ControllerAddress location = null;

            try
            {
                Log ("CENTRACK INITIATING CALL --- IndexOpenSIADrawer called with parameters " + address + "," + position.ToString() + "," + compartment.ToString(), "Audit", TraceEventType.Information);
                // Get the bytes from the address string
                var bytes = new byte[4];
                for (int i = 0; i < 4; i++)
                {
                    String byteVal = address.Substring(i * 2, 2);
                    bytes[i] = Byte.Parse(byteVal, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                }

                location = new ControllerAddress(bytes[0], bytes[1], bytes[2], bytes[3]);

                if (address.Substring(0, 2).ToLower() != "2a")
                {
                    Log("Error in IndexOpenSIADrawer - address is not a 2A type. Parameters: " + address + "," + position.ToString(), "Exception", TraceEventType.Error);
                    return 1;
                }
            }
            catch (Exception e)
            {
                Log("Error creating controller address. " + e.ToString(), "Exception", TraceEventType.Error);
                return 1;
            }

            Command drawerOpenCommand = null;
            try
            {
                Log("2A type. Calling ibSerialPort.IndexOpenSIADrawer( " + address + "," + position.ToString() + "," + compartment.ToString() + ")", "Audit", TraceEventType.Information);
                drawerOpenCommand = ibSerialPort.IndexOpenSIADrawer(location, (Constants.SIADrawer)position, (Constants.SIAPosition)compartment);
                if (drawerOpenCommand == null)
                {
                    Log("ibSerialPort.IndexOpenSIADrawer command returned as null.", "Exception", TraceEventType.Error);
                    return 1;
                }
                if (drawerOpenCommand.Status != Constants.CommandStatus.Success)
                {
                    Log("ibSerialPort.IndexOpenSIADrawer command returned as unsuccessful", "Exception", TraceEventType.Error);
                    return 1;
                }
            }
            catch (Exception e)
            {
                Log("Error creating and executing ibSerialPort.IndexOpenSIADrawer. " + e.ToString(), "Exception", TraceEventType.Error);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Same shape as IndexOpenSIADrawer, but calls the port's IndexSIADrawer with the drawer
        /// and compartment; it returns 0 on success and 1 on failure.
        /// </summary>
        public int IndexSIADrawer(String address, int position, int compartment)
        {
            ControllerAddress location = null;

            try
            {
                Log("CENTRACK INITIATING CALL --- IndexSIADrawer called with parameters " + address + "," + position.ToString() + "," + compartment.ToString(), "Audit", TraceEventType.Information);
                // Get the bytes from the address string
                var bytes = new byte[4];
                for (int i = 0; i < 4; i++)
                {
                    String byteVal = address.Substring(i * 2, 2);
                    bytes[i] = Byte.Parse(byteVal, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                }

                location = new ControllerAddress(bytes[0], bytes[1], bytes[2], bytes[3]);

                if (address.Substring(0, 2).ToLower() != "2a")
                {
                    Log("Error in IndexSIADrawer - address is not a 2A type. Parameters: " + address + "," + position.ToString(), "Exception", TraceEventType.Error);
                    return 1;
                }
            }
            catch (Exception e)
            {
                Log("Error creating controller address. " + e.ToString(), "Exception", TraceEventType.Error);
                return 1;
            }

            Command drawerOpenCommand = null;
            try
            {
                Log("2A type. Calling ibSerialPort.IndexSIADrawer( " + address + "," + position.ToString() + "," + compartment.ToString() + ")", "Audit", TraceEventType.Information);
                drawerOpenCommand = ibSerialPort.IndexSIADrawer(location, (Constants.SIADrawer)position, (Constants.SIAPosition)compartment);
                if (drawerOpenCommand == null)
                {
                    Log("ibSerialPort.IndexSIADrawer command returned as null.", "Exception", TraceEventType.Error);
                    return 1;
                }
                if (drawerOpenCommand.Status != Constants.CommandStatus.Success)
                {
                    Log("ibSerialPort.IndexSIADrawer command returned as unsuccessful", "Exception", TraceEventType.Error);
                    return 1;
                }
            }
            catch (Exception e)
            {
                Log("Error creating and executing ibSerialPort.IndexOpenSIADrawer. " + e.ToString(), "Exception", TraceEventType.Error);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// 2a-type open through the port's NewOpenSIADrawer, taking only a drawer position; it
        /// returns 0 or 1 like the others.
        /// </summary>
        public int NewOpenSIADrawer(String address, int position)
        {
            ControllerAddress location = null;

            try
            {
                Log("CENTRACK INITIATING CALL --- NewOpenSIADrawer called with parameters " + address + "," + position.ToString(), "Audit", TraceEventType.Information);
                // Get the bytes from the address string
                var bytes = new byte[4];
                for (int i = 0; i < 4; i++)
                {
                    String byteVal = address.Substring(i * 2, 2);
                    bytes[i] = Byte.Parse(byteVal, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                }

                location = new ControllerAddress(bytes[0], bytes[1], bytes[2], bytes[3]);

                if (address.Substring(0, 2).ToLower() != "2a")
                {
                    Log("Error in NewOpenSIADrawer - address is not a 2A type. Parameters: " + address + "," + position.ToString(), "Exception", TraceEventType.Error);
                    return 1;
                }
            }
            catch (Exception e)
            {
                Log("Error creating controller address. " + e.ToString(), "Exception", TraceEventType.Error);
                return 1;
            }

            Command drawerOpenCommand = null;
            try
            {
                Log("2A type. Calling ibSerialPort.NewOpenSIADrawer( " + address + "," + position.ToString() + ")", "Audit", TraceEventType.Information);
                drawerOpenCommand = ibSerialPort.NewOpenSIADrawer(location, (Constants.SIADrawer)position);
                if (drawerOpenCommand == null)
                {
                    Log("ibSerialPort.NewOpenSIADrawer command returned as null.", "Exception", TraceEventType.Error);
                    return 1;
                }
                if (drawerOpenCommand.Status != Constants.CommandStatus.Success)
                {
                    Log("ibSerialPort.NewOpenSIADrawer command returned as unsuccessful", "Exception", TraceEventType.Error);
                    return 1;
                }
            }
            catch (Exception e)
            {
                Log("Error creating and executing ibSerialPort.NewOpenSIADrawer. " + e.ToString(), "Exception", TraceEventType.Error);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Adds tamperDetection and jamDetection flags, which are passed unchanged to the port's
        /// NewIndexOpenSIADrawer. The flags appear only in the second audit line, not in the entry
        /// line.
        /// </summary>
        public int NewIndexOpenSIADrawer(String address, int position, int compartment, Boolean tamperDetection, Boolean jamDetection)
        {
            ControllerAddress location = null;

            try
            {
                Log("CENTRACK INITIATING CALL --- NewIndexOpenSIADrawer called with parameters " + address + "," + position.ToString() + "," + compartment.ToString(), "Audit", TraceEventType.Information);
                // Get the bytes from the address string
                var bytes = new byte[4];
                for (int i = 0; i < 4; i++)
                {
                    String byteVal = address.Substring(i * 2, 2);
                    bytes[i] = Byte.Parse(byteVal, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                }

                location = new ControllerAddress(bytes[0], bytes[1], bytes[2], bytes[3]);

                if (address.Substring(0, 2).ToLower() != "2a")
                {
                    Log("Error in NewIndexOpenSIADrawer - address is not a 2A type. Parameters: " + address + "," + position.ToString(), "Exception", TraceEventType.Error);
                    return 1;
                }
            }
            catch (Exception e)
            {
                Log("Error creating controller address. " + e.ToString(), "Exception", TraceEventType.Error);
                return 1;
            }

            Command drawerOpenCommand = null;
            try
            {
                Log("2A type. Calling ibSerialPort.NewIndexOpenSIADrawer( " + address + "," + position.ToString() + "," + compartment.ToString() + ",tamper=" + tamperDetection.ToString() + ",jam=" + jamDetection.ToString() + ")", "Audit", TraceEventType.Information);
                // Jam packets from the port are forwarded on their own path by
                // ProcessIncomingPacket as WM_USER8_JAM, apart from this call's result.
                drawerOpenCommand = ibSerialPort.NewIndexOpenSIADrawer(location, (Constants.SIADrawer)position, (Constants.SIAPosition)compartment, tamperDetection, jamDetection);
                if (drawerOpenCommand == null)
                {
                    Log("ibSerialPort.NewIndexOpenSIADrawer command returned as null.", "Exception", TraceEventType.Error);
                    return 1;
                }
                if (drawerOpenCommand.Status != Constants.CommandStatus.Success)
                {
                    Log("ibSerialPort.NewIndexOpenSIADrawer command returned as unsuccessful", "Exception", TraceEventType.Error);
                    return 1;
                }
            }
            catch (Exception e)
            {
                Log("Error creating and executing ibSerialPort.NewIndexOpenSIADrawer. " + e.ToString(), "Exception", TraceEventType.Error);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Returns the port's major firmware version for a 2a-type controller. Unlike the command
        /// methods, 0 is the failure value here, so a reported version of 0 looks the same to the
        /// caller as an error.
        /// </summary>
        public int GetSIAFWVersion(String address)
        {
            ControllerAddress location = null;
            int fw_version = 0;

            try
            {
                Log("CENTRACK INITIATING CALL --- GetSIAFWVersion called with parameter " + address, "Audit", TraceEventType.Information);
                // Get the bytes from the address string
                var bytes = new byte[4];
                for (int i = 0; i < 4; i++)
                {
                    String byteVal = address.Substring(i * 2, 2);
                    bytes[i] = Byte.Parse(byteVal, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                }

                location = new ControllerAddress(bytes[0], bytes[1], bytes[2], bytes[3]);

                if (address.Substring(0, 2).ToLower() != "2a")
                {
                    Log("Error in GetSIAFWVersion - address is not a 2A type. Parameter: " + address, "Exception", TraceEventType.Error);
                    return 0;
                }
            }
            catch (Exception e)
            {
                Log("Error creating controller address. " + e.ToString(), "Exception", TraceEventType.Error);
                return 0;
            }

            try
            {
                Log("2A type. Calling ibSerialPort.GetMajorFWVersion( " + address + ")", "Audit", TraceEventType.Information);
                // No command status is checked: whatever the port returns is passed back, unless
                // the call throws.
                fw_version = ibSerialPort.GetMajorFWVersion(location);
            }
            catch (Exception e)
            {
                Log("Error creating and executing ibSerialPort.GetMajorFWVersion(" + address + ") - " + e.ToString(), "Exception", TraceEventType.Error);
                return 0;
            }
            return fw_version;
        }

        /// <summary>
        /// Opens one door of a 0c-type controller through OpenSupplyCabinetDoor, with position cast
        /// to Constants.SupplyCabinetTower; it returns 0 on success and 1 on failure.
        /// </summary>
        public int OpenTowerDoor(String address, int position)
        {
            ControllerAddress location = null;

            try
            {
                Log("CENTRACK INITIATING CALL --- OpenTowerDoor called with parameters " + address + "," + position.ToString(), "Audit", TraceEventType.Information);
                // Get the bytes from the address string
                var bytes = new byte[4];
                for (int i = 0; i < 4; i++)
                {
                    String byteVal = address.Substring(i * 2, 2);
                    bytes[i] = Byte.Parse(byteVal, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                }
                location = new ControllerAddress(bytes[0], bytes[1], bytes[2], bytes[3]);

                // The 0c prefix is shared with LockTowerDoors.
                if (address.Substring(0, 2).ToLower() != "0c")
                {
                    Log("Error in OpenTowerDoor - address is not a 0C type. Parameters: " + address + "," + position.ToString(), "Exception", TraceEventType.Error);
                    return 1;
                }
            }
            catch (Exception e)
            {
                Log("Error creating controller address. " + e.ToString(), "Exception", TraceEventType.Error);
                return 1;
            }

            Command drawerOpenCommand = null;
            try
            {
                Log("0C type. Calling ibSerialPort.OpenSupplyCabinetDoor( " + address + "," + position.ToString() + ")", "Audit", TraceEventType.Information);
                drawerOpenCommand = ibSerialPort.OpenSupplyCabinetDoor(location, (Constants.SupplyCabinetTower)position);
                if (drawerOpenCommand == null)
                {
                    Log("ibSerialPort.OpenSupplyCabinetDoor command returned as null.", "Exception", TraceEventType.Error);
                    return 1;
                }
                if (drawerOpenCommand.Status != Constants.CommandStatus.Success)
                {
                    Log("ibSerialPort.OpenSupplyCabinetDoor command returned as unsuccessful", "Exception", TraceEventType.Error);
                    return 1;
                }
            }
            catch (Exception e)
            {
                Log("Error creating and executing ibSerialPort.OpenSupplyCabinetDoor. " + e.ToString(), "Exception", TraceEventType.Error);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Locks the doors of a 0c-type controller with a single LockSupplyCabinetDoors command
        /// that takes no position; it returns 0 on success and 1 otherwise.
        /// </summary>
        public int LockTowerDoors(String address)
        {
            ControllerAddress location = null;

            try
            {
                Log("CENTRACK INITIATING CALL --- LockTowerDoors called with parameter " + address , "Audit", TraceEventType.Information);
                // Get the bytes from the address string
                var bytes = new byte[4];
                for (int i = 0; i < 4; i++)
                {
                    String byteVal = address.Substring(i * 2, 2);
                    bytes[i] = Byte.Parse(byteVal, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                }
                location = new ControllerAddress(bytes[0], bytes[1], bytes[2], bytes[3]);

                if (address.Substring(0, 2).ToLower() != "0c")
                {
                    Log("Error in LockTowerDoors - address is not a 0C type. Parameters: " + address, "Exception", TraceEventType.Error);
                    return 1;
                }
            }
            catch (Exception e)
            {
                Log("Error creating controller address. " + e.ToString(), "Exception", TraceEventType.Error);
                return 1;
            }

            Command lockDoorsCommand = null;
            try
            {
                Log("0C type. Calling ibSerialPort.LockSupplyCabinetDoors( " + address + ")", "Audit", TraceEventType.Information);
                lockDoorsCommand = ibSerialPort.LockSupplyCabinetDoors(location);
                if (lockDoorsCommand == null)
                {
                    Log("ibSerialPort.LockSupplyCabinetDoors command returned as null.", "Exception", TraceEventType.Error);
                    return 1;
                }
                if (lockDoorsCommand.Status != Constants.CommandStatus.Success)
                {
                    Log("ibSerialPort.LockSupplyCabinetDoors command returned as unsuccessful", "Exception", TraceEventType.Error);
                    return 1;
                }
            }
            catch (Exception e)
            {
                Log("Error creating and executing ibSerialPort.LockSupplyCabinetDoors. " + e.ToString(), "Exception", TraceEventType.Error);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Reads one register and returns its byte value as decimal text, so 0x2A becomes "42"; an
        /// empty string means failure. No module-type check is made, so any address that parses is
        /// accepted.
        /// </summary>
        public String ReadRegister(String address, int register)
        {
            String returnValue = String.Empty;
            ControllerAddress location = null;

            try
            {
                Log("CENTRACK INITIATING CALL --- ReadRegister called with parameters " + address + "," + register.ToString(), "Audit", TraceEventType.Information);
                // Get the bytes from the address string
                var bytes = new byte[4];
                for (int i = 0; i < 4; i++)
                {
                    String byteVal = address.Substring(i * 2, 2);
                    bytes[i] = Byte.Parse(byteVal, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                }

                location = new ControllerAddress(bytes[0], bytes[1], bytes[2], bytes[3]);
            }
            catch (Exception e)
            {
                Log("Error creating controller address. " + e.ToString(), "Exception", TraceEventType.Error);
                return returnValue;
            }

            Command readRegisterCommand = null;
            byte? value = null;
            try
            {
                Log("Calling ibSerialPort.ReadRegister( " + location + "," + register.ToString() + ")", "Audit", TraceEventType.Information);

                // Recreated if null so that the lookup below and the packet handler can rely on
                // it.
                if (pendingRegisterReads == null)
                {
                    pendingRegisterReads = new Dictionary<long, int>();
                }

                // Only one read is pending per controller: an older read at the same address is
                // replaced, so a late reply to it is matched against the new register.
                if (pendingRegisterReads.ContainsKey(location.ToLong()))
                {
                    pendingRegisterReads.Remove(location.ToLong());
                }

                // Registered before the port call, so a reply packet handled during or after the
                // call finds the entry and is not forwarded as an event.
                pendingRegisterReads.Add(location.ToLong(), register);

                // The byte read comes back through the nullable out value; success needs both a
                // Success status and a value.
                readRegisterCommand = ibSerialPort.ReadRegister(location, register, out value, false);

                if (readRegisterCommand == null)
                {
                    Log("ibSerialPort.ReadRegister command returned as null.", "Exception", TraceEventType.Error);
                    // Each failure path removes the pending entry, so that later register packets
                    // from this controller are forwarded as events again.
                    if (pendingRegisterReads.ContainsKey(location.ToLong()))
                    {
                        pendingRegisterReads.Remove(location.ToLong());
                    }
                    return returnValue;
                }
                if (readRegisterCommand.Status != Constants.CommandStatus.Success)
                {
                    Log("ibSerialPort.ReadRegister command returned as unsuccessful", "Exception", TraceEventType.Error);
                    if (pendingRegisterReads.ContainsKey(location.ToLong()))
                    {
                        pendingRegisterReads.Remove(location.ToLong());
                    }
                    return returnValue;
                }
                if (!value.HasValue)
                {
                    Log("ibSerialPort.ReadRegister return value has no value", "Exception", TraceEventType.Error);
                    if (pendingRegisterReads.ContainsKey(location.ToLong()))
                    {
                        pendingRegisterReads.Remove(location.ToLong());
                    }
                    return returnValue;
                }

                // On success the entry is left in place; ProcessIncomingPacket removes it when a
                // packet with the same register arrives from this address.
                returnValue = value.Value.ToString();
            }
            catch (Exception e)
            {
                Log("Error creating and executing ibSerialPort.ReadRegister object. " + e.ToString(), "Exception", TraceEventType.Error);
                // location is always set here, because the address block returns before this try
                // if parsing fails.
                if (pendingRegisterReads.ContainsKey(location.ToLong()))
                {
                    pendingRegisterReads.Remove(location.ToLong());
                }
                return returnValue;
            }
            return returnValue;
        }

        /// <summary>
        /// Writes one byte to a register with no module-type check; it returns 0 on success and 1
        /// on failure.
        /// </summary>
        public int WriteRegister(String address, int register, int value)
        {
            ControllerAddress location = null;

            try
            {
                Log ("CENTRACK INITIATING CALL --- WriteRegister called with parameters " + address + "," + register.ToString() + "," + value.ToString(), "Audit", TraceEventType.Information);
                // Get the bytes from the address string
                var bytes = new byte[4];
                for (int i = 0; i < 4; i++)
                {
                    String byteVal = address.Substring(i * 2, 2);
                    bytes[i] = Byte.Parse(byteVal, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                }

                location = new ControllerAddress(bytes[0], bytes[1], bytes[2], bytes[3]);
            }
            catch (Exception e)
            {
                Log("Error creating controller address. " + e.ToString(), "Exception", TraceEventType.Error);
                return 1;
            }

            Command writeRegisterCommand = null;
            try
            {
                Log("Calling ibSerialPort.WriteToRegister( " + location + "," + register.ToString() + "," + value.ToString() + ")", "Audit", TraceEventType.Information);
                // Convert.ToByte throws OverflowException outside 0 to 255, for example for 256 or
                // -1, and the catch turns that into a return of 1.
                byte byteValue = System.Convert.ToByte(value);
                writeRegisterCommand = ibSerialPort.WriteToRegister(location, register, byteValue);
                if (writeRegisterCommand == null)
                {
                    Log("ibSerialPort.WriteToRegister command returned as null.", "Exception", TraceEventType.Error);
                    return 1;
                }
                if (writeRegisterCommand.Status != Constants.CommandStatus.Success)
                {
                    Log("ibSerialPort.WriteToRegister command returned as unsuccessful", "Exception", TraceEventType.Error);
                    return 1;
                }
            }
            catch (Exception e)
            {
                Log("Error creating and executing ibSerialPort.WriteToRegister object. " + e.ToString(), "Exception", TraceEventType.Error);
                return 1;
            }
            return 0;
        }
        #endregion

        #region COM Specific functions

        /// <summary>
        /// Pops the most recent queued error, so repeated calls return several errors newest first.
        /// The text is returned and also written to returnString, and both are null when the stack
        /// is empty.
        /// </summary>
        public String ReturnLastError(ref String returnString)
        {
            String returnMsg = null;
            if (_errors.Count > 0)
            {
                returnMsg = _errors.Pop().ToString();
                if (returnMsg == null)
                {
                    returnMsg = "message is null";
                }

                // Logged as Information, so fetching an error does not queue a new one.
                Log("CENTRACK INITIATING CALL --- ReturnLastError: called from registered app. Msg: " + returnMsg, "Audit", TraceEventType.Information);
            }
            else
            {
                Log("CENTRACK INITIATING CALL --- ReturnLastError: called from registered app. NO MESSAGES.", "Audit", TraceEventType.Information);
            }
            // returnString is assigned even when nothing was queued, which overwrites the caller's
            // earlier text with null.
            returnString = returnMsg;
            return returnMsg;
        }

        /// <summary>
        /// Stores the handle as the event target for every instance, then sends the activation
        /// message and logs the window's reply. It always returns 0, even if the send failed or
        /// threw.
        /// </summary>
        public int RegisterWindowHandleById(int incomingHandle)
        {
            int retInt = 0;
            try
            {
                RegisteredWindowHandle = (IntPtr)incomingHandle;
                Log("RegisterWindowHandleById: Incoming handle = " + incomingHandle.ToString(), "Audit", TraceEventType.Information);
                // SendMessage waits for the window procedure, so registration blocks until the
                // application has handled the activation message.
                retInt = SendMessage((IntPtr)incomingHandle, WM_USER3_LEGACY_DRAVEZA_ACTIVATE, 0, 0);
                Log("RegisterWindowHandleById: Return value = " + retInt.ToString(), "Audit", TraceEventType.Information);
            }
            catch (Exception e)
            {
                Log(e.ToString(), "Exception", TraceEventType.Error);
            }
            return 0;
        }

        /// <summary>
        /// Looks the window up by class name only, with a null title, and stores the result. If no
        /// window is found the handle becomes IntPtr.Zero, which clears any earlier registration.
        /// It returns 0 in every case and sends no activation message.
        /// </summary>
        public int RegisterWindowHandleByName(String windowName)
        {
            try
            {
                RegisteredWindowHandle = FindWindow(windowName, null);
            }
            catch (Exception e)
            {
                Log(e.ToString(), "Exception", TraceEventType.Error);
            }
            return 0;
        }

        public int UnregisterWindowHandleByName(String windowName)
        {
            try
            {
                // As for a handle: the registration is cleared only when FindWindow finds the
                // registered window under this class name.
                if (RegisteredWindowHandle == FindWindow(windowName, null))
                {
                    RegisteredWindowHandle = IntPtr.Zero;
                    Log("UnregisterWindowHandleByName: Incoming name (" + windowName + ") matches. Success.", "Audit", TraceEventType.Information);
                }
            }
            catch (Exception e)
            {
                Log("UnregisterWindowHandleByName: " + e.ToString(), "Exception", TraceEventType.Error);
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Clears the registration only when the given handle is the one registered; a different
        /// handle leaves it in place and still returns 0.
        /// </summary>
        public int UnregisterWindowHandleById(int incomingHandle)
        {
            try
            {
                if (RegisteredWindowHandle == (IntPtr)incomingHandle)
                {
                    RegisteredWindowHandle = IntPtr.Zero;
                    Log("UnregisterWindowHandleById: Incoming handle (" + incomingHandle.ToString() + " matches. Success.", "Audit", TraceEventType.Information);
                }
            }
            catch (Exception e)
            {
                Log("UnregisterWindowHandleById: " + e.ToString(), "Exception", TraceEventType.Error);
                return 1;
            }

            return 0;
        }
        #endregion

        #region DRAVEZA Specific functions

        /// <summary>
        /// Handler attached to the shared port in the constructor. It logs the direction of each
        /// packet and hands the packet to ProcessIncomingPacket, and logs any exception here so it
        /// does not propagate back into the port's event raising.
        /// </summary>
        private void ibSerialPort_OnPacketReceived(object sender, IBSerialPort.PacketReceivedEventArgs args)
        {
            try
            {
                String log;
                Packet receivedPacket = args.PacketReceived;
                // A null packet is ignored without logging.
                if (receivedPacket == null)
                {
                    return;
                }

                // Outgoing packets are logged too, and ProcessIncomingPacket then discards them.
                if (receivedPacket.SentToFirmware)
                {
                    log = "DIBCOM.ibSerialPort_OnPacketReceived - Sent New Packet to firmware - calling ProcessIncomingPacket...";
                }
                else
                {
                    log = "DIBCOM.ibSerialPort_OnPacketReceived - Received New Packet from firmware - calling ProcessIncomingPacket...";
                }
                Log(log, "Audit", TraceEventType.Information);

                ProcessIncomingPacket(receivedPacket);
            }
            catch (Exception e)
            {
                Log(e.ToString(), "Exception", TraceEventType.Error);
            }
        }

        /// <summary>
        /// Turns packets from firmware into window messages. Only RegisterValuePacket instances are
        /// considered, so the sensor, intrusion and jam types tested below match only when they are
        /// such packets. Outgoing packets and packets with no register or value are dropped.
        /// </summary>
        private void ProcessIncomingPacket(Packet packet)
        {
            if (packet == null)
            {
                return;
            }

            try
            {
                // Packets sent to the firmware carry no event and are dropped.
                if (packet.SentToFirmware)
                {
                    return;
                }

                if (packet is RegisterValuePacket)
                {
                    RegisterValuePacket registerValuePacket = packet as RegisterValuePacket;
                    long incomingAddressLong = registerValuePacket.Address.ToLong();
                    byte? incomingRegister = registerValuePacket.Register;
                    byte? incomingRegisterValue = registerValuePacket.RegisterValue;
                    // Register is a byte?, so a null register prints as empty text in this line,
                    // before the null check below drops the packet.
                    Log("DIBCOM.ProcessingIncomingPacket: is register value packet - addr: " + registerValuePacket.Address.ToString() + " reg: " + registerValuePacket.Register.ToString(), "Audit", TraceEventType.Information);
                    // Sanity check - these have to be set else something wrong with the packet.
                    if (incomingRegister == null)
                    {
                        return;
                    }
                    if (incomingRegisterValue == null)
                    {
                        return;
                    }

                    int requestRegister;
                    // Any register packet from a controller with a pending read is treated as the
                    // read's reply and swallowed, whatever its type. The entry is removed only
                    // when the register matches; otherwise it stays, and packets from that
                    // controller keep being swallowed until a matching one arrives.
                    if (pendingRegisterReads.ContainsKey(registerValuePacket.Address.ToLong()))
                    {
                        if (pendingRegisterReads.TryGetValue(registerValuePacket.Address.ToLong(), out requestRegister))
                        {
                            if (requestRegister == registerValuePacket.Register.Value)
                            {
                                pendingRegisterReads.Remove(registerValuePacket.Address.ToLong());
                            }
                        }
                        // It might be a packet that was read for regiter readback
                        Log("DIBCOM.ProcessingIncomingPacket: Exit function. Register Read Packet detected.", "Audit", TraceEventType.Information);
                        return;
                    }
                     
                    // Five sensor-change types share one path: duplicate suppression first, then
                    // an open or close message.
                    if (packet is DrawerModuleSensorChangePacket || packet is ELMSensorChangePacket || packet is FlexDrawerSensorChangePacket || packet is SIASensorChangePacket || packet is SupplyCabinetSensorChangePacket)
                    {
                        Log("DIBCOM.ProcessingIncomingPacket: is SensorChangePacket - addr: " + registerValuePacket.Address.ToString() + " reg: " + registerValuePacket.Register.Value.ToString(), "Audit", TraceEventType.Information);

                        // Supply cabinet packets get an extra debug line showing the register, its
                        // value, the open flag and the data length.
                        if (packet is SupplyCabinetSensorChangePacket)
                        {
                            SupplyCabinetSensorChangePacket sensorPacket = packet as SupplyCabinetSensorChangePacket;
                            Log("*dbg Reg = " + sensorPacket.Register.Value + " Reg Value = " + sensorPacket.RegisterValue.Value + " is open = "+ sensorPacket.IsOpen + "length = "+sensorPacket.Data.Count , "Audit", TraceEventType.Information);
                        }

                        // Only open reports are checked for duplicates, so a close report is
                        // always forwarded.
                        if (currentOpenRegValuePacket != null && IsSensorOpenPacket(registerValuePacket) == true)
                        {
                            TimeSpan timeSinceLast;
                            // If either packet lacks a read time, the gap counts as zero, which
                            // falls inside the 3-second window; an otherwise matching packet
                            // without timestamps is therefore always a duplicate.
                            if (registerValuePacket.TimeReadOnPort != null)
                            {
                                if (currentOpenRegValuePacket.TimeReadOnPort != null)
                                {
                                    timeSinceLast = registerValuePacket.TimeReadOnPort.Value - currentOpenRegValuePacket.TimeReadOnPort.Value;
                                }
                                else
                                {
                                    timeSinceLast = new TimeSpan(0);
                                }
                            }
                            else
                            {
                                timeSinceLast = new TimeSpan(0);
                            }

                            // A duplicate needs the same address, register and value as the last
                            // forwarded packet, plus a gap under 3 seconds. For example, if an
                            // open at 10.0 s is forwarded, an identical open at 11.5 s (a 1.5 s
                            // gap) is dropped, while one at 13.2 s (3.2 s) is forwarded. A
                            // negative gap, from out-of-order times, also counts as under 3
                            // seconds.
                            if (currentOpenRegValuePacket.Register != null)
                            {
                                if (currentOpenRegValuePacket.RegisterValue != null)
                                {
                                    if (registerValuePacket.Register != null)
                                    {
                                        if (registerValuePacket.RegisterValue != null)
                                        {
                                            if (currentOpenRegValuePacket.Address.ToLong() == registerValuePacket.Address.ToLong())
                                            {
                                                if (currentOpenRegValuePacket.Register.Value == registerValuePacket.Register.Value)
                                                {
                                                    if ((currentOpenRegValuePacket.RegisterValue.Value == registerValuePacket.RegisterValue.Value) && (timeSinceLast.TotalSeconds < 3))
                                                    {
                                                        Log("****  DIBCOM.ProcessingIncomingPacket: Caught as DUPLICATE - addr: " + currentOpenRegValuePacket.Address.ToString() + "-" + registerValuePacket.Address.ToString() + "-" + currentOpenRegValuePacket.Register.Value.ToString() + "-" + registerValuePacket.Register.Value.ToString() + "-" + currentOpenRegValuePacket.RegisterValue.Value.ToString() + "-" + registerValuePacket.RegisterValue.Value.ToString(), "Audit", TraceEventType.Information);
                                                        return;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The stored packet is rebuilt from the raw bytes of every forwarded
                        // sensor change, open or close, and keeps its TimeReadOnPort. A dropped
                        // duplicate returns before this point, so it never refreshes the 3-second
                        // window; the window is measured from the last forwarded packet.
                        currentOpenRegValuePacket = new RegisterValuePacket(packet.Data);
                        currentOpenRegValuePacket.TimeReadOnPort = packet.TimeReadOnPort;

                        // This is an unchecked cast, so only the low 32 bits of the address long
                        // go into lParam.
                        int incomingAddress = (int)incomingAddressLong;

                        if (registerValuePacket.RegisterValue != null)
                        {
                            // IsSensorOpenPacket picks the message: open reports post
                            // WM_USER4_OPEN and everything else posts WM_USER5_CLOSE, both with
                            // the register number as wParam.
                            if (IsSensorOpenPacket(registerValuePacket) == true)
                            {
                                Log("****  DIBCOM.ProcessingIncomingPacket: sending OPEN message - addr: " + registerValuePacket.Address.ToString() + " reg: " + registerValuePacket.Register.Value.ToString(), "Audit", TraceEventType.Information);
                                PostMessage(RegisteredWindowHandle, WM_USER4_OPEN, registerValuePacket.Register.Value, incomingAddress);
                            }
                            else
                            {
                                Log("****  DIBCOM.ProcessingIncomingPacket: sending CLOSE message - addr: " + registerValuePacket.Address.ToString() + " reg: " + registerValuePacket.Register.Value.ToString(), "Audit", TraceEventType.Information);
                                PostMessage(RegisteredWindowHandle, WM_USER5_CLOSE, registerValuePacket.Register.Value, incomingAddress);
                            }
                        }
                    }
                    else if (packet is IntrusionAlertPacket)
                    {
                        // Intrusion alerts are forwarded every time, with no duplicate check, as
                        // WM_USER6_INTRUSION carrying the register and address.
                        Log("****  DIBCOM.ProcessingIncomingPacket: sending INTRUSION message - addr: " + registerValuePacket.Address.ToString() + " reg: " + registerValuePacket.Register.Value.ToString(), "Audit", TraceEventType.Information);
                        PostMessage(RegisteredWindowHandle, WM_USER6_INTRUSION, registerValuePacket.Register.Value, (int)registerValuePacket.Address.ToLong());
                    }
                    else if (packet is NewIntrusionAlertPacket)
                    {
                        Log("****  DIBCOM.ProcessingIncomingPacket: sending NEWINTRUSION message - addr: " + registerValuePacket.Address.ToString() + " reg: " + registerValuePacket.Register.Value.ToString(), "Audit", TraceEventType.Information);
                        // Both intrusion packet types post the same message number, so the message
                        // alone does not tell the window which type arrived.
                        PostMessage(RegisteredWindowHandle, WM_USER6_INTRUSION, registerValuePacket.Register.Value, (int)registerValuePacket.Address.ToLong());
                    }
                    else if (packet is SIAJamPacket)
                    {
                        Log("****  DIBCOM.ProcessingIncomingPacket: sending JamPacket message - addr: " + registerValuePacket.Address.ToString() + " reg: " + registerValuePacket.Register.Value.ToString(), "Audit", TraceEventType.Information);
                        // Jam reports post WM_USER8_JAM (1032), which is distinct from the
                        // exception message.
                        PostMessage(RegisteredWindowHandle, WM_USER8_JAM, registerValuePacket.Register.Value, (int)registerValuePacket.Address.ToLong());
                    }
                    else
                    {
                        // Any other register packet is only logged.
                        Log("DIBCOM.ProcessingIncomingPacket: no message being sent to Centrack - addr: " + registerValuePacket.Address.ToString() + " reg: " + registerValuePacket.Register.Value.ToString(), "Audit", TraceEventType.Information);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors here are logged, which queues them for ReturnLastError and posts the
                // exception message to the window.
                Log(e.ToString(), "Exception", TraceEventType.Error);
            }

        }

        /// <summary>
        /// Reads IsOpen from whichever of the five sensor-change types the packet is. Any other
        /// packet, including the plain RegisterValuePacket stored as currentOpenRegValuePacket,
        /// counts as not open.
        /// </summary>
        private bool IsSensorOpenPacket(Packet sensorPacket)
        {
            if (sensorPacket is DrawerModuleSensorChangePacket)
            {
                DrawerModuleSensorChangePacket openPacket = sensorPacket as DrawerModuleSensorChangePacket;
                return openPacket.IsOpen;
            }
            if (sensorPacket is ELMSensorChangePacket)
            {
                ELMSensorChangePacket openPacket = sensorPacket as ELMSensorChangePacket;
                return openPacket.IsOpen;
            }
            if (sensorPacket is FlexDrawerSensorChangePacket)
            {
                FlexDrawerSensorChangePacket openPacket = sensorPacket as FlexDrawerSensorChangePacket;
                return openPacket.IsOpen;
            }
            if (sensorPacket is SIASensorChangePacket)
            {
                SIASensorChangePacket openPacket = sensorPacket as SIASensorChangePacket;
                return openPacket.IsOpen;
            }
            if (sensorPacket is SupplyCabinetSensorChangePacket)
            {
                SupplyCabinetSensorChangePacket openPacket = sensorPacket as SupplyCabinetSensorChangePacket;
                return openPacket.IsOpen;
            }
            // Fallback for any packet outside the five sensor-change types.
            return false;
        }
        #endregion
    }
}
