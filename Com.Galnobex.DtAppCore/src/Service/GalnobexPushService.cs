/*
 * Keeps a push-channel subscription alive and turns its events into alert notifications.
 * ConnectAsync stores the app key and channel and starts a repeating timer whose tick,
 * ConnectTimerTickAsync, leaves a connected client alone, waits out a few ticks of connecting, and
 * otherwise detaches the old client and builds, connects and subscribes a new one. Client
 * Connected and Disconnected events drive IsConnected, and each channel event is parsed by
 * ChannelListener and raised as AlertReceived. CloseAsync clears the key, channel, timer and
 * client together, so ConnectAsync must be called again before anything reconnects.
 */
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Common.Json;
using Com.Galnobex.Common.Threading;
using Com.Galnobex.DtAppCore.Args;
using Com.Galnobex.DtAppCore.Interfaces.Model;
using Com.Galnobex.DtAppCore.Interfaces.Service;
using Com.Galnobex.DtAppCore.Model;
using Com.Galnobex.Logging.Interfaces.Pattern;
using PusherClient;
using System.Text.Json.Serialization;
using Channel = PusherClient.Channel;

namespace Com.Galnobex.DtAppCore.Service;

public sealed class GalnobexPushService(IGalnobexLogger? logger = null) : IGalnobexPushService
{
    private Pusher? _client;
    /// <summary>
    /// Nullable so the first assignment, even false, counts as a change: starting from null,
    /// CloseAsync setting false still raises IsConnectedChanged once.
    /// </summary>
    private bool? _isConnected;

    public bool IsConnected
    {
        get => _isConnected ?? false;
        private set
        {
            // Only real transitions raise the event, so repeated Connected callbacks with true
            // fire nothing.
            if (_isConnected != value)
            {
                _isConnected = value;
                IsConnectedChanged.TryFire(this, null);
            }
        }
    }

    public async Task ConnectAsync(string appKey, string channel)
    {
        // Any earlier client and timer are torn down first, so at most one timer drives connection
        // attempts per instance.
        if (_client != null || _timer != null) await CloseAsync();
        _appKey  = appKey;
        _channel = channel;

        // All connecting happens in the timer's tick; this method returns without waiting for a
        // connection.
        _timer = new RestrictedRepeatTimer(5000, ConnectTimerTickAsync, true);
    }

    private async void ConnectTimerTickAsync()
    {
        try
        {
            // Check if already connected
            if (_client is { State: ConnectionState.Connected })
            {
                logger?.InfoCallerLog($"{nameof(GalnobexPushService)}: Skipping connect - already connected");
                return;
            }

            if (_client is { State: ConnectionState.Connecting })
            {
                logger?.InfoCallerLog($"{nameof(GalnobexPushService)}: Skipping connect - already connecting");
                // Counts consecutive ticks that find the client still connecting: with
                // MaxConnectingHits at 2, ticks one and two return here and the third falls
                // through to disconnect and rebuild.
                if (++_connectingHits <= MaxConnectingHits) return;

                logger?.InfoCallerLog($"{nameof(GalnobexPushService)}: Connecting for two long - trying full reconnect");
                await _client.DisconnectAsync();
            }

            // A client that is not connected is detached and closed before a new one replaces it,
            // so it cannot reconnect beside the new one.
            if (_client is { } old)
            {
                old.ConnectionStateChanged -= ClientOnConnectionStateChanged;
                old.Connected              -= ClientOnConnected;
                old.Disconnected           -= ClientOnDisconnected;
                await old.DisconnectAsync();
            }

            // Read once so the check and the connect use the same values even if CloseAsync clears
            // the fields meanwhile.
            var appKey  = _appKey;
            var channel = _channel;

            // Check if app key and channel are valid
            if (!appKey.HasValue() || !channel.HasValue())
            {
                logger?.WarningCallerLog($"{nameof(GalnobexPushService)}: Skipping connect - app-key or channel missing");
                return;
            }

            // Reset only once a new client is about to be built, so a tick that stops at a missing
            // key leaves the count unchanged.
            _connectingHits = 0;

            // Create client
            logger?.InfoCallerLog($"{nameof(GalnobexPushService)}: Attempting connect to channel: {channel}");
            var options = new PusherOptions { Cluster = "eu" };
            // A new client is created on each attempt.
            var client  = _client = new Pusher(appKey, options);

            client.ConnectionStateChanged += ClientOnConnectionStateChanged;
            client.Connected              += ClientOnConnected;
            client.Disconnected           += ClientOnDisconnected;

            await client.ConnectAsync().ConfigureAwait(false);

            var ch                       = await client.SubscribeAsync(channel).ConfigureAwait(false);
            // The listener receives every event name on the channel; any sorting by name happens
            // in ChannelListener.
            if (ch.IsSubscribed) ch.BindAll(ChannelListener);

            logger?.InfoCallerLog($"{nameof(GalnobexPushService)}: Connection to channel {channel} successful - listening for events");
        }
        catch (Exception e)
        {
            // Exceptions are logged and swallowed here so none escapes the async void tick.
            logger?.ExceptionCallerLog(e, $"{nameof(GalnobexPushService)}: Exception during connection");
        }
    }

