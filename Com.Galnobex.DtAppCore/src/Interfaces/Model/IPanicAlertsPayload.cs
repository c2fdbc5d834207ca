namespace Com.Galnobex.DtAppCore.Interfaces.Model;

/// <summary>
/// The alert list the server answers with and pushes.
/// </summary>
public interface IPanicAlertsPayload
{
    IPanicAlert[]? Alerts { get; }
}
