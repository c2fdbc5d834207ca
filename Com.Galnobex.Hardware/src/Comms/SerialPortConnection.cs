/*
 * Connects to a device over a serial port and turns its newline-terminated lines into
 * SerialDataReceived events. Start connects at once, to a named port or by scanning, unless no
 * port is named and TimeoutMsecs is positive. In that case it starts a repeating timer whose
 * callback tries to connect while no port is open and otherwise raises Timeout after a startup
 * grace period. AttemptReconnect closes any open port and opens the named one or the first
 * openable port not ignored. TryConnect attaches the handlers before opening and raises Ready
 * shortly after. Write failures and port errors surface as PortError.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO.Ports;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Common.Interfaces.Pattern;
using Com.Galnobex.Common.Threading;
using Com.Galnobex.Hardware.Args;
using Com.Galnobex.Hardware.Extensions;
using Com.Galnobex.Hardware.Interfaces.Comms;
using Com.Galnobex.Logging.Interfaces.Pattern;

namespace Com.Galnobex.Hardware.Comms;

public class SerialPortConnection : ISerialPortConnection
{
    private SerialPortSettings settings;
    private readonly IGalnobexLogger? logger;


    private SerialPort? _serialPort;
    private RestrictedRepeatTimer? _timer;
    /// <summary>
    /// Marks when StartTimer ran; Timeout is held back until StartDelay ms after it.
    /// </summary>
    private int _startTicks;
    private bool _enableCheck;
    private const int StartDelay = 2000;
    private bool _disposed;
    private string? _comPortSetting;
    /// <summary>
    /// Set during AttemptReconnect, so timer ticks that arrive meanwhile return early.
    /// </summary>
    private bool _inConnect;
    private bool _selfRepairMode;
    /// <summary>
    /// Upper-cased names skipped when scanning; a named port is used even if listed here.
    /// </summary>
    private readonly List<string> _ignorePorts;

    public SerialPortConnection(SerialPortSettings settings, IGalnobexLogger logger)
    {
        this.settings = settings;
        this.logger = logger;
        this._ignorePorts = new List<string>();
    }


    public bool Start(string? comPort = null)
    {
        this._comPortSetting = comPort;
        // A null port means scan mode, where the timer, if enabled, keeps retrying the connection.
        this._selfRepairMode = comPort == null;
        if (this.settings.TimeoutMsecs > 0 && this._selfRepairMode)
        {
            this.StartTimer(this.settings.TimeoutMsecs);
        }
        else
        {
            // With a named port, or with TimeoutMsecs of 0 or less, one connection attempt runs
            // synchronously here and Start starts no timer.
            this.KickOffConnect();
        }

        return true;
    }

    public static async Task<ComPortCheckInfo?> IsComPortPermittedAsync(string? comPort, IGalnobexLogger? logger,
        string[] idRestrictStrings, string[] ignoreIds)
    {
        // Null means no check was made: no port, no restriction strings, or no info found for the
        // port.
        if (comPort == null || idRestrictStrings.Length == 0) return null;
        var comPortInfo = await comPort.GetComPortInfoAsync(logger, ignoreIds);
        if (comPortInfo == null) return null;
        var (id, name) = comPortInfo.Value;
        // A port with no name is approved; otherwise any restriction string found in the name,
        // ignoring case, approves it, e.g. "usb" matches "USB Serial Device".
        var approved =
            !name.HasValue(true) ||
            idRestrictStrings.Any(s => name.Contains(s, StringComparison.InvariantCultureIgnoreCase));
        return new ComPortCheckInfo(id, name, approved);
    }

    public void Stop()
    {
        this._timer?.Dispose();
        this._timer = null;
        if (this._serialPort != null)
        {
            this._serialPort.Close();
            this._serialPort.Dispose();
            this._serialPort = null;
        }
    }

    public void Ignore(string comPort)
    {
        // Stored upper-cased to match the upper-cased names AttemptReconnect compares against.
        this._ignorePorts.Add(comPort.ToUpperInvariant());
    }

    public string? Identifier { get; private set; }
    public string? ComPort { get; private set; }
    public bool IsOk => this._serialPort != null;

    private SerialPort? TryConnect(string comPort)
    {
        SerialPort? serial = null;
        try
        {
            // 8 data bits, no parity and one stop bit at the configured baud rate; handlers are
            // attached before Open.
            serial = new SerialPort(comPort, this.settings.BaudRate, Parity.None, 8, StopBits.One);
            serial.DataReceived += this.SerialPortOnDataReceived;
            serial.ErrorReceived += this.SerialPortOnErrorReceived;
            serial.DtrEnable = this.settings.DtrEnable;
            serial.RtsEnable = this.settings.RtsEnable;
            serial.Open();
            // let ready through after a short delay to give us the chance to turn of the LED etc.
            Task.Delay(300).ContinueWith(_ => this.Ready.TryFire(this));
            return serial;
        }
        catch (Exception e)
        {
            this.logger?.ExceptionCallerLog(e, "Exception opening serial port on " + comPort);
            // On failure the partly built port is disposed, and the null result lets the scan move
            // to the next port.
            serial?.Dispose();
        }

        return null;
    }


    private void SerialPortOnErrorReceived(object? sender, [SuppressMessage("ReSharper", "UnusedParameter.Local")] SerialErrorReceivedEventArgs eventArgs)
    {
        this.PortError.TryFire(this);
    }

    [SuppressMessage("Design", "MA0051:Method is too long", Justification = "<Pending>")]
    private void TimerCallback()
    {
        if (this._inConnect)
        {
            this.logger?.TraceCallerLog("Still connecting - abandoning timer event processing");
            return;
        }

        if (this._serialPort == null)
        {
            this.logger?.TraceCallerLog("No connection - attempting to connect now");
            // Reconnecting is paced by the timer: one attempt per tick until a port opens.
            this.AttemptReconnect();
            return;
        }

        if (!this._enableCheck)
        {
            // The grace check runs only until it first passes; after that, every tick with an open
            // port raises Timeout.
            if (Environment.TickCount - this._startTicks < StartDelay)
            {
                return;
            }

            this._enableCheck = true;
        }

        try
        {
            this.logger?.TraceCallerLog("Firing timeout");
            this.Timeout.TryFire(this);
        }
        catch (Exception e)
        {
            this.logger?.ExceptionCallerLog(e, "Exception when processing timeout");
        }
    }

    private void AttemptReconnect()
    {
        try
        {
            this._inConnect = true;
            // Any open port is closed first, so a failed attempt leaves no port open.
            this.ClosePort();
            var comPorts = SerialPort.GetPortNames().Select(s => s.ToUpper()).ToArray();
            if (comPorts.SafeCount() == 0)
            {
                this.logger?.WarningCallerLog("No COM ports available");
                return;
            }

            if (!this._comPortSetting.HasValue(true))
            {
                // Ports are taken in the order GetPortNames returns them, stopping at the first
                // that opens.
                foreach (var comPort in comPorts)
                {
                    if (!this._ignorePorts.Contains(comPort))
                    {
                        this._serialPort = this.TryConnect(comPort);
                        if (this._serialPort != null)
                        {
                            this.ComPort = comPort;
                            break;
                        }
                    }
                }
            }
            else if (comPorts.Contains(this._comPortSetting))
            {
                // A named port is tried only if listed, and the setting must equal the upper-cased
                // name, e.g. "COM3" rather than "com3".
                this._serialPort = this.TryConnect(this._comPortSetting);
                this.ComPort = this._comPortSetting;
            }
        }
        catch (Exception e)
        {
            this.logger?.ExceptionCallerLog(e, "Exception opening serial port on " + this._comPortSetting);
        }
        finally
        {
            // Cleared on every exit path, including the early return when no ports exist.
            this._inConnect = false;
        }
    }

    private void SerialPortOnDataReceived(object? sender, SerialDataReceivedEventArgs args)
    {
        try
        {
            // Reads every line the event brought; the device must end each message with a newline.
            do
            {
                var data = this._serialPort?.ReadLine().Trim();
                // Blank lines are dropped instead of raised as events.
                if (data.HasValue(true))
                {
                    this.SerialDataReceived.TryFire(this, new SerialPortOpsEventArgs(data));
                }
            }
            while (this._serialPort?.BytesToRead > 0);
        }
        catch (Exception e)
        {
            this.logger?.ExceptionCallerLog(e, "Exception reading from serial port");
        }
    }

    private void ClosePort()
    {
        try
        {
            if (this._serialPort != null)
            {
                this._serialPort.Close();
                this._serialPort.Dispose();
                this._serialPort = null;
            }
        }
        catch (Exception e)
        {
            this.logger?.ExceptionCallerLog(e, "Exception attempting to close port");
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!this._disposed)
        {
            this._disposed = disposing;
            this.Stop();
        }
    }

    public bool Send(string data)
    {
        // No open port or blank data returns false without raising PortError.
        if (this._serialPort == null || !data.HasValue(true))
        {
            return false;
        }

        try
        {
            this.logger?.TraceCallerLog("Sending '" + data.Trim() + "' on port " + this.ComPort);
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            // Data is written as given, so any line ending the device expects must already be in
            // it.
            this._serialPort.Write(data);
            if (stopwatch.ElapsedMilliseconds > 1000)
            {
                this.logger?.ErrorCallerLog("Write to port took a long time");
            }

            return true;
        }
        catch (Exception e)
        {
            this.logger?.ExceptionCallerLog(e, "Exception writing to serial port");
            // A failed write raises PortError; the port is not closed here.
            this.PortError.TryFire(this);
        }

        return false;
    }

    public bool SimulateError()
    {
        this.logger?.WarningCallerLog("Simulating error on serial port.");
        this.PortError.TryFire(this);
        return false;
    }

    public void StartTimer(int msecsTimeout)
    {
        // A second call while a timer exists is ignored, keeping the first period and start time.
        if (this._timer != null)
        {
            return;
        }

        this._startTicks = Environment.TickCount;
        this._timer = new RestrictedRepeatTimer(msecsTimeout, this.TimerCallback, true);
    }

    public event EventHandler? Ready;
    public event EventHandler<SerialPortOpsEventArgs>? SerialDataReceived;
    public event EventHandler? Timeout;
    public event EventHandler? PortError;

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void KickOffConnect()
    {
        this.AttemptReconnect();
    }
}

/// <summary>
/// TimeoutMsecs is the timer period in scan mode; 0 or less makes Start connect once without a
/// timer.
/// </summary>
public record SerialPortSettings(
    string Name,
    int BaudRate = 9600,
    bool RtsEnable = false,
    bool DtrEnable = false,
    int TimeoutMsecs = 3000);
