namespace Com.Galnobex.DtAppCore.Interfaces.Model;

using Com.Galnobex.DtAppCore.Args;

/// <summary>
/// The alert flow as the desktop view model drives it.
/// </summary>
public interface IAlertsEngine : IDisposable
{
    event EventHandler<AlertEngineStateChangeEventArgs> StateChanged;
    event EventHandler<AlertEngineNotificationEventArgs> Notification;

    void MarkAvailable();
    void TriggerUsabilityCheck();
    Task EnableAsync(bool enable);
    void ClearLocalUserData();
    Task ClearButtonPairingAsync();
    void ForceButtonCancel();
    void SimulateComError();
    void RespondToPanicAlert(bool respond, IPanicAlert payload);
}
