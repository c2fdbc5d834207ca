using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Common.Threading;
using Com.Galnobex.Hardware.Args;
using Com.Galnobex.Hardware.Comms;
using Com.Galnobex.Hardware.Definitions;
using Com.Galnobex.Hardware.Extensions;
using Com.Galnobex.Hardware.Interfaces.Comms;
using Com.Galnobex.Hardware.Interfaces.Management;
using Com.Galnobex.Logging.Interfaces.Pattern;
using System.IO.Ports;

namespace Com.Galnobex.Hardware.Management
{
    /// <summary>
    /// Coordinates one or more serial panic buttons as a single logical device: every command is
    /// sent to all connections, and state and availability are tracked once for the whole set.
    /// </summary>
    public sealed class PanicButtonStateManager : IPanicButtonStateManager
    {
        private const string CancelMessage = "c\n";
        private const string AcknowledgeMessage = "a\n";
        private const string RespondingMessage = "r\n";
        private const string PingErroredMessage = "p\n";
        private const string PingMessage = "q\n";
        private const string ForcePressMessage = "f\n";
        private const string PressResponse = "HELP";
        private const string PingResponse = "ACK";
        private readonly IGalnobexLogger? _logger;
        /// <summary>
        /// Every entry here has its event handlers hooked; RemoveConnection unhooks and disposes an
        /// entry before it leaves the list. The scan timer, the ports' events and callers touch it
        /// from different threads, so every access holds its lock.
        /// </summary>
        private readonly List<ISerialPortOps> _ops = [];

        /// <summary>A copy of <see cref="_ops"/>, taken under its lock.</summary>
        private ISerialPortOps[] Connections { get { lock (_ops) return _ops.ToArray(); } }

        private PanicButtonState _currentState;
        private bool _isEnabled = true;
        /// <summary>
        /// Passed to the permission check when scanning for ports; the constructor that takes an
        /// existing connection skips that check.
        /// </summary>
        private static readonly string[] IdRestrictionStrings = ["arduino", "leonardo"];
        private RestrictedRepeatTimer? _timer;
        private bool _externalErrors;
        private bool _isAvailable;
        private bool _reapplyCurrentState;
        private bool _isDisposed;
        /// <summary>
        /// Keyed by device instance ID, mapped to display name. Devices found not permitted are
        /// added here and never removed, so later scans pass them to the permission check as IDs to
        /// ignore.
        /// </summary>
        private Dictionary<string, string> _ignoreHardware = new();

        /// <summary>
        /// Create a new state manager with a pre-existing serial port/ops connection.
        /// </summary>
        /// <param name="ops">The serial port to use for activity.</param>
        /// <param name="logger">Logger</param>
        public PanicButtonStateManager(ISerialPortOps ops, IGalnobexLogger? logger)
        {
            // No timer is created on this path, so the connection list is never rescanned.
            _ops.Add(HookPort(ops));

            _logger = logger;
        }

        /// <summary>
        /// Create a new panic button manager that will scan for ports to use. This object
        /// will retain a simple scan to check for accidental disconnections or swapped
        /// hardware
        /// </summary>
        /// <param name="logger">Logger to use</param>
        public PanicButtonStateManager(IGalnobexLogger? logger)
        {
            _logger = logger;
            // Scans every 5 seconds. Each scan ends with a ping, which also acts as the heartbeat.
            _timer = new RestrictedRepeatTimer(5 * 1000, DoScanAsync, true);
        }

