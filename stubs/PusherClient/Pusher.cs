// Stand-in for the PusherClient library (a Pusher Channels client), which is not served here: only
// the members GalnobexPushService calls. It speaks the Pusher channel protocol (version 7) over a
// WebSocket: connection established, subscribe, ping/pong and channel events. The host is
// ws-{cluster}.pusher.com as usual; the GALNOBEX_PUSHER_HOST setting (a ws:// or wss:// root such
// as ws://127.0.0.1:5080) points it at another server, such as the stand-in on this machine.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

namespace PusherClient;

/// <summary>The state of the connection to the channel service.</summary>
public enum ConnectionState
{
    Uninitialized,
    Connecting,
    Connected,
    Disconnected
}

public delegate void ConnectedEventHandler(object sender);

public delegate void ConnectionStateChangedEventHandler(object sender, ConnectionState state);

/// <summary>Where to connect.</summary>
public class PusherOptions
{
    /// <summary>The cluster whose host serves the application, such as "eu".</summary>
    public string Cluster { get; set; } = "mt1";
}

/// <summary>An event received on a channel.</summary>
public class PusherEvent(string data)
{
    /// <summary>The event's data, as the sender wrote it.</summary>
    public string Data { get; } = data;
}

/// <summary>A subscribed channel and the listeners bound to its events.</summary>
public class Channel
{
    private readonly List<Action<string, PusherEvent>> _listeners = [];

    internal TaskCompletionSource Subscription { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>True once the service has confirmed the subscription.</summary>
    public bool IsSubscribed { get; internal set; }

    /// <summary>Calls the listener with the name and data of every event on the channel.</summary>
    public void BindAll(Action<string, PusherEvent> listener)
    {
        lock (_listeners)
            _listeners.Add(listener);
    }

    internal void Emit(string eventName, string data)
    {
        Action<string, PusherEvent>[] listeners;
        lock (_listeners)
            listeners = [.. _listeners];
        foreach (var listener in listeners)
            listener(eventName, new PusherEvent(data));
    }
}

/// <summary>A connection to the channel service for one application key.</summary>
public class Pusher(string applicationKey, PusherOptions options)
{
    private static readonly TimeSpan ReplyTimeout = TimeSpan.FromSeconds(30);
    private readonly ConcurrentDictionary<string, Channel> _channels = new();
    private readonly SemaphoreSlim _sendLock = new(1, 1);
    private ClientWebSocket? _socket;
    private TaskCompletionSource? _established;

    public ConnectionState State { get; private set; } = ConnectionState.Uninitialized;

    public event ConnectedEventHandler? Connected;
    public event ConnectedEventHandler? Disconnected;
    public event ConnectionStateChangedEventHandler? ConnectionStateChanged;

    private string Host => Environment.GetEnvironmentVariable("GALNOBEX_PUSHER_HOST") ?? $"wss://ws-{options.Cluster}.pusher.com";

    /// <summary>Opens the connection and waits until the service has established it.</summary>
    public async Task ConnectAsync()
    {
        SetState(ConnectionState.Connecting);
        var socket = _socket = new ClientWebSocket();
        var established = _established = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        try
        {
            await socket.ConnectAsync(new Uri($"{Host}/app/{applicationKey}?protocol=7&client=dotnet&version=1.0"), CancellationToken.None);
            _ = ReceiveAsync(socket);
            await established.Task.WaitAsync(ReplyTimeout);
        }
        catch
        {
            socket.Abort();
            SetState(ConnectionState.Disconnected);
            throw;
        }

        SetState(ConnectionState.Connected);
        Connected?.Invoke(this);
    }

    /// <summary>Closes the connection.</summary>
    public async Task DisconnectAsync()
    {
        if (_socket is { State: WebSocketState.Open } socket)
        {
            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
        }

        _socket?.Abort();
        OnClosed();
    }

    /// <summary>Subscribes to a channel and waits until the service confirms it.</summary>
    public async Task<Channel> SubscribeAsync(string channelName)
    {
        var channel = _channels.GetOrAdd(channelName, _ => new Channel());
        await SendAsync(new JsonObject
        {
            ["event"] = "pusher:subscribe",
            ["data"] = new JsonObject { ["channel"] = channelName }
        });
        await channel.Subscription.Task.WaitAsync(ReplyTimeout);
        return channel;
    }

    private async Task SendAsync(JsonObject message)
    {
        var bytes = Encoding.UTF8.GetBytes(message.ToJsonString());
        await _sendLock.WaitAsync();
        try
        {
            await _socket!.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None);
        }
        finally
        {
            _sendLock.Release();
        }
    }

    private async Task ReceiveAsync(ClientWebSocket socket)
    {
        var buffer = new byte[8192];
        try
        {
            while (socket.State == WebSocketState.Open)
            {
                using var message = new MemoryStream();
                WebSocketReceiveResult result;
                do
                {
                    result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    message.Write(buffer, 0, result.Count);
                } while (!result.EndOfMessage);

                if (result.MessageType == WebSocketMessageType.Close)
                    break;

                await DispatchAsync(JsonNode.Parse(message.ToArray())!.AsObject());
            }
        }
        catch (Exception ex)
        {
            _established?.TrySetException(ex);
        }

        if (ReferenceEquals(socket, _socket))
            OnClosed();
    }

    private async Task DispatchAsync(JsonObject message)
    {
        var eventName = (string?)message["event"];
        // Event data is a JSON-encoded string; an object is taken as it is.
        var data = message["data"] is JsonValue value && value.TryGetValue<string>(out var text) ? text : message["data"]?.ToJsonString() ?? string.Empty;
        var channel = (string?)message["channel"] is { } name ? _channels.GetValueOrDefault(name) : null;

        switch (eventName)
        {
            case "pusher:connection_established":
                _established?.TrySetResult();
                break;
            case "pusher:error":
                _established?.TrySetException(new InvalidOperationException(data));
                break;
            case "pusher:ping":
                await SendAsync(new JsonObject { ["event"] = "pusher:pong", ["data"] = new JsonObject() });
                break;
            case "pusher_internal:subscription_succeeded" when channel != null:
                channel.IsSubscribed = true;
                channel.Subscription.TrySetResult();
                break;
            default:
                channel?.Emit(eventName!, data);
                break;
        }
    }

    private void OnClosed()
    {
        foreach (var channel in _channels.Values)
            channel.IsSubscribed = false;

        if (State == ConnectionState.Disconnected)
            return;

        SetState(ConnectionState.Disconnected);
        Disconnected?.Invoke(this);
    }

    private void SetState(ConnectionState state)
    {
        State = state;
        ConnectionStateChanged?.Invoke(this, state);
    }
}
