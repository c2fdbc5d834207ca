/*
 * Operations shared by SerialPortConnection and both emulators: identity, health, sending text, a
 * timer and a simulated error, plus events for readiness, received lines, timeouts and port
 * errors.
 */
using Com.Galnobex.Hardware.Args;

namespace Com.Galnobex.Hardware.Interfaces.Comms;

public interface ISerialPortOps : IDisposable
{
    string? Identifier { get; }

    string? ComPort { get; }

    bool IsOk { get; }

    bool Send(string data);

    void StartTimer(int msecsTimeout);
    
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Blocker Code Smell", "S2925:\"Thread.Sleep\" should not be used in tests",
        Justification = "<Pending>")]
    bool SimulateError();

    event EventHandler? Ready;
    event EventHandler<SerialPortOpsEventArgs>? SerialDataReceived;
    event EventHandler? Timeout;
    event EventHandler? PortError;
}
