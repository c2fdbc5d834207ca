using Com.Galnobex.DtAppCore.Interfaces.Model;

namespace Com.Galnobex.DtAppCore.Args;

/// <summary>
/// Carries the alert list that has just arrived.
/// </summary>
public class AlertsChangedEventArgs(IPanicAlert[] activeAlerts) : EventArgs
{
    public IPanicAlert[] ActiveAlerts { get; } = activeAlerts;
}
