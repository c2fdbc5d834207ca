namespace Com.Galnobex.DtAppCore.Interfaces.Service;
using System;
using System.Threading.Tasks;
using Com.Galnobex.DtAppCore.Args;

/// <summary>
/// Push channel that reports incoming alerts; disposing it ends the subscription.
/// </summary>
public interface IGalnobexPushService: IDisposable
{
    bool IsConnected { get; }

    /// <summary>
    /// Raised when <see cref="IsConnected"/> changes.
    /// </summary>
    event EventHandler? IsConnectedChanged;

    /// <summary>
    /// Raised when an alert is received.
    /// </summary>
    event EventHandler<AlertsChangedEventArgs>? AlertReceived;


    /// <summary>
    /// Takes the key and channel as arguments rather than reading them from pairing settings.
    /// </summary>
    Task ConnectAsync(string appKey, string channel);
    Task CloseAsync();
}
