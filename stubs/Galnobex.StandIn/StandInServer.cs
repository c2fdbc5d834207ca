// Stand-in for the outside servers the Galnobex programs talk to, which can't be had here: the
// Galnobex web server (pairing, alerts, responses, availability, and the lab-ordering callbacks),
// the Pusher channel service and Sentry. It keeps its state in memory and binds to 127.0.0.1 only.
// Each area maps its own routes in its own file (partial methods below).
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Galnobex.StandIn;

public sealed partial class StandInServer : IAsyncDisposable
{
    private readonly WebApplication _app;

    private StandInServer(WebApplication app) => _app = app;

    /// <summary>The root address, such as http://127.0.0.1:5080.</summary>
    public string BaseUrl => _app.Urls.First();

    /// <summary>Starts the server on 127.0.0.1; port 0 takes any free port.</summary>
    public static async Task<StandInServer> StartAsync(int port = 0)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        var app = builder.Build();
        var server = new StandInServer(app);
        server.MapAlertRoutes(app);
        server.MapIntegrationRoutes(app);
        server.MapPushRoutes(app);
        server.MapSentryRoutes(app);
        await app.StartAsync();
        return server;
    }

    /// <summary>Completes when the host stops, as on Ctrl+C or SIGTERM.</summary>
    public Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

    /// <summary>The Galnobex REST calls: pairing, alerts, responses and availability.</summary>
    partial void MapAlertRoutes(WebApplication app);

    /// <summary>The lab-ordering browser's page-load, script and close callbacks.</summary>
    partial void MapIntegrationRoutes(WebApplication app);

    /// <summary>The Pusher channel protocol over a WebSocket.</summary>
    partial void MapPushRoutes(WebApplication app);

    /// <summary>Sentry event envelopes.</summary>
    partial void MapSentryRoutes(WebApplication app);

    public async ValueTask DisposeAsync() => await _app.DisposeAsync();
}
