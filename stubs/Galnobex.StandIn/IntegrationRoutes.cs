// Stand-in for the Galnobex web server's side of the lab-ordering integration browser: the callback
// URL that the browser posts its page loads, script callbacks and close to, answering each page's
// callbacks with the JavaScript held for that page. Scripts are handed to it by
// PUT /integration/scripts?page=<page url> (body: the script); GET /integration/callbacks lists
// what the browser has reported.
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Galnobex.StandIn;

public sealed partial class StandInServer
{
    /// <summary>One report from the browser: "page-load", "script-callback" or "closed".</summary>
    public sealed record IntegrationCallback(string Kind, string? PageUrl, string? Value);

    /// <summary>Scripts waiting for each page address; each callback from that page takes the next.</summary>
    private readonly ConcurrentDictionary<string, ConcurrentQueue<string>> _integrationScripts = new();

    private readonly ConcurrentQueue<IntegrationCallback> _integrationCallbacks = new();

    partial void MapIntegrationRoutes(WebApplication app)
    {
        app.MapPut("/integration/scripts", async (string page, HttpRequest request) =>
        {
            var script = await new StreamReader(request.Body).ReadToEndAsync();
            _integrationScripts.GetOrAdd(page, _ => new ConcurrentQueue<string>()).Enqueue(script);
            return Results.NoContent();
        });

        app.MapGet("/integration/callbacks", () => _integrationCallbacks.ToArray());

        app.MapPost("/integration/callback", async (HttpRequest request) =>
        {
            if (!request.HasJsonContentType()) return Results.StatusCode(StatusCodes.Status415UnsupportedMediaType);
            JsonElement body;
            try
            {
                body = (await JsonDocument.ParseAsync(request.Body)).RootElement;
            }
            catch (JsonException)
            {
                return Results.BadRequest(new { success = false });
            }

            if (Text(body, "state") == "closed")
            {
                _integrationCallbacks.Enqueue(new IntegrationCallback("closed", Text(body, "url"), null));
                return Results.Json(new { success = true });
            }

            var page = body.TryGetProperty("mainPage", out var mainPage) ? Text(mainPage, "url") : null;
            // The script's value comes base64 encoded; a page load has none.
            var value = Text(body, "callbackParameter");
            value = value == null ? null : Encoding.UTF8.GetString(Convert.FromBase64String(value));
            _integrationCallbacks.Enqueue(new IntegrationCallback(value == null ? "page-load" : "script-callback", page, value));

            string? script = null;
            if (page != null && _integrationScripts.TryGetValue(page, out var scripts))
                scripts.TryDequeue(out script);
            return Results.Json(new
            {
                success = true,
                javascript = script == null ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(script))
            });
        });
    }

    private static string? Text(JsonElement element, string name)
        => element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;
}
