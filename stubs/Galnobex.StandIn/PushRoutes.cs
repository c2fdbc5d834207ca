// Stand-in for the Pusher channel service: the channel protocol (version 7) over a WebSocket at
// /app/{key} (connection established, subscribe, ping/pong), and PublishAsync, which sends an
// event to every connection subscribed to a channel. Whenever a location's alerts change, their
// current list goes out on that location's channel under the change's event name.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Galnobex.StandIn;

public sealed partial class StandInServer
{
    private sealed class PushConnection(WebSocket socket)
    {
        public WebSocket Socket { get; } = socket;
        public ConcurrentDictionary<string, bool> Channels { get; } = new();
        public SemaphoreSlim SendLock { get; } = new(1, 1);
    }

    private readonly ConcurrentDictionary<PushConnection, bool> _pushConnections = new();

    partial void MapPushRoutes(WebApplication app)
    {
        AlertsChanged += (eventName, locationId) => _ = PublishAsync(AlertsChannel(locationId), eventName, ActiveAlertsJson(locationId));
        app.UseWebSockets();
        // Any key in the path is accepted in this stub, whereas the Pusher service rejects a
        // connection whose app key it does not know with a pusher:error.
        app.Map("/app/{key}", async (HttpContext context) =>
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }

            var connection = new PushConnection(await context.WebSockets.AcceptWebSocketAsync());
            _pushConnections[connection] = true;
            try
            {
                await SendAsync(connection, "pusher:connection_established", null,
                                new JsonObject { ["socket_id"] = $"{Random.Shared.Next()}.{Random.Shared.Next()}", ["activity_timeout"] = 120 }.ToJsonString());
                await ReceivePushAsync(connection);
            }
            finally
            {
                _pushConnections.TryRemove(connection, out _);
            }
        });
    }

    /// <summary>Sends an event with its data to every connection subscribed to the channel.</summary>
    public async Task PublishAsync(string channel, string eventName, string data)
    {
        foreach (var connection in _pushConnections.Keys.Where(c => c.Channels.ContainsKey(channel)))
            await SendAsync(connection, eventName, channel, data);
    }

    private async Task ReceivePushAsync(PushConnection connection)
    {
        var buffer = new byte[8192];
        while (connection.Socket.State == WebSocketState.Open)
        {
            using var message = new MemoryStream();
            WebSocketReceiveResult result;
            do
            {
                result = await connection.Socket.ReceiveAsync(buffer, CancellationToken.None);
                message.Write(buffer, 0, result.Count);
            } while (!result.EndOfMessage);

            if (result.MessageType == WebSocketMessageType.Close)
            {
                await connection.Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                return;
            }

            var request = JsonNode.Parse(message.ToArray())!;
            // Clients send the data as an object or as a JSON-encoded string.
            var data = request["data"] is JsonValue text && text.TryGetValue<string>(out var json) ? JsonNode.Parse(json) : request["data"];
            var channel = data is JsonObject fields ? (string?)fields["channel"] : null;
            switch ((string?)request["event"])
            {
                // Every channel is subscribed here without an auth signature, unlike Pusher, which
                // refuses private- and presence- channels without a valid one.
                case "pusher:subscribe" when channel != null:
                    connection.Channels[channel] = true;
                    await SendAsync(connection, "pusher_internal:subscription_succeeded", channel, "{}");
                    break;
                case "pusher:unsubscribe" when channel != null:
                    connection.Channels.TryRemove(channel, out _);
                    break;
                case "pusher:ping":
                    await SendAsync(connection, "pusher:pong", null, "{}");
                    break;
            }
        }
    }

    private static async Task SendAsync(PushConnection connection, string eventName, string? channel, string data)
    {
        var message = new JsonObject { ["event"] = eventName, ["data"] = data };
        if (channel != null)
            message["channel"] = channel;

        await connection.SendLock.WaitAsync();
        try
        {
            if (connection.Socket.State == WebSocketState.Open)
                await connection.Socket.SendAsync(Encoding.UTF8.GetBytes(message.ToJsonString()), WebSocketMessageType.Text, true, CancellationToken.None);
        }
        finally
        {
            connection.SendLock.Release();
        }
    }
}
