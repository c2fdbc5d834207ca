/*
 * Declares asynchronous remote calls to ping, pair button ids, fetch active alerts and signal or
 * answer alerts, each yielding a ResponseHeader, plus an IsLive flag and its change event.
 */
namespace Com.Galnobex.DtAppCore.Interfaces.Service;

using System;
using System.Threading.Tasks;

using Com.Galnobex.Common.Definitions;
using Com.Galnobex.DtAppCore.Interfaces.Model;

public interface IGalnobexRemoteApiService : IDisposable
{
    bool IsLive { get; }
    
    event EventHandler? IsLiveChanged;


    Task<ResponseHeader> PingAsync();
    Task<ResponseHeader> PairAsync( string[] buttonIds );

    /// <summary>
    /// The payload is nullable, so check it before use.
    /// </summary>
    Task<(ResponseHeader Header, IPanicAlertsPayload? Payload)> GetActiveAlertsAsync();
    Task<ResponseHeader> SignalAlertAsync( string? winUser, string locationId, string roomId );
    Task<ResponseHeader> SignalRespondingAsync( string alertId, bool responding, string winUser, string staffId );
}
