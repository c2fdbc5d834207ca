#region Usings

using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Com.Galnobex.Common.Definitions;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Common.Interfaces.Pattern;
using Com.Galnobex.Common.Interfaces.Web;
using Com.Galnobex.Common.Json;
using Com.Galnobex.Common.Threading;
using Com.Galnobex.Common.Web;
using Com.Galnobex.DtAppCore.Extensions;
using Com.Galnobex.DtAppCore.Interfaces.Model;
using Com.Galnobex.DtAppCore.Interfaces.Service;
using Com.Galnobex.DtAppCore.Model;
using Com.Galnobex.Logging.Interfaces.Pattern;

#endregion

namespace Com.Galnobex.DtAppCore.Service;

/// <summary>
///     API client for GalnobexRemoteApi — pairing, alert signalling, and availability.
/// </summary>
public sealed class GalnobexRemoteApiService : RestApiClientBase, IGalnobexRemoteApiService, IDisposable
{
    /// <summary>
    /// Interval, in milliseconds, between availability pings while the network is up.
    /// </summary>
    private const int ServerPingTimeout = 5000;

    private readonly IGalnobexLogger _logger;
    private readonly IAppPairingInfoProvider _pairingInfo;
    private RestrictedRepeatTimer _timer;
    /// <summary>
    /// Nullable so the first assignment of either true or false counts as a change and raises
    /// IsLiveChanged.
    /// </summary>
    private bool? _isLive;

    /// <summary>
    ///     Initializes a new instance of the <see cref="GalnobexRemoteApiService" /> class.
    /// </summary>
    /// <param name="pairingInfo">Used to retrieve server pairing information.</param>
    /// <param name="logger">Logger for capturing logging events.</param>
    public GalnobexRemoteApiService(IAppPairingInfoProvider pairingInfo, IGalnobexLogger logger = null) :
        base(false, logger,
             new HeaderPair("Galnobex-Windows-Username", Environment.UserName))
    {
        _logger = logger;
        _pairingInfo = pairingInfo;

        // Lets interface-typed members such as IPanicAlertsPayload deserialize into their concrete
        // model classes.
        Converters =
        [
            new JsonConcreteConverter<IPanicAlert, PanicAlert>(),
            new JsonConcreteConverter<IPanicAlertsPayload, PanicAlertsPayload>(),
            new JsonConcreteConverter<IAlertResponse, AlertResponse>(),
            new JsonDateTimeConverter()
        ];

        // Converters must be assigned before ClientInit and Start so the client is built with
        // them.
        ClientInit();
        Start();
    }

    /// <summary>
    ///     Occurs whenever the server live status has changed.
    /// </summary>
    public event EventHandler IsLiveChanged;

    /// <inheritdoc />
    public override string ServerRoot => throw new NotSupportedException();

    /// <summary>
    ///     Timeout applied to calls made to the server.
    /// </summary>
    protected override TimeSpan ConnectionTimeout => TimeSpan.FromSeconds(30);

    protected override string TimeoutMessage { get; } = string.Empty;
    
    /// <summary> Gets or sets additional JSON deserialization converters. </summary>
    protected override JsonConverter[] Converters { get; }

    /// <inheritdoc />
    protected override void OnNetworkConnected()
    {
        // Network up: restart the ping timer, then mark the server live; each reconnect replaces
        // any earlier timer.
        EstablishConnectionStatus();
        
        StartTimer(true);
        
        IsLive = true;
    }

    /// <inheritdoc />
    protected override void OnNetworkDisconnected()
    {
        // Network down: stop pinging and mark the server not live.
        EstablishConnectionStatus();
        
        StartTimer(false);
        
        IsLive = false;
    }

    /// <summary>
    ///     Indicates whether the GalnobexRemoteApi server is responsive.
    /// </summary>
    public bool IsLive
    {
        get => _isLive ?? false;
        private set
        {
            // Equal values are ignored, so listeners hear only real transitions.
            if (_isLive == value) return;
            _isLive = value;

            _logger?.WarningCallerLog($"{nameof(GalnobexRemoteApiService)}: IsLive is now {value}");
            IsLiveChanged.TryFire(this);
        }
    }

    /// <summary>
    ///     Pings the GalnobexRemoteApi server to check it is alive.
    /// </summary>
    /// <returns>A task that performs the operation.</returns>
    public Task<ResponseHeader> PingAsync()
    {
        // Returns a null header rather than throwing when no URL is paired or the network is down;
        // callers must handle null.
        if (!CanProceed(_pairingInfo.Current?.PanicButtonServerAvailabilityCheckUrl)) return Task.FromResult((ResponseHeader)null);
        
        return CallMethodDirectAsync(
            nameof(PingAsync),
            _pairingInfo.Current!.PanicButtonServerAvailabilityCheckUrl,
            HttpMethod.Get).ContinueWith(t => ReportResponse(t.Result));
    }

    /// <summary>
    ///     Associates this desktop app client IP:Port with the Galnobex Server found at `ServerRoot`.
    /// </summary>
    /// <returns>A task that performs the operation.</returns>
    public Task<ResponseHeader> PairAsync(string[] buttonIds)
    {
        var p = _pairingInfo.Current;
        if (!CanProceed(p?.PairingUrl)) return Task.FromResult((ResponseHeader)null);
        
        // Built only after the URL check, which also guarantees p is not null here.
        var parms = p.ToPairingResponse(buttonIds);

        return CallMethodDirectAsync(
                nameof(SignalAlertAsync),
                p.PairingUrl,
                method: HttpMethod.Post, jsonBody: parms,
                contentType: ContentType.Json).
            ContinueWith(t => ReportResponse(t.Result));
    }