        /// <summary>
        /// Creates a panic button manager object that will continually scan for connections
        /// but not connect to a specific device so long as it is found. Will enable by
        /// default.
        /// </summary>
        /// <param name="logger">Logger</param>
        /// <returns>An instance</returns>
        /// <remarks>With the GALNOBEX_BUTTON_EMULATOR environment variable set to 1, the manager
        /// runs over the device emulator (<see cref="Emulator"/>) in place of the scanned ports.</remarks>
        // ReSharper disable once ConfusingMethodName
        public static IPanicButtonStateManager CreateWithScan(IGalnobexLogger? logger)
        {
            if (Environment.GetEnvironmentVariable("GALNOBEX_BUTTON_EMULATOR") != "1")
            {
                return new PanicButtonStateManager(logger);
            }

            // A scan pings right after it opens a port; here the ping follows the emulated link
            // coming up.
            var manager = new PanicButtonStateManager(Emulator = new PanicButtonPortOpsEmulatorV2(), logger);
            Emulator.Ready += (_, _) => manager.Ping();
            return manager;
        }

        /// <summary>
        /// The device emulator the last manager created with GALNOBEX_BUTTON_EMULATOR=1 runs over;
        /// its Press() stands for a press of the physical button.
        /// </summary>
        public static PanicButtonPortOpsEmulatorV2? Emulator { get; private set; }

        /// <summary>
        /// Indicates to the panic button hardware that we are "Responding". This should only
        /// be called once a help event has been raised and a response is being attended to.
        /// </summary>
        /// <returns>True if the message was received</returns>
        public bool Responding()
        {
            if (!IsAvailable)
            {
                return false;
            }

            _logger?.WarningCallerLog("Indicating responding");

            var result = DoSend(RespondingMessage);
            if (result)
            {
                // The state only changes when at least one connection accepted the message. A
                // failed send leaves the previous state in place.
                CurrentState = PanicButtonState.Responding;
            }

            return result;
        }

        /// <summary>
        /// Cancels a button press and/or resets the hardware.
        /// </summary>
        public void Cancel()
        {
            if (!IsAvailable)
            {
                return;
            }

            _logger?.WarningCallerLog("Button CANCEL pressed");

            if (DoSend(CancelMessage))
            {
                CurrentState = PanicButtonState.Connected;
            }
        }

        /// <summary>
        /// Force a button press event.
        /// </summary>
        public void ForcePress()
        {
            if (!IsAvailable)
            {
                return;
            }
            
            //
            // If we don't have external errors, we should be synchronising watch dog operations
            // around this.
            //
            if (!_externalErrors)
            {
                // The ping comes before the forced press so that any pending state reapply is sent
                // first and cannot overwrite the press.
                Ping();
            }

            _logger?.WarningCallerLog("Button FORCE pressed");

            if (DoSend(ForcePressMessage))
            {
                CurrentState = PanicButtonState.AcknowledgedManual;
            }
        }

