/*
 * Wraps one serial port, opened at 4800 baud with 8 data bits, no parity and one stop bit on a
 * port name read from configuration, and is the channel for sending commands to firmware
 * controllers and decoding what comes back. Public methods build a Command through a creator and
 * run it with ExecuteCommand, which pushes each of its packets through SendPacket, waits for each
 * to be echoed and acknowledged, and logs a summary. The DataReceived handler feeds bytes one at a
 * time into ProcessByte. ProcessByte buffers them until Utility.TryToConvert yields a packet,
 * matches it against what was just written, hands it to the current command, answers
 * acknowledgement and sensor packets, and raises OnPacketReceived. The sending and receiving
 * threads share sentPacketStack, lastResponePacket, currentCommand, lastAckPacketsReceived and
 * pendingRegisterReads. Commands are spaced by a configurable gap measured from the previous
 * command's end time.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using DRAVEZA.Data.Commands;
using DRAVEZA.Data.Common;
using DRAVEZA.Data.Creators;
using DRAVEZA.Data.Packets;
using DRAVEZA.Data.Utilities;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace DRAVEZA
{
  /// <summary>
  /// Provides a singleton class that wraps the serial port and provides
  /// functionality around sending and receiving data on the serial port.
  /// Using this class is the only MAIN entry point into the firmware.
  /// </summary>
  public class IBSerialPort : System.IO.Ports.SerialPort
  {
    #region Fields and Properties

    /// <summary>
    /// The only instance of this singleton.
    /// </summary>
    private static readonly IBSerialPort instance = new IBSerialPort();

    /// <summary>
    /// Different packet types in addition to the base
    /// representing packets in tother formats...ie Flex or SIA
    /// </summary>
    private Dictionary<Type, Packet> lastAckPacketsReceived;

    /// <summary>
    /// These are private member variables related to the control of the serial port like
    /// baud rate, patity and data bits.
    /// </summary>
    private const int baudRate = 4800;
    /// <summary>
    /// Together with baudRate, these give the framing passed to the base SerialPort constructor.
    /// </summary>
    private const int dataBits = 8;
    private const System.IO.Ports.StopBits stopBits = System.IO.Ports.StopBits.One;
    private const System.IO.Ports.Parity parity = System.IO.Ports.Parity.None;

    /// <summary>  
    /// A reference to a command creator for the purpose of creating commands
    /// </summary>
    private CommandCreator cmdCreator = null;

    /// <summary>
    /// The absolute minimum time between two commands
    /// </summary>
    private double minTimeBetweenCmds = 0;

    /// <summary>
    /// Stack that holds the packets that have been sent
    /// </summary>
    private Stack<Packet> sentPacketStack;

    /// <summary>
    /// A reference to the current command being processed.
    /// </summary>
    private Command currentCommand = null;

    /// <summary>
    /// Holds the last responce packet that was sent that has not been 
    /// read on the serial port yet.
    /// </summary>
    private Packet lastResponePacket = null;

    /// <summary>
    /// Buffer of incoming bytes
    /// </summary>
    private List<byte> dataBuffer;

    /// <summary>
    /// The name of the serial port we are using
    /// </summary>
    private string serialPortName;

    /// <summary>
    /// Properties related to disposing of resources
    /// </summary>
    private bool _disposed = false;

    /// <summary>
    /// ProcessByte sets this when more than 200 buffered bytes fail to form a packet. While it is
    /// set, DataReceived discards bytes until one arrives more than 200 ms after the previous byte;
    /// that byte clears the flag and starts a new buffer.
    /// </summary>
    private bool badDataDetected = false;
    /// <summary>
    /// Updated for every byte read, whether processed or discarded, so the 200 ms quiet-gap test is
    /// measured from the most recent byte.
    /// </summary>
    private DateTime timeLastByteReceived;

    /// <summary>
    /// This is a list of RegisterReads in progress. 
    /// 
    /// There is an issue with not knowing what register a Read packet is associated
    /// with when coming in on the port.
    /// 
    /// For the purposes of being able to pass a register value back it is required
    /// that we know what register is being asked for.
    /// 
    /// This is a Dictionary of RegisterReads in progress. The long is the address of the device
    /// and the integer is the register the device was read for.  Those are the two identifiers
    /// that make a read unique.
    /// </summary>
    private Dictionary<long, int> pendingRegisterReads;
    #endregion

    #region Events
    /// <summary>
    /// Event to let consumers know when a packet was received.
    /// </summary>
    public event PacketReceivedHandler OnPacketReceived;
    /// <summary>
    /// Delegate to define the signature of the PacketReceivedHandler.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">The PacketReceivedEventArgs.</param>
    public delegate void PacketReceivedHandler(object sender, PacketReceivedEventArgs e);

    ///<summary>
    /// Event args to send with the event to trigger when a packet is received.
    ///</summary>
    public class PacketReceivedEventArgs : EventArgs
    {
      /// <summary>
      /// Create the PacketReceived EventArgs instance.
      /// </summary>
      /// <param name="packet">A DRAVEZA Packet.</param>
      public PacketReceivedEventArgs(Packet packet)
      {
        this.PacketReceived = packet;
      }
      /// <summary>
      /// The DRAVEZA Packet that was received by the IBSerialPort.
      /// </summary>
      public Packet PacketReceived { get; private set; }
    }
    #endregion

    #region Disposing
    /// <summary>
    /// Closes the port when the object is disposed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // _disposed is set before the shared instance is disposed. When this object is that
      // instance, the nested call finds the flag already set and goes straight to base.Dispose.
      if (!_disposed)
      {
        _disposed = true;
        if (disposing)
        {
          IBSerialPort.instance.Dispose();
        }
      }
      base.Dispose(disposing);
      Log($"{serialPortName} port closed", "State");
    }
    #endregion

    #region Singleton Code
    /// <summary>
    /// Held for the whole DataReceived read loop and for the caller-side updates to
    /// pendingRegisterReads and the sentPacketStack pop. The writes and polling waits in SendPacket
    /// and ExecuteCommand run outside it.
    /// </summary>
    private object myLock = new object();


    /// <summary>
    /// The only instance of the IBSerialPort class.
    /// </summary>
    public static IBSerialPort Instance
    {
      get
      {
        // The field is created by the static initializer, so the constructor, and with it opening
        // the port, runs when the type is first initialized. If the constructor throws, the
        // failure surfaces as a TypeInitializationException.
        return instance;
      }
    }
    #endregion

    #region Ctor/Init.
    /// <summary>
    /// GetComPort runs once for the base constructor argument and again in the body for
    /// serialPortName, so the configuration is read twice.
    /// </summary>
    public IBSerialPort() : base(GetComPort(),
                                 IBSerialPort.baudRate,
                                 IBSerialPort.parity,
                                 IBSerialPort.dataBits,
                                 IBSerialPort.stopBits)
    {

      // GetComPort already installed a log writer during the base call; this installs a fresh one.
      IBSerialPort.InitializeLogWriter();

      pendingRegisterReads = new Dictionary<long, int>();

      badDataDetected = false;
      timeLastByteReceived = DateTime.Now;
      // Failures here are logged and swallowed. ProcessByte and SendPacket recreate dataBuffer and
      // sentPacketStack if they are null, and pendingRegisterReads was already created before this
      // block.
      try
      {
        this.serialPortName = IBSerialPort.GetComPort();
        this.dataBuffer = new List<byte>();
        this.sentPacketStack = new Stack<Packet>();
        this.lastAckPacketsReceived = new Dictionary<Type, Packet>();
        this.minTimeBetweenCmds = IBSerialPort.GetMinTimeBetweenCommands();
      }
      catch (Exception ex)
      {
        IBSerialPort.Log(ex);
      }

      // The handlers are attached only after Open succeeds, so no DataReceived or ErrorReceived
      // event reaches this object for a port that failed to open.
      if (!base.IsOpen)
      {
        try
        {
          base.Open();
          base.DataReceived += IBSerialPort_DataReceived;
          base.ErrorReceived += IBSerialPort_ErrorReceived;
          IBSerialPort.Log($"{this.serialPortName} port opened successfully at {IBSerialPort.baudRate} baudRate, {IBSerialPort.parity} parity, {IBSerialPort.dataBits} dataBits, {IBSerialPort.stopBits} stopBit", "State");
        }
        catch (Exception ex)
        {
          // A port that cannot be opened is shown in a message box, logged and rethrown, so
          // construction fails.
          System.Windows.Forms.MessageBox.Show(ex.ToString());
          IBSerialPort.Log(ex);
          throw;
        }
      }
    }

    private static String GetComPort()
    {
      // The base constructor call runs this before the constructor body, so logging is set up
      // here first.
      IBSerialPort.InitializeLogWriter();
      // A missing key makes the AppSettings indexer return null, and calling ToString on it
      // throws, so the catch falls back to COM1. A present but empty value takes the second
      // fallback below.
      String val = String.Empty;
      try
      {
        val = ConfigurationManager.AppSettings["ComPort"].ToString();
      }
      catch (Exception)
      {
        val = "COM1";
        IBSerialPort.Log(new Exception("Application Configuration Setting 'ComPort' for found in App.Config."));
      }

      if (string.IsNullOrEmpty(val))
      {
        val = "COM1";
        IBSerialPort.Log(new Exception("Application Configuration Setting 'ComPort' for found in App.Config."));
      }
      return val;
    }

    /// <summary>
    /// Returns seconds, because callers use the value with AddSeconds; the default is 5. A missing
    /// key throws before parsing and keeps the initial 5. TryParse sets val to 0 on failure, so
    /// that branch restores 5.
    /// </summary>
    private static double GetCommandTimeout()
    {
      double val = 5;
      try
      {
        string commandTimeout = ConfigurationManager.AppSettings["CommandTimeout"].ToString();
        if (!double.TryParse(commandTimeout, out val))
        {
          val = 5;
          IBSerialPort.Log(new Exception("Application Configuration Setting 'CommandTimeout' error in App.Config or not formatted correctly."));
        }
      }
      catch (Exception)
      {
        IBSerialPort.Log(new Exception("Application Configuration Setting 'CommandTimeout' for found in App.Config or not formatted correctly."));
      }

      return val;
    }

    /// <summary>
    /// Milliseconds between the end of one command and the start of the next, compared with
    /// TotalMilliseconds in ExecuteCommand. The default is 2500, restored the same way as in
    /// GetCommandTimeout when the value is missing or does not parse.
    /// </summary>
    private static double GetMinTimeBetweenCommands()
    {
      double val = 2500;
      try
      {
        string minTimeBetweenCommands = ConfigurationManager.AppSettings["MinTimeBetweenCommands"].ToString();
        if (!double.TryParse(minTimeBetweenCommands, out val))
        {
          val = 2500;
          IBSerialPort.Log(new Exception("Application Configuration Setting 'MinTimeBetweenCommands' error in App.Config or not formatted correctly."));
        }
      }
      catch (Exception)
      {
        IBSerialPort.Log(new Exception("Application Configuration Setting 'MinTimeBetweenCommands' for found in App.Config or not formatted correctly."));
      }

      return val;
    }

    /// <summary>
    /// Milliseconds to sleep before some automatic replies, read from configuration on every call.
    /// A missing key returns 500 without logging; an unparsable value also falls back to 500 but is
    /// logged.
    /// </summary>
    private static int GetLegacyDelay()
    {
      int val = 500;
      string legacyDelay = String.Empty;
      try
      {
        legacyDelay = ConfigurationManager.AppSettings["LegacyAckDelay"].ToString();
      }
      catch (Exception)
      {
        //Throw away
        return val;
      }
      if (!int.TryParse(legacyDelay, out val))
      {
        val = 500;
        IBSerialPort.Log(new Exception("Application Configuration Setting 'LegacyAckDelay' for found in App.Config or not formatted correctly."));
      }

      return val;
    }

    /// <summary>
    /// Joins the message and the stack trace. Exceptions created only for logging were never
    /// thrown, so their StackTrace is null and only the message appears.
    /// </summary>
    private static void Log(Exception ex)
    {
      LogEntry entry = new LogEntry();
      entry.Message = ex.Message + ex.StackTrace;
      entry.Severity = TraceEventType.Error;
      entry.Categories.Add("DRAVEZA");
      entry.Categories.Add("Exception");
      entry.Priority = 100;
      Logger.Write(entry);
    }

    /// <summary>
    /// Information entry in the Commands category that carries a command's parameters as extended
    /// properties.
    /// </summary>
    private void Log(string message, Dictionary<string, object> commandProperties)
    {
      LogEntry entry = new LogEntry();
      entry.Severity = TraceEventType.Information;
      entry.Categories.Add("DRAVEZA");
      entry.Categories.Add("Commands");
      entry.Priority = 100;
      entry.Message = message;
      entry.ExtendedProperties = commandProperties;
      Logger.Write(entry);
    }

    /// <summary>
    /// Logs the bytes as hyphen-separated hex through BitConverter.ToString; for example {0x02,
    /// 0xA0} becomes "02-A0". The severity is Error here even for routine entries such as "Packet
    /// Received".
    /// </summary>
    private void Log(string message, List<byte> data)
    {
      LogEntry entry = new LogEntry();
      entry.Severity = TraceEventType.Error;
      entry.Categories.Add("DRAVEZA");
      entry.Categories.Add("Data");
      entry.Priority = 100;
      entry.Message = message;
      Dictionary<string, object> extendedProperties = new Dictionary<string, object>();
      extendedProperties.Add("Bytes", System.BitConverter.ToString(data.ToArray()));
      entry.ExtendedProperties = extendedProperties;
      Logger.Write(entry);
    }

    /// <summary>
    /// Static so the constructor and the static configuration readers can use it; the given
    /// category is added after the fixed DRAVEZA category.
    /// </summary>
    private static void Log(string message, string category)
    {
      LogEntry entry = new LogEntry();
      entry.Message = message;
      entry.Severity = TraceEventType.Information;
      entry.Categories.Add("DRAVEZA");
      entry.Categories.Add(category);
      entry.Priority = 100;
      Logger.Write(entry);
    }

    /// <summary>
    /// Builds a LogWriter from the configuration source and installs it on Logger. The false
    /// argument stops it from throwing when a writer is already set, so the repeated calls from
    /// GetComPort and the constructor replace the writer.
    /// </summary>
    private static void InitializeLogWriter()
    {
      // Create default LogWriter from configuration file.
      IConfigurationSource configurationSource =
          ConfigurationSourceFactory.Create();
      LogWriterFactory logFactory = new LogWriterFactory(configurationSource);
      Logger.SetLogWriter(logFactory.Create(), false);
    }
    #endregion

    #region Serial Events
    /// <summary>
    /// Serial line errors are only logged; the receive buffer and any pending command are left
    /// untouched.
    /// </summary>
    private void IBSerialPort_ErrorReceived(object sender, System.IO.Ports.SerialErrorReceivedEventArgs e)
    {
      IBSerialPort.Log(new Exception(string.Format("Communications Error in {0} port EventType = {1} Message =  '{2}'",
                                                   this.serialPortName,
                                                   e.EventType,
                                                   e.ToString())));
    }
    /// <summary>
    /// This receives the data you receive from the port
    /// </summary>
    private void IBSerialPort_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
    {
      try
      {
        // The whole read loop holds myLock, so bytes are processed in arrival order. ProcessByte,
        // the OnPacketReceived handlers, and the legacy-delay sleeps and writes done by
        // SendResponsePacket all run on this thread under the lock.
        lock (myLock)
        {
          while (this.BytesToRead > 0)
          {
            if (badDataDetected == true)
            {
              // Example: with bytes arriving 50 ms apart the gap never exceeds 200 ms, so every
              // byte is dropped. The first byte that arrives 250 ms after the previous one clears
              // the flag and is processed.
              TimeSpan timeSpan = DateTime.Now - timeLastByteReceived;
              if (timeSpan.TotalMilliseconds > 200)
              {
                badDataDetected = false;
                this.ProcessByte((byte)this.ReadByte());
              }
              else
              {
                this.ReadByte();
              }
              timeLastByteReceived = DateTime.Now;
            }
            else
            {
              timeLastByteReceived = DateTime.Now;
              this.ProcessByte((byte)this.ReadByte());
            }
          }
        }
      }
      catch (Exception ex)
      {
        // The exception is logged and not thrown again: on the serial event thread it would end
        // the process.
        IBSerialPort.Log(ex);
      }
    }

    /// <summary>
    /// Each byte is appended, and once the buffer holds at least 4 bytes the whole buffer is
    /// offered to Utility.TryToConvert again after every byte. pendingRegisterReads goes along with
    /// it so a register reply can be tied to its register.
    /// </summary>
    private void ProcessByte(byte incomingByte)
    {
      // Covers the case where the constructor's initialization block failed before creating the
      // buffer.
      if (this.dataBuffer == null)
      {
        this.dataBuffer = new List<byte>();
      }

      this.dataBuffer.Add(incomingByte);
      
      if (dataBuffer.Count < 4) //the minimum size of a feedback message
      {
        return;
      }

      Packet packet = null;

      packet = Utility.TryToConvert(this.dataBuffer, this.pendingRegisterReads);

      if (packet == null)
      {
        //The data we are receiving is possibly bad.  This will result in infinite processing
        //if we don't do something.  Log the data and then clear it out so we will stop processing
        //the data.
        if (this.dataBuffer.Count > 200)
        {
          // The buffer is dropped only after it grows past 200 bytes; for example, the 201st
          // unconverted byte clears it. badDataDetected then makes DataReceived skip input until a
          // 200 ms quiet gap.
          this.badDataDetected = true;
          this.dataBuffer.Clear();
        }
        return;
      }

      /* if we are here then we have a valid packet. */
      packet.TimeReadOnPort = DateTime.Now;

      // A converted packet equal to what this port just wrote is its own echo. It is marked
      // SentToFirmware, reported to listeners and logged, but it is neither passed to the command
      // nor answered. IsLastSentPacket also sets the sent packet's ReadOnPort, which releases
      // SendPacket's wait.
      if (this.IsLastSentPacket(packet.Data))
      {
        packet.SentToFirmware = true;
        if (this.OnPacketReceived != null)
        {
          PacketReceivedEventArgs packetEventArgs = new PacketReceivedEventArgs(packet);
          this.OnPacketReceived(this, packetEventArgs);
        }
        this.Log("Packet Received", packet.Data);
        this.dataBuffer.Clear();
        return;//If it was sent then we don't have to do anything else
      }

      // Anything else came from a controller, and the running command receives it before any
      // automatic reply goes out. currentCommand is not cleared when a command ends, so late
      // packets still reach the last command run.
      if (this.currentCommand != null)
      {
        this.currentCommand.ProcessReceivedPacket(packet); //pass the packet to the command for processing 
      }
         
      if (packet is FirmwareAckPacket)
      {
        // A copy of each acknowledgement is kept per concrete packet type, replacing the previous
        // one, so GetResponsePacket can later take byte 12 from the latest ack for that controller
        // type.
        List<byte> data = new List<byte>(packet.Data);
        if (lastAckPacketsReceived.ContainsKey(packet.GetType()))
        {
          lastAckPacketsReceived[packet.GetType()] = new FirmwareAckPacket(data);
        }
        else
        {
          lastAckPacketsReceived.Add(packet.GetType(),
                                     new FirmwareAckPacket(data));
        }
        FirmwareAckPacket ackPacket = packet as FirmwareAckPacket;
        // Only acks that ask for it are answered. The answer is built from the ack itself and the
        // stored ack of the same type, which at this point is the copy just stored.
        if (ackPacket.WantsAcknowledged)
        {
          this.SendResponsePacket(ackPacket);
        }
      } else if (packet is RegisterValuePacket || packet is OpenDrawerResponsePacket)
      {
        // An open-drawer response is rewrapped as the sensor-change packet type of its controller
        // so the register-value overload picks the matching ack. Controller types not listed here,
        // such as a non-sensor drawer module, get no reply.
        if (packet is OpenDrawerResponsePacket)
        {
          OpenDrawerResponsePacket openDrwRespPacket = packet as OpenDrawerResponsePacket;
          if (openDrwRespPacket.Address.Type == Constants.ControllerType.DrawerModule)
          {
            this.SendResponsePacket(new DrawerModuleSensorChangePacket(openDrwRespPacket.Data));
          } else if (openDrwRespPacket.Address.Type == Constants.ControllerType.ELM)
          {
            this.SendResponsePacket(new ELMSensorChangePacket(openDrwRespPacket.Data));
          } else if (openDrwRespPacket.Address.Type == Constants.ControllerType.Flex)
          {
            this.SendResponsePacket(new FlexDrawerSensorChangePacket(openDrwRespPacket.Data));
          } else if (openDrwRespPacket.Address.Type == Constants.ControllerType.SIA)
          {
            this.SendResponsePacket(new SIASensorChangePacket(openDrwRespPacket.Data));
          } else if (openDrwRespPacket.Address.Type == Constants.ControllerType.SupplyTower)
          {
            this.SendResponsePacket(new SupplyCabinetSensorChangePacket(openDrwRespPacket.Data));
          }
        }
        else
        {
          // A plain register value goes through the same overload; concrete types that overload
          // does not list produce no reply.
          this.SendResponsePacket(packet as RegisterValuePacket);
        }
      }

      if (this.OnPacketReceived != null)
      {
        PacketReceivedEventArgs packetEventArgs = null;
        // Listeners get the register-value form when FilterDuplicateSensorPacket returns one, and
        // otherwise the packet as converted. Either way exactly one event is raised per incoming
        // packet.
        Packet filteredPacket = this.FilterDuplicateSensorPacket(packet);
        if (filteredPacket != null)
        {
          packetEventArgs = new PacketReceivedEventArgs(filteredPacket);
          this.Log("Packet Received", filteredPacket.Data);
        } else
        {
          packetEventArgs = new PacketReceivedEventArgs(packet);
          this.Log("Packet Received", packet.Data);
        }

        this.OnPacketReceived(this, packetEventArgs);
      }

      // Clearing after each converted packet means the next packet is assembled from an empty
      // buffer.
      this.dataBuffer.Clear();
    }

    /// <summary>
    /// Maps a 26-byte sensor-change packet to the register-value packet class of the same
    /// controller, built from the same bytes. A null packet, null data, any other length or any
    /// other type returns null, which ProcessByte treats as forwarding the packet unchanged.
    /// </summary>
    private Packet FilterDuplicateSensorPacket(Packet sensorPacket)
    {
      if (sensorPacket == null)
        return null;

      if (sensorPacket.Data == null)
        return null;

      if (sensorPacket.Data.Count != 26)
        return null;

      if (sensorPacket is ELMSensorChangePacket)
      {
        return new ELMRegisterValuePacket(sensorPacket.Data);
      } else if (sensorPacket is SIASensorChangePacket)
      {
        return new SIARegisterValuePacket(sensorPacket.Data);
      } else if (sensorPacket is SupplyCabinetSensorChangePacket)
      {
        return new SupplyCabinetRegisterValuePacket(sensorPacket.Data);
      } else if (sensorPacket is DrawerModuleSensorChangePacket)
      {
        return new DrawerModuleRegisterValuePacket(sensorPacket.Data);
      } else if (sensorPacket is FlexDrawerSensorChangePacket)
      {
        return new FlexDrawerRegisterValuePacket(sensorPacket.Data);
      }

      return null;
    }

    /// <summary>
    /// Picks which stored ack to pair with a register-value or sensor packet by its concrete type.
    /// The is-checks run in order, so a type that matches several branches takes the first. A
    /// missing ack leaves ackPack null, and GetResponsePacket then uses its default high nibble.
    /// </summary>
    private void SendResponsePacket(RegisterValuePacket regChangePacket)
    {
      if (regChangePacket == null)
        return;

      // Nothing in this overload changes this flag, so every reply built here is preceded by the
      // legacy delay.
      bool pauseBeforeResponding = true;
      Packet ackPack = null;
      Packet packetToSend = null;
      if (regChangePacket is FlexDrawerSensorChangePacket)
      {
        this.lastAckPacketsReceived.TryGetValue(typeof(FlexDrawerOpenAckPacket), out ackPack);
        packetToSend = GetResponsePacket(ackPack, regChangePacket);
      }
      else if (regChangePacket is SIASensorChangePacket)
      {
        this.lastAckPacketsReceived.TryGetValue(typeof(SIADrawerOpenAckPacket), out ackPack);
        packetToSend = GetResponsePacket(ackPack, regChangePacket);
      }
      else if (regChangePacket is IntrusionAlertPacket)
      {
        // Intrusion, new-intrusion and jam packets all reuse the stored SIA drawer-open ack.
        this.lastAckPacketsReceived.TryGetValue(typeof(SIADrawerOpenAckPacket), out ackPack);
        packetToSend = GetResponsePacket(ackPack, regChangePacket);
      }
      else if (regChangePacket is NewIntrusionAlertPacket)
      {
        this.lastAckPacketsReceived.TryGetValue(typeof(SIADrawerOpenAckPacket), out ackPack);
        packetToSend = GetResponsePacket(ackPack, regChangePacket);
      }
      else if (regChangePacket is SIAJamPacket)
      {
        this.lastAckPacketsReceived.TryGetValue(typeof(SIADrawerOpenAckPacket), out ackPack);
        packetToSend = GetResponsePacket(ackPack, regChangePacket);
      }
      else if (regChangePacket is ELMSensorChangePacket)
      {
        this.lastAckPacketsReceived.TryGetValue(typeof(ELMOpenAckPacket), out ackPack);
        packetToSend = GetResponsePacket(ackPack, regChangePacket);
      }
      else if (regChangePacket is DrawerModuleSensorChangePacket)
      {
        this.lastAckPacketsReceived.TryGetValue(typeof(DrawerModuleOpenAckPacket), out ackPack);
        packetToSend = GetResponsePacket(ackPack, regChangePacket);
      }
      else if (regChangePacket is SupplyCabinetSensorChangePacket)
      {
        this.lastAckPacketsReceived.TryGetValue(typeof(SupplyCabinetOpenAckPacket), out ackPack);
        packetToSend = GetResponsePacket(ackPack, regChangePacket);
      }
      else if (regChangePacket is SIARegisterValuePacket)
      {
        this.lastAckPacketsReceived.TryGetValue(typeof(SIADrawerOpenAckPacket), out ackPack);
        packetToSend = GetResponsePacket(ackPack, regChangePacket);
      }
      else if (regChangePacket is FlexDrawerRegisterValuePacket)
      {
        this.lastAckPacketsReceived.TryGetValue(typeof(FlexDrawerOpenAckPacket), out ackPack);
        packetToSend = GetResponsePacket(ackPack, regChangePacket);
      }
      else if (regChangePacket is DrawerModuleRegisterValuePacket)
      {
        this.lastAckPacketsReceived.TryGetValue(typeof(DrawerModuleOpenAckPacket), out ackPack);
        packetToSend = GetResponsePacket(ackPack, regChangePacket);
      }
      else if (regChangePacket is ELMRegisterValuePacket)
      {
        this.lastAckPacketsReceived.TryGetValue(typeof(ELMOpenAckPacket), out ackPack);
        packetToSend = GetResponsePacket(ackPack, regChangePacket);
      }
      else if (regChangePacket is SupplyCabinetRegisterValuePacket)
      {
        this.lastAckPacketsReceived.TryGetValue(typeof(SupplyCabinetOpenAckPacket), out ackPack);
        packetToSend = GetResponsePacket(ackPack, regChangePacket);
      } else if (regChangePacket is NonSensorDrawerModuleRegisterValuePacket)
      {
        this.lastAckPacketsReceived.TryGetValue(typeof(NonSensorDrawerModuleOpenAckPacket), out ackPack);
        packetToSend = GetResponsePacket(ackPack, regChangePacket);
      }

      // Nothing is written when the type matched no branch or when GetResponsePacket rejected the
      // packet.
      if (packetToSend != null)
      {
        if (pauseBeforeResponding)
        {
          System.Threading.Thread.Sleep(GetLegacyDelay());
        }
        SendPacket(packetToSend);
      }
    }

    /// <summary>
    /// Answers an ack by reading its own bytes as the matching sensor-change packet. Only the ELM
    /// and drawer-module branches sleep first. Acks of other types, including the non-sensor
    /// drawer-module ack, send nothing.
    /// </summary>
    private void SendResponsePacket(FirmwareAckPacket firmwareAckPacket)
    {
      if (firmwareAckPacket == null)
        return;

      Packet ackPacket = null;
      Packet packetToSend = null;
      bool pauseBeforeResponding = false;
      if (firmwareAckPacket is FlexDrawerOpenAckPacket)
      {
        this.lastAckPacketsReceived.TryGetValue(typeof(FlexDrawerOpenAckPacket), out ackPacket);
        packetToSend = GetResponsePacket(ackPacket,
                                         new FlexDrawerSensorChangePacket(firmwareAckPacket.Data));
      }
      else if (firmwareAckPacket is SIADrawerOpenAckPacket)
      {
        this.lastAckPacketsReceived.TryGetValue(typeof(SIADrawerOpenAckPacket), out ackPacket);
        packetToSend = GetResponsePacket(ackPacket,
                                         new SIASensorChangePacket(firmwareAckPacket.Data));
      }
      else if (firmwareAckPacket is ELMOpenAckPacket)
      {
        pauseBeforeResponding = true;
        this.lastAckPacketsReceived.TryGetValue(typeof(ELMOpenAckPacket), out ackPacket);
        packetToSend = GetResponsePacket(ackPacket,
                                         new ELMSensorChangePacket(firmwareAckPacket.Data));
      }
      else if (firmwareAckPacket is DrawerModuleOpenAckPacket)
      {
        pauseBeforeResponding = true;
        this.lastAckPacketsReceived.TryGetValue(typeof(DrawerModuleOpenAckPacket), out ackPacket);
        packetToSend = GetResponsePacket(ackPacket,
                                         new DrawerModuleSensorChangePacket(firmwareAckPacket.Data));
      } else if (firmwareAckPacket is SupplyCabinetOpenAckPacket)
      {
        this.lastAckPacketsReceived.TryGetValue(typeof(SupplyCabinetOpenAckPacket), out ackPacket);
        packetToSend = GetResponsePacket(ackPacket,
                                         new SupplyCabinetSensorChangePacket(firmwareAckPacket.Data));
      }

      if (packetToSend != null)
      {
        if (pauseBeforeResponding)
        {
          System.Threading.Thread.Sleep(GetLegacyDelay());
        }
        SendPacket(packetToSend);
      }
    }

    /// <summary>
    /// Builds a 14-byte reply and then adds checksum bytes. Byte 0 is 1, and bytes 4 to 7 copy the
    /// first four bytes of the sensor packet. Byte 10 is 3, and byte 12 joins the stored ack's high
    /// nibble with the sensor byte's low nibble. The remaining bytes are 0.
    /// </summary>
    private Packet GetResponsePacket(Packet ackPacket, RegisterValuePacket regChangePacket)
    {
      if (regChangePacket == null)
        return null;

      // Byte 12 is read below, so 13 bytes is the smallest packet accepted.
      if (regChangePacket.Data.Count <= 12)
        return null;

      if (ackPacket != null)
      {
        this.Log("ackPacket = ", ackPacket.Data);
      }

      this.Log("sensorPacket = ", regChangePacket.Data);

      byte oldValue = 0x80; //Open all doors byte is default

      // An ack of 12 bytes or fewer is ignored, and the default high nibble stays.
      if (ackPacket != null && ackPacket.Data.Count > 12)
      {
        oldValue = ackPacket.Data[12]; // Data in position 12 is the panel type.  Which determines the Data in position 13. 13 is the number of doors.  So I need to take this number, currently in position 12, and and the open all doors with this nbyte to get the next byte which is the number of doors we should open.
      }

      byte sensorBytes = regChangePacket.Data[12];
      byte sensorLow = (byte) (sensorBytes & 0x0F);

      byte oldHigh = (byte) (oldValue & 0xF0);

      // Example: ack byte 12 = 0x83 and sensor byte 12 = 0x5C give oldHigh 0x80, sensorLow 0x0C
      // and openByte 0x8C. With no ack, the default yields the same 0x80 high nibble.
      byte openByte = (byte) (oldHigh | sensorLow);
      List<byte> data = new List<byte>(new byte[] { 1,
                                         0,
                                         0,
                                         0,
                                         regChangePacket.Data[0],
                                         regChangePacket.Data[1],
                                         regChangePacket.Data[2],
                                         regChangePacket.Data[3],
                                         0,
                                         0,
                                         3, //Position value = 3 means the flex controller will not respond.
                                         0,
                                         openByte,
                                         0,
                                        } );
      // The checksum bytes are added to this list in place before it is wrapped as a
      // ResponsePacket.
      Utility.AddCheckSumBytes(data);

      this.Log("responding - ", data);
        
      return new ResponsePacket(data);
    }
    #endregion

    #region Public Methods     
    //16 bytes in all
    public Command OpenFlexDrawer(ControllerAddress address, Constants.FlexDrawer drawer)
    {
      if (address.Type != Constants.ControllerType.Flex)
      {
        return null;
      }
      this.cmdCreator = new FlexDrawerOpenCreator(address, drawer);
      FlexDrawerOpenCommand cmd = cmdCreator.Create() as FlexDrawerOpenCommand;
      if (cmd == null)
        return null;

      // Blocks the calling thread through the minimum gap, every packet's acknowledgement wait and
      // any register-value wait.
      ExecuteCommand(cmd);

      var props = new Dictionary<string, object>();
      props.Add("ControllerAddress", address.ToString());
      props.Add("FlexDrawer", drawer);
      Log("FlexDrawer Open", props);

      return cmd;
    }
    //16 bytes in all
    public Command OpenDrawerModuleDrawer(ControllerAddress address, Constants.SensorDrawerModuleDrawer drawer)
    {
      if (address.Type != Constants.ControllerType.DrawerModule)
      {
        return null;
      }
      this.cmdCreator = new DrawerModuleOpenCreator(address, drawer);
      DrawerModuleOpenCommand cmd = cmdCreator.Create() as DrawerModuleOpenCommand;
      if (cmd == null)
        return null;

      ExecuteCommand(cmd);

      var props = new Dictionary<string, object>();
      props.Add("ControllerAddress", address.ToString());
      props.Add("SensorDrawerModuleDrawer", drawer);
      Log("DrawerModule Open", props);

      return cmd;
    }

    /// <summary>
    /// Same pattern, for a drawer module without sensors. SendResponsePacket has a register-value
    /// branch for this type, but the ack overload has none, so its acks get no automatic reply.
    /// </summary>
    public Command OpenNonSensorDrawerModuleDrawer(ControllerAddress address, Constants.NonSensorDrawerModuleDrawer drawer)
    {
      if (address.Type != Constants.ControllerType.NonSensorDrawerModule)
      {
        return null;
      }
      this.cmdCreator = new NonSensorDrawerModuleOpenCreator(address, drawer);
      NonSensorDrawerModuleOpenCommand cmd = cmdCreator.Create() as NonSensorDrawerModuleOpenCommand;
      if (cmd == null)
        return null;

      ExecuteCommand(cmd);

      var props = new Dictionary<string, object>();
      props.Add("ControllerAddress", address.ToString());
      props.Add("NonSensorDrawerModuleDrawer", drawer);
      Log("NonSensorDrawerModule Open", props);

      return cmd;
    }

    //24 Bytes in all.
    public Command IndexOpenSIADrawer(ControllerAddress address, Constants.SIADrawer drawer, Constants.SIAPosition position)
    {
      if (address.Type != Constants.ControllerType.SIA)
      {
        return null;
      }
      this.cmdCreator = new SIAIndexOpenCreator(address, drawer, position);
      SIAIndexOpenCommand cmd = cmdCreator.Create() as SIAIndexOpenCommand;
      if (cmd == null)
        return null;

      ExecuteCommand(cmd);

      var props = new Dictionary<string, object>();
      props.Add("ControllerAddress", address.ToString());
      props.Add("SIADrawer", drawer);
      props.Add("SIAPosition", position);
      Log("SIAIndex Open", props);

      return cmd;
    }
    //24 Bytes in all
    public Command IndexSIADrawer(ControllerAddress address, Constants.SIADrawer drawer, Constants.SIAPosition position)
    {
      if (address.Type != Constants.ControllerType.SIA)
      {
        return null;
      }
      this.cmdCreator = new SIAIndexCreator(address, drawer, position);
      SIAIndexCommand cmd = cmdCreator.Create() as SIAIndexCommand;
      if (cmd == null)
        return null;

      ExecuteCommand(cmd);

      var props = new Dictionary<string, object>();
      props.Add("ControllerAddress", address.ToString());
      props.Add("SIADrawer", drawer);
      props.Add("SIAPosition", position);
      Log("SIAIndex ", props);

      return cmd;
    }
    //16 bytes in all
    public Command NewOpenSIADrawer(ControllerAddress address, Constants.SIADrawer drawer)
    {
      if (address.Type != Constants.ControllerType.SIA)
      {
        return null;
      }
      this.cmdCreator = new NewSIAOpenCreator(address, drawer);
      NewSIAOpenCommand cmd = cmdCreator.Create() as NewSIAOpenCommand;
      if (cmd == null)
        return null;

      ExecuteCommand(cmd);

      var props = new Dictionary<string, object>();
      props.Add("ControllerAddress", address.ToString());
      props.Add("SIADrawer", drawer);
      Log("NewSIAOpen ", props);

      return cmd;
    }
    //Command in HEX for opening drawer 12 with index. 
    //APP TO DRAVEZA :MTX: 020006F3210101 0F 01 7F 0F 08 C2 00 00 158F 0001 02 00 41 13
    //DRAVEZA TO APP :MTX: 02000D0101210100F30F158F00000007 CB82 03

    //Command in HEX for opening drawer 12. 
    //APP TO DRAVEZA :MTX: 020006F3210101 0F 01 7F 0F 08 C2 00 00 158F 0001 FF 00 72 13
    //DRAVEZA TO APP :MTX: 02000D0101210100F30F158F00000006 CB81 03
      
    //24 Bytes in all
    public Command NewIndexOpenSIADrawer(ControllerAddress address, Constants.SIADrawer drawer, Constants.SIAPosition position, bool tamperDetect=false, bool jamDetect=false)
    {
      if (address.Type != Constants.ControllerType.SIA)
      {
        return null;
      }
      this.cmdCreator = new NewSIAIndexOpenCreator(address, drawer, position, tamperDetect, jamDetect);
      NewSIAIndexOpenCommand cmd = cmdCreator.Create() as NewSIAIndexOpenCommand;
      if (cmd == null)
        return null;

      ExecuteCommand(cmd);

      var props = new Dictionary<string, object>();
      props.Add("ControllerAddress", address.ToString());
      props.Add("SIADrawer", drawer);
      props.Add("SIAPosition", position);
      Log("SIAIndex Open", props);

      return cmd;
    }
    //24 Bytes in all.
    public Command OpenSIADrawer(ControllerAddress address, Constants.SIADrawer drawer)
    {
      if (address.Type != Constants.ControllerType.SIA)
      {
        return null;
      }
      this.cmdCreator = new SIAOpenCreator(address, drawer);
      SIAOpenCommand cmd = cmdCreator.Create() as SIAOpenCommand;
      if (cmd == null)
        return null;

      ExecuteCommand(cmd);

      var props = new Dictionary<string, object>();
      props.Add("ControllerAddress", address.ToString());
      props.Add("SIADrawer", drawer);
      Log("SIAOpen Open", props);

      return cmd;
    }
    //60 Byte in all
    public Command OpenELM(ControllerAddress address, Constants.ELM position)
    {
      if (address.Type != Constants.ControllerType.ELM)
      {
        return null;
      }
      this.cmdCreator = new ELMOpenCreator(address, position);
      ELMOpenCommand cmd = cmdCreator.Create() as ELMOpenCommand;
      if (cmd == null)
        return null;

      ExecuteCommand(cmd);
      SendPacket(new EndCommandPacket(address));

      var props = new Dictionary<string, object>();
      props.Add("ControllerAddress", address.ToString());
      props.Add("ELM", position);
      Log("ELMOpen Open", props);

      return cmd;
    }
    //44 Bytes in all
    public Command OpenSupplyCabinetDoor(ControllerAddress address, Constants.SupplyCabinetTower position)
    {
      if (address.Type != Constants.ControllerType.SupplyTower)
      {
        return null;
      }
      this.cmdCreator = new SupplyCabinetOpenCreator(address, position);
      SupplyCabinetOpenCommand cmd = cmdCreator.Create() as SupplyCabinetOpenCommand;
      if (cmd == null)
        return null;

      ExecuteCommand(cmd);

      var props = new Dictionary<string, object>();
      props.Add("ControllerAddress", address.ToString());
      props.Add("SC Door", position);
      Log("Supply Cabinet Door Open", props);

      return cmd;
    }

    /// <summary>
    /// Sends the end-transaction command to a supply tower address; other controller types return
    /// null without sending.
    /// </summary>
    public Command LockSupplyCabinetDoors(ControllerAddress address)
    {
      if (address.Type != Constants.ControllerType.SupplyTower)
      {
        return null;
      }
      this.cmdCreator = new EndTransactionCreator(address);
      EndTransactionCommand cmd = cmdCreator.Create() as EndTransactionCommand;
      if (cmd == null)
        return null;

      ExecuteCommand(cmd);

      var props = new Dictionary<string, object>();
      props.Add("ControllerAddress", address.ToString());
      Log("EndTransaction", props);

      return cmd;
    }
    //12 bytes in all
    public Command ReadRegister(ControllerAddress address, int register, out byte? value, bool specialReg = false)
    {
      value = null;
      if (address == null)
      {
        return null;
      }
      this.cmdCreator = new RegisterReadCreator(address, register, specialReg);
      RegisterReadCommand cmd = cmdCreator.Create() as RegisterReadCommand;
      if (cmd == null)
        return null;

      lock (myLock)
      {
        if (this.pendingRegisterReads == null)
        {
          this.pendingRegisterReads = new Dictionary<long, int>();
        }
        // Dictionary.Add throws on a duplicate key, so an existing entry for this address is
        // removed first and replaced.
        if (this.pendingRegisterReads.ContainsKey(address.ToLong()))
        {
          this.pendingRegisterReads.Remove(address.ToLong());
        }
        this.pendingRegisterReads.Add(address.ToLong(), register);
      }

      // Runs outside the lock so DataReceived can take myLock and process the reply while this
      // thread waits.
      ExecuteCommand(cmd);

      lock (myLock)
      {
        if (this.pendingRegisterReads != null)
        {
          this.pendingRegisterReads.Remove(address.ToLong());
        }
      }

      var props = new Dictionary<string, object>();
      props.Add("ControllerAddress", address.ToString());
      props.Add("Register", register);
      Log("ReadRegister", props);

      // Read after ExecuteCommand returns, so it holds whatever the command collected before its
      // wait ended, or null on timeout.
      value = cmd.Value;
      return cmd;
    }
    //12 bytes in all
    public int GetMajorFWVersion(ControllerAddress address)
    {
      if (address == null)
      {
        return 0;
      }
      this.cmdCreator = new RegisterReadCreator(address, 0, true);
      RegisterReadCommand cmd = cmdCreator.Create() as RegisterReadCommand;
      if (cmd == null)
        return 0;

      lock (myLock)
      {
        if (this.pendingRegisterReads == null)
        {
          this.pendingRegisterReads = new Dictionary<long, int>();
        }
        if (this.pendingRegisterReads.ContainsKey(address.ToLong()))
        {
          this.pendingRegisterReads.Remove(address.ToLong());
        }
        this.pendingRegisterReads.Add(address.ToLong(), 0);
      }

      ExecuteCommand(cmd);

      lock (myLock)
      {
        if (this.pendingRegisterReads != null)
        {
          this.pendingRegisterReads.Remove(address.ToLong());
        }
      }

      var props = new Dictionary<string, object>();
      props.Add("ControllerAddress", address.ToString());
      props.Add("Register", 0);
      Log("ReadRegister", props);

      if (cmd.Value.HasValue)
        return cmd.Value.Value;

      return 0;
    }

    /// <summary>
    /// No pending-read entry is made because no value is read back; the caller inspects the
    /// returned command's status.
    /// </summary>
    public Command WriteToRegister(ControllerAddress address, int register, byte registerValue)
    {
      if (address == null)
      {
        return null;
      }
      this.cmdCreator = new RegisterWriteCreator(address, register, registerValue);
      RegisterWriteCommand cmd = cmdCreator.Create() as RegisterWriteCommand;
      if (cmd == null)
        return null;

      ExecuteCommand(cmd);

      var props = new Dictionary<string, object>();
      props.Add("ControllerAddress", address.ToString());
      props.Add("Register", register);
      props.Add("RegisterValue", registerValue);
      Log("WriteToRegister", props);

      return cmd;
    }

    /// <summary>
    /// Runs one command to completion on the caller's thread. It waits until minTimeBetweenCmds has
    /// passed since the previous command's EndTime, makes cmd current, sends each packet it yields
    /// through SendPacket, and then waits while the command still wants a register value.
    /// </summary>
    private void ExecuteCommand(Command cmd)
    {
      if (cmd == null)
        return;

      // Read from configuration on each call, so a changed setting applies to the next command.
      double commandTimeout = IBSerialPort.GetCommandTimeout();

      // timeoutDate is taken before the gap wait and the sends, so both count against the
      // register-value wait below. Example: a 5 s timeout with a 2.5 s gap wait and 1 s of sends
      // leaves about 1.5 s for the reply.
      DateTime timeoutDate = DateTime.Now;

      if (this.currentCommand != null)
      {
        // Example: with the default 2500 ms and the previous EndTime 1000 ms ago, this polls every
        // 10 ms for about 1500 ms more. The first command finds no currentCommand and starts at
        // once.
        TimeSpan timeElapsed = DateTime.Now - this.currentCommand.EndTime;
        while (timeElapsed.TotalMilliseconds < this.minTimeBetweenCmds)
        {
          System.Threading.Thread.Sleep(10);
          timeElapsed = DateTime.Now - this.currentCommand.EndTime;
        }
      }

      cmd.StartTime = DateTime.Now;
      // Set before any packet is written so ProcessByte routes the replies to this command.
      this.currentCommand = cmd;

      Packet packetToSend = null;
      // A null from GetNextPacket ends the loop. SendPacket returns only after an ack or a
      // timeout, so packets go out strictly one after another.
      while ((packetToSend = cmd.GetNextPacket()) != null)
      {
        SendPacket(packetToSend);
      }

      // Polls every 10 ms. The receive thread reaches the command only through
      // ProcessReceivedPacket, and the deadline ends the wait whether or not a value arrived.
      while (cmd.WaitForRegValuePacket && timeoutDate.AddSeconds(commandTimeout) > DateTime.Now)
      {
        System.Threading.Thread.Sleep(10);
      }

      // The next command's minimum gap is measured from this time.
      cmd.EndTime = DateTime.Now;

      this.LogCommandEndSummary(cmd);

      return;
    }

    /// <summary>
    /// Writes the status, the type, the start and end times in the round-trip "o" format, and every
    /// packet in the command's to-send, sent and processed lists. Each item is a separate
    /// Information entry between the start and end markers. A status other than the five listed
    /// logs no status line.
    /// </summary>
    private void LogCommandEndSummary(Command cmd)
    {
      Log("***Start Command Result Summary***", "Information");
      if (cmd == null)
      {
        Log("Command object null", "Information");
        Log("***End Command Result Summary***", "Information");
        return;
      }

      if (cmd.Status == Constants.CommandStatus.InProgess)
      {
        Log("Command Status: In Progess", "Information");
      }
      else if (cmd.Status == Constants.CommandStatus.NotStarted)
      {
        Log("Command Status: Not Started", "Information");
      }
      else if (cmd.Status == Constants.CommandStatus.Success)
      {
        Log("Command Status: Success", "Information");
      }
      else if (cmd.Status == Constants.CommandStatus.Timeout)
      {
        Log("Command Status: Timeout", "Information");
      }
      else if (cmd.Status == Constants.CommandStatus.Unknown)
      {
        Log("Command Status: Unknown", "Information");
      }

      Log("Command Type: " + cmd.GetType().ToString(), "Information");
      Log("Command Start Time: " + cmd.StartTime.ToString("o"), "Information");
      Log("Command End Time: " + cmd.EndTime.ToString("o"), "Information");

      Log("Packets To Send", "Information");
      foreach (Packet p in cmd.PacketsToSend)
      {
        this.LogPacketInfo(p);
      }

      Log("Packets Sent", "Information");
      foreach (Packet p in cmd.PacketsSent)
      {
        this.LogPacketInfo(p);
      }
      
      Log("Packets Processed", "Information");
      foreach (Packet p in cmd.PacketsProcessed)
      {
        this.LogPacketInfo(p);
      }
      Log("***End Command Result Summary***", "Information");
    }

    /// <summary>
    /// Logs the common Packet flags. Through reflection it then logs IsOpen, Address, Register and
    /// RegisterValue when the concrete packet type has a public property of that name, and finally
    /// the bytes as hex.
    /// </summary>
    private void LogPacketInfo(Packet p)
    {
      if (p == null)
        return;

      Log("Packet Type: " + p.GetType().ToString(), "Information");
      Log("Packet AckReceived: " + p.AckReceived.ToString(), "Information");
      Log("Packet IsResponsePacket: " + p.IsResponse.ToString(), "Information");
      Log("Packet ReadOnPort: " + p.ReadOnPort.ToString(), "Information");
      Log("Packet SentToFirmware: " + p.SentToFirmware.ToString(), "Information");
      Log("Packet Did TimeOut: " + p.TimedOut, "Information");

      //should log any Packet Time stamps.
      if (p.TimeReadOnPort != null)
      {
        Log("Packet TimeReadOnPort: " + p.TimeReadOnPort.Value.ToString("o"), "Information");
      }
      else
      {
        Log("Packet TimeReadOnPort: NA", "Information");
      }

      // See if this packet has any properties we need to log.

      System.Reflection.PropertyInfo prop = p.GetType().GetProperty("IsOpen");
      if (prop != null)
      {
        // The value is cast straight to bool, so this expects IsOpen to be a bool property.
        bool val = (bool)prop.GetValue(p, null);
        Log("Packet IsOpen: " + val.ToString(), "Information");
      }

      prop = p.GetType().GetProperty("Address");
      if (prop != null)
      {
        ControllerAddress address = prop.GetValue(p, null) as ControllerAddress;
        if (address != null)
        {
          Log("Packet Address: " + address.ToString(), "Information");
        }
      }

      prop = p.GetType().GetProperty("Register");
      if (prop != null)
      {
        // The as byte? conversion yields null when the property does not hold a byte, so such
        // values are skipped instead of throwing.
        byte? register = prop.GetValue(p, null) as byte?;
        if (register != null)
        {
          Log("Packet Register: " + register.Value, "Information");
        }
      }

      prop = p.GetType().GetProperty("RegisterValue");
      if (prop != null)
      {
        byte? val = prop.GetValue(p, null) as byte?;
        if (val != null)
        {
          Log("Packet RegisterValue: " + val.Value, "Information");
        }
      }

      string data = string.Empty;
      foreach (byte b in p.Data)
      {
        // ToString("X") gives one or two hex digits for a byte, and both cases become a
        // 0x-prefixed pair. For example, 10 gives "A" and becomes "0x0A", and 200 gives "C8" and
        // becomes "0xC8".
        string hex = b.ToString("X");
        if (hex.Length == 1)
        {
          hex = "0x0" + hex;
        }
        else if (hex.Length == 2)
        {
          hex = "0x" + hex;
        }
        data += hex + " ";
      }
      Log("Packet Data: " + data, "Information");
    }

    /// <summary>
    /// Writes one packet. A response packet is written at once and remembered in lastResponePacket
    /// for echo matching, with no waiting. Any other packet waits for an empty stack and is pushed
    /// and written. It is then rewritten every 1000 ms until it is marked both ReadOnPort and
    /// AckReceived or the command timeout passes, and then it is popped.
    /// </summary>
    private void SendPacket(Packet packetToSend)
    {
      if (packetToSend == null)
        return;

      // A packet with no bytes is ignored and is not pushed, so it leaves no state behind.
      if (packetToSend.Data.Count == 0)
        return;

      if (this.sentPacketStack == null)
      {
        this.sentPacketStack = new Stack<Packet>();
      }

      // Reset so that a packet object sent again has to see a fresh echo.
      packetToSend.ReadOnPort = false;
      if (packetToSend.IsResponse)
      {
        this.lastResponePacket = packetToSend;
        try
        {
          // Replies sent from ProcessByte run on the receive thread under myLock, and waiting
          // there for an echo would block the thread that reads it.
          this.Write(packetToSend.Data.ToArray(), 0, packetToSend.Data.Count);
        }
        catch (Exception e)
        {
          Log(e);
          throw;
        }
        return;
      }

      // The stack works as a one-slot gate. A second sender polls every 10 ms, logging on each
      // poll, until the first packet is popped.
      while (this.sentPacketStack.Count > 0)
      {
        System.Threading.Thread.Sleep(10	/*milliseconds*/);
        Log("waiting for packet stack to be empty", "Information");
      }

      this.sentPacketStack.Push(packetToSend);
      try
      {
        this.Write(this.sentPacketStack.Peek().Data.ToArray(), 0, this.sentPacketStack.Peek().Data.Count);
      }
      catch (Exception e)
      {
        Log(e);
        throw;
      }

      double commandTimeout = IBSerialPort.GetCommandTimeout();

      DateTime timeoutDate = DateTime.Now.AddSeconds(commandTimeout);
      DateTime retryDate = DateTime.Now.AddMilliseconds(1000);

      // Both flags must be true to stop waiting; this class itself sets ReadOnPort in
      // IsLastSentPacket when the echo arrives.
      while ((!this.sentPacketStack.Peek().ReadOnPort || !this.sentPacketStack.Peek().AckReceived) && timeoutDate > DateTime.Now)
      {
        // Example: with a 5 s timeout the packet is written once and then resent about four times
        // at roughly 1 s intervals before the loop gives up.
        if (retryDate < DateTime.Now)
        {
          try
          {
            Log("resending packet - retry time reached", "Information");
            this.Write(this.sentPacketStack.Peek().Data.ToArray(), 0, this.sentPacketStack.Peek().Data.Count);
            retryDate = DateTime.Now.AddMilliseconds(1000);
          }
          catch (Exception e)
          {
            Log(e);
            throw;
          }
        }
        System.Threading.Thread.Sleep(10);
      }

      // After a timeout the packet is flagged TimedOut and logged, and the method still returns
      // normally, so the command goes on to its next packet.
      if (timeoutDate < DateTime.Now)
      {
        //TIMEOUT
        this.sentPacketStack.Peek().TimedOut = true;
        Log(new Exception("Timeout occurred"));
      }
      // The receive thread peeks at the stack under myLock, so the pop takes it too.
      lock (myLock)
      {
        if (this.sentPacketStack.Count > 0)
        {
          // Popping empties the gate so the next waiting sender can push its packet.
          this.sentPacketStack.Pop();
        }
      }
    }

    /// <summary>
    /// Decides whether incoming bytes are the echo of what this port wrote. It checks the last
    /// response packet first and then the packet on top of the stack, comparing byte for byte. A
    /// packet already marked ReadOnPort no longer matches, so a later identical packet is treated
    /// as incoming from a controller.
    /// </summary>
    private bool IsLastSentPacket(List<byte> data)
    {
      if (data == null)
        return false;

      if (this.lastResponePacket != null && !this.lastResponePacket.ReadOnPort && data.SequenceEqual(this.lastResponePacket.Data))
      {
        // Marking it read means a second identical packet is not taken as the same echo.
        this.lastResponePacket.ReadOnPort = true;
        return true;
      }

      if (this.sentPacketStack == null)
        return false;

      if (this.sentPacketStack.Count > 0)
      {
        Packet packetOnTopOfStack = this.sentPacketStack.Peek();
        if (packetOnTopOfStack == null)
          return false;

        if (packetOnTopOfStack.Data == null)
          return false;

        if (!packetOnTopOfStack.ReadOnPort)
        {
          // The comparison result is stored in ReadOnPort, which is what releases SendPacket's
          // wait loop once AckReceived is also set.
          packetOnTopOfStack.ReadOnPort = data.SequenceEqual(packetOnTopOfStack.Data);
          return packetOnTopOfStack.ReadOnPort;
        }
      }
      return false;
    }
    #endregion
  }
}
