using Com.Galnobex.DtAppCore.Definitions;

namespace Com.Galnobex.DtAppCore.Args;

/// <summary>
/// Carries one notification of the engine.
/// </summary>
public class AlertEngineNotificationEventArgs(AlertsEngineNotification notification) : EventArgs
{
    public AlertsEngineNotification Notification { get; } = notification;
}