        public void Ping()
        {
            // The errored ping variant tells the hardware that presses are currently not being
            // relayed.
            if (DoSend(_externalErrors ? PingErroredMessage : PingMessage))
            {
                if (_reapplyCurrentState)
                {
                    // Set when a port reports ready. The cleared flag and the current state are
                    // replayed to listeners and to the hardware, so a device that reconnected or
                    // reset ends up in the same state as the others. States with no case here send
                    // nothing extra.
                    _reapplyCurrentState = false;
                    StateChanged.TryFire(this, new PanicButtonStateChangeEventArgs(_currentState));

                    switch(_currentState)
                    {
                        case PanicButtonState.Acknowledged:
                        case PanicButtonState.AcknowledgedManual:
                            DoSend(ForcePressMessage);
                            break;

                        case PanicButtonState.Responding:
                            DoSend(RespondingMessage);
                            break;
                        
                        case PanicButtonState.Connected:
                            DoSend(CancelMessage);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Sets whether any errors exist with the logic on the panic button such that it
        /// will not hear about an event. This triggers more detailed heartbeats
        /// </summary>
        /// <param name="errored">True if errors exist</param>
        public void SetExternalErrors(bool errored)
        {
            _externalErrors = errored;
            
            if (_externalErrors)
            {
                // Writes the field directly, so no StateChanged event is raised for this reset.
                _currentState = PanicButtonState.Connected;
            }
        }

        public void ComErrorTest()
        {
            // Iterates over a copy, because a simulated error can raise PortError, which removes
            // entries from _ops.
            Connections.ForEach(p => p.SimulateError());
        }

        public bool IsAvailable
        {
            get => _isAvailable;
            set
            {
                if (_isAvailable != value)
                {
                    _isAvailable = value;
                    IsAvailableChanged.TryFire(this, null);
                }
            }
        }

        /// <summary>
        /// Holds and alters the current panic button hardware state
        /// </summary>
        public PanicButtonState CurrentState
        {
            get => _currentState;
            private set
            {
                if (_currentState != value)
                {
                    _currentState = value;
                    StateChanged.TryFire(this, new PanicButtonStateChangeEventArgs(value));
                }
            }
        }

        public string? MainButtonId => Connections.FirstOrDefault()?.Identifier;

        /// <summary>
        /// Only connections with an identifier are listed, so this list can be shorter than the
        /// number of connections.
        /// </summary>
        public string[] AllButtonIds => Connections.Where(o => o.Identifier.HasValue(true)).Select(o => o.Identifier!).ToArray();
        public event EventHandler<PanicButtonStateChangeEventArgs>? StateChanged;
        public event EventHandler? IsAvailableChanged;

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                // Disabling also stops the scan timer and drops every connection. Enabling
                // restarts only the timer, and connections come back on the next scan.
                _isEnabled = value;
                if (_timer != null)
                {
                    _timer.IsEnabled = value;
                }

                if (!value)
                {
                    ClearConnections();
                    CheckIsAvailable();
                }
            }
        }

        private async Task DoScanAsync()
        {
            // Port names are upper-cased and de-duplicated so each physical port is checked once,
            // whatever case it was reported in.
            var comPorts = SerialPort.GetPortNames()
                .Select(s => s.ToUpper())
                .Distinct()
                .ToList();

            var changesMade = false;


            foreach (var o in Connections)
            {
                var comPort = o.ComPort;
                // A connection that still works keeps its port, and that port is taken out of the
                // candidate list. A connection that failed or whose port disappeared is dropped,
                // and its port, if still present, is offered again in the same scan.
                if (o.IsOk && comPorts.Contains(comPort))
                {
                    comPorts.Remove(comPort);
                }
                else
                {
                    RemoveConnection(o, false);
                    changesMade = true;
                }
            }

            foreach (var comPort in comPorts)
            {
                // Ports already marked as ignored, or failing the permission check, return null
                // and are skipped.
                var conn = await CreatePortConnectionAsync(comPort);
                if (conn is not null)
                {
                    // A scan that ends after a disable or dispose closes what it opened.
                    lock (_ops)
                    {
                        if (_isEnabled && !_isDisposed)
                        {
                            _ops.Add(conn);
                            changesMade = true;
                            continue;
                        }
                    }

                    RemoveConnection(conn, false);
                }
            }

            if (changesMade)
            {
                // The state is only reset when the set of connections changed. A scan that adds or
                // drops a device therefore discards any Acknowledged or Responding state.
                CurrentState =
                    _ops.Count > 0 ? PanicButtonState.Connected : PanicButtonState.NoHardwareFound;
            }

            CheckIsAvailable();
            Ping();
        }    

        private void CheckIsAvailable()
        {
            IsAvailable = Connections.Any(p => p.IsOk);
        }

        private bool DoSend(string msg)
        {
            int count = 0;
            foreach (var o in Connections)
            {
                
                // The message goes to every connection and does not stop at the first failure. The
                // result is true if any connection accepted it.
                count += o.Send(msg) ? 1 : 0;
            }

            return count > 0;
        }

        private void OpsOnSerialDataReceived(object? sender, SerialPortOpsEventArgs e)
        {
            var msg = e.Data;

            switch (msg)
            {
                case PressResponse:
                {
                    //
                    // Only relay the button press if we are not in some unknown error
                    // state.
                    //
                    if (_externalErrors)
                    {
                        _logger?.WarningCallerLog("Button press ignored due to external error state");
                        return;
                    }

                    _logger?.InfoCallerLog("Button press received");

                    if (DoSend(AcknowledgeMessage))
                    {
                        CurrentState = PanicButtonState.Acknowledged;
                    }

                    break;
                }

                case PingResponse:
                {
                    _logger?.InfoCallerLog("Ping acknowledgement received");
                    break;
                }
            }
        }

        private ISerialPortOps HookPort(ISerialPortOps ops, bool hook = true)
        {
            if (hook)
            {
                ops.SerialDataReceived += OpsOnSerialDataReceived;
                ops.Timeout += OpsOnTimeout;
                ops.Ready += OpsOnReady;
                ops.PortError += OpsOnPortError;
            }
            else
            {
                ops.SerialDataReceived -= OpsOnSerialDataReceived;
                ops.Timeout -= OpsOnTimeout;
                ops.Ready -= OpsOnReady;
                ops.PortError -= OpsOnPortError;    
            }

            return ops;
        }

        private void OpsOnPortError(object? sender, EventArgs e)
        {
            RemoveConnection(sender as ISerialPortOps, true);
        }

        /// <summary>
        /// Removes a connection and disposes it. Will also unhook any event handlers.
        /// </summary>
        /// <param name="po">The connection to remove</param>
        /// <param name="checkAvailability">True to check for availability</param>
        private void RemoveConnection(ISerialPortOps? po, bool checkAvailability)
        {
            if (po == null)
            {
                return;
            }

            // Handlers are unhooked before disposal so that events raised while disposing do not
            // call back into this manager.
            HookPort(po, false);
            po.Dispose();
            lock (_ops) _ops.Remove(po);

            if (checkAvailability)
            {
                CheckIsAvailable();
            }
        }

        private void OpsOnReady(object? sender, EventArgs e)
        {
            if (sender is not ISerialPortOps)
            {
                return;
            }
            
            CheckIsAvailable();
            // The actual reapply waits for the next successful ping.
            _reapplyCurrentState = true;
        }

        private void OpsOnTimeout(object? sender, EventArgs e)
        {
            //
            // If we time out, we want to ping the devices to ensure they are still there.
            //          
            Ping();
        }

        /// <summary>
        /// Helper method to create and hook a connection
        /// </summary>
        /// <param name="comPort">The port to use</param>
        /// <returns>The created and set up state manager, or null</returns>
        private async Task<ISerialPortConnection?> CreatePortConnectionAsync(string comPort)
        {            
            var checkResult = 
                await SerialPortConnection.IsComPortPermittedAsync(comPort, _logger, IdRestrictionStrings, _ignoreHardware.Keys.ToArray());

            // A null result is treated as permitted: a connection is opened with an empty
            // identifier.
            if(checkResult?.Permitted == false)
            {
                var id = checkResult.Id;
                if(!_ignoreHardware.ContainsKey(id))
                {
                    _ignoreHardware[checkResult.Id] = checkResult.Name;
                }
                _logger?.WarningCallerLog($"{comPort} marked as not permitted ({id}) - ignoring");

                return null;
            }

            var conn = new SerialPortConnection(
                new SerialPortSettings(checkResult?.Id ?? string.Empty, 9600, true, true, 3000), _logger);
            HookPort(conn);

            conn.Start(comPort);

            return conn;
        }

        private void ClearConnections()
        {
            ISerialPortOps[] items;
            // The list is cleared first, so any events raised while disposing connections see no
            // connections.
            lock (_ops)
            {
                items = _ops.ToArray();
                _ops.Clear();
            }
            items.ForEach(o => RemoveConnection(o, false));
        }

        public void Dispose()
        {
            if (!_isDisposed)
            {
                _isDisposed = true;

                _timer?.Dispose();
                _timer = null;

                ClearConnections();

                // Clearing the events means no notifications reach subscribers after disposal.
                StateChanged = null;
                IsAvailableChanged = null;
            }
        }
    }
}