    public Task CloseAsync()
    {
        // Clearing the key and channel along with the timer makes a tick still in progress stop at
        // the key check rather than build a client.
        var client = _client;
        _client  = null;
        _appKey  = null;
        _channel = null;
        _timer?.Dispose();
        _timer   = null;

        if (client != null)
        {
            client.ConnectionStateChanged -= ClientOnConnectionStateChanged;
            client.Connected              -= ClientOnConnected;
            client.Disconnected           -= ClientOnDisconnected;

            // Set here because the handlers were just detached, so the client's Disconnected event
            // no longer reaches ClientOnDisconnected.
            IsConnected = false;
            return client.DisconnectAsync();
        }

        return Task.CompletedTask;
    }

    public event EventHandler? IsConnectedChanged;
    public event EventHandler<AlertsChangedEventArgs>? AlertReceived;

    private void ClientOnDisconnected(object sender)
    {
        logger?.WarningCallerLog($"{nameof(GalnobexPushService)}:\nClient has disconnected");
        IsConnected = false;
    }

    private void ClientOnConnected(object sender)
    {
        logger?.InfoCallerLog($"{nameof(GalnobexPushService)}:\nClient has connected");
        IsConnected = true;
    }

    private void ClientOnConnectionStateChanged(object sender, ConnectionState state)
    {
    }

    private void ChannelListener(string eventName, PusherEvent eventData)
    {
        try
        {
            // The payload is parsed before the name is checked, so an unrecognised event carrying
            // alert data still raises AlertReceived; the name only picks the log level.
            var jo = eventData.Data.FromJson<IPanicAlertsPayload>(_converters);
            var recognised = eventName == AlertCreatedEvent  ||
                             eventName == AlertCancelledEvent ||
                             eventName == AlertRespondedEvent ||
                             eventName == AlertResponseCreatedEvent;

            if (recognised) 
                logger?.InfoCallerLog($"{nameof(GalnobexPushService)}:\nEvent: {eventName}\nData: {eventData.Data}");
            else
                logger?.WarningCallerLog($"{nameof(GalnobexPushService)}:\nUnrecognised event name - Event: {eventName}\nData: {eventData.Data}");

            if (jo != null)
            {
                if (jo.Alerts != null)  
                    AlertReceived.TryFire(this, new AlertsChangedEventArgs(jo.Alerts));
                else
                    logger?.ErrorCallerLog($"{nameof(GalnobexPushService)}: Alerts payload received, but no alert available");
            }
            else
                logger?.ErrorCallerLog($"{nameof(GalnobexPushService)}: Alert received, but no usable data (or unable to convert to object)");
        }
        catch (Exception e)
        {
            logger?.ExceptionCallerLog(e, $"{nameof(GalnobexPushService)}: Exception interpreting push event");
        }
    }

    public void Dispose()
    {
        // CloseAsync disposes the timer as well as the client.
        CloseAsync();
    }


    private const string AlertCreatedEvent         = "panic-alert-created";
    private const string AlertCancelledEvent       = "panic-alert-cancelled";
    private const string AlertRespondedEvent       = "panic-alert-responded";
    private const string AlertResponseCreatedEvent = "panic-alert-response-created";

    private string?                         _appKey;
    private string?                         _channel;
    private          int               _connectingHits;
    private const    int               MaxConnectingHits = 2;
    /// <summary>
    /// Map the payload's interface types to their concrete classes so FromJson can build them, plus
    /// a date-time converter.
    /// </summary>
    private readonly JsonConverter[]          _converters =
    [
        new JsonConcreteConverter<IPanicAlert, PanicAlert>(),
        new JsonConcreteConverter<IPanicAlertsPayload, PanicAlertsPayload>(),
        new JsonConcreteConverter<IAlertResponse, AlertResponse>(),
        new JsonDateTimeConverter()
    ];
    private RestrictedRepeatTimer? _timer;
}