    /// <summary>
    ///     Gets the alerts from GalnobexWebApi that are currently active.
    /// </summary>
    /// <returns>A task that performs the operation.</returns>
    public Task<(ResponseHeader Header, IPanicAlertsPayload? Payload)> GetActiveAlertsAsync()
    {
        if (!CanProceed(_pairingInfo.Current?.PanicButtonActiveAlertsUrl)) 
            return Task.FromResult(((ResponseHeader)null, (IPanicAlertsPayload)null));

        return CallMethodDirectAsync(
                nameof(GetActiveAlertsAsync),
                _pairingInfo.Current!.PanicButtonActiveAlertsUrl,
            HttpMethod.Get).ContinueWith(t =>
            {
                var rh = ReportResponse(t.Result);
                // The payload is read only on success; failures and null headers return a null
                // alerts value alongside the header.
                if (rh?.Success == true)
                {
                    var ret = t.Result?.Get<IPanicAlertsPayload>();
                    
                    _logger?.InfoCallerLog($"{nameof(GetActiveAlertsAsync)} result: {ret?.Alerts?.Length} items returned");
                    // Logs the full response body each time active alerts are fetched.
                    _logger?.InfoCallerLog("Raw JSON:\n" + t.Result?.RawJson?.JsonParse());
                    
                    return (rh, ret);
                }
                
                return (rh, null);
            }
        );
    }

    /// <summary>
    ///     Signal an alert at a panic button.
    /// </summary>
    /// <returns>A task that performs the operation.</returns>
    public Task<ResponseHeader> SignalAlertAsync(string winUser, string locationId, string roomId)
    {
        if (!CanProceed(_pairingInfo.Current?.PanicButtonActivateAlertUrl)) return Task.FromResult((ResponseHeader)null);
        
        // StaffId is not set here, so it is serialized with its default value.
        var jsonBody = new ActivateAlertPayload
        {
            LocationId = locationId,
            RoomId = roomId,
            WindowsUser = winUser
        }.ToJson();

        return CallMethodDirectAsync(
                nameof(SignalAlertAsync),
                _pairingInfo.Current!.PanicButtonActivateAlertUrl,
                method: HttpMethod.Post,
                jsonBody: jsonBody,    
                contentType: ContentType.Json).
            ContinueWith(t => ReportResponse(t.Result));
    }

    /// <summary>
    ///     Signal if the user asociated with the client IP:Port is responding to an alert going off.
    /// </summary>
    /// <param name="alertId">The alert id retrieved from the api call `GetActiveAlertsAsync`.</param>
    /// <param name="responding">Pass `true` if responding to the alert, `false` if cancelling a response.</param>
    /// <param name="winUser">The windows user.</param>
    /// <param name="staffId">Windows staff id.</param>
    /// <returns>A task that performs the operation.</returns>
    public Task<ResponseHeader> SignalRespondingAsync(string alertId, bool responding, string winUser, string staffId)
    {
        if (!CanProceed(_pairingInfo.Current?.PanicButtonRespondToAlertUrl)) return Task.FromResult((ResponseHeader)null);
        
        // The staffId parameter is not placed in the body; only the alert id, user and action are
        // sent.
        var jsonBody = new RespondingToAlertPayload
        {
            PanicAlertId = alertId,
            RespondingWindowsUser = winUser,
            Action = (responding ? ResponseAction.Responding : ResponseAction.NotResponding).GetAttachedDescription()
        }.ToJson();

        return CallMethodDirectAsync(
                nameof(SignalRespondingAsync),
                _pairingInfo.Current!.PanicButtonRespondToAlertUrl,
                method: HttpMethod.Post,
                jsonBody: jsonBody,    
                contentType: ContentType.Json).ContinueWith(t => ReportResponse(t.Result));
    }

    /// <summary>
    /// Gate for every call: a null URL or no physical network stops the call and logs the caller's
    /// name.
    /// </summary>
    private bool CanProceed(string url, [CallerMemberName] string call = null)
    {
        if (url == null)
        {
            _logger?.ErrorCallerLog("GalnobexRemoteApiService: URL is unavailable for " + call);
            return false;
        }

        if (!PhysicalNetworkAvailability)
        {
            _logger?.ErrorCallerLog("GalnobexRemoteApiService: Network not connected - cannot make call " + call);
            return false;
        }

        return true;
    }

    private void StartTimer(bool start)
    {
        // Disposes the old timer first so at most one ping timer runs.
        _timer?.Dispose();
        _timer = null;

        if (start)
        {
            // Each tick awaits PingAsync, which logs its result; an answer sets IsLive, while no call
            // (no URL or network) leaves it as it is.
            _timer = new RestrictedRepeatTimer(ServerPingTimeout, async () => { if (await PingAsync() is { } rh) IsLive = rh.Success; }, true);
        }
    }

    /// <summary>
    /// The member name is captured automatically for the log line.
    /// </summary>
    private ResponseHeader ReportResponse(IRestApiResponse response, [CallerMemberName] string caller = null)
    {
        var ret = response?.Header;
                
        _logger?.InfoCallerLog($"{caller} result: {ret}");

        return ret;
    }

    public void Dispose() => _timer?.Dispose();
}
