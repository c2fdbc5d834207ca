// Stands in for Sentry's ingestion endpoint (POST /api/{project}/envelope/), which the Sentry SDK
// sends its events to when the DSN points here. It reads each envelope (gzip-compressed or not)
// into its items and keeps them in memory for whoever asks.
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Galnobex.StandIn;

public sealed partial class StandInServer
{
    private readonly List<SentryItem> _sentryItems = [];

    /// <summary>One item of a received envelope: its project, its type ("event", "session"...) and its JSON.</summary>
    public sealed record SentryItem(string Project, string Type, string Payload);

    /// <summary>Every envelope item received so far, in order.</summary>
    public IReadOnlyList<SentryItem> SentryItems
    {
        get { lock (_sentryItems) return [.. _sentryItems]; }
    }

    partial void MapSentryRoutes(WebApplication app)
    {
        app.MapPost("/api/{project}/envelope", async (string project, HttpRequest request) =>
        {
            var body = request.Headers.ContentEncoding == "gzip" ? new GZipStream(request.Body, CompressionMode.Decompress) : request.Body;
            using var buffer = new MemoryStream();
            await body.CopyToAsync(buffer);
            var data = buffer.ToArray();

            // Envelope: a header line, then for each item a header line and its payload, whose
            // byte length the item header gives or, without one, runs to the next newline.
            var pos = 0;
            string? Line()
            {
                if (pos >= data.Length) return null;
                var end = Array.IndexOf(data, (byte)'\n', pos);
                if (end < 0) end = data.Length;
                var line = Encoding.UTF8.GetString(data, pos, end - pos);
                pos = end + 1;
                return line;
            }

            using var header = JsonDocument.Parse(Line() ?? "{}");
            var items = new List<SentryItem>();
            while (Line() is { Length: > 0 } itemHeaderLine)
            {
                using var itemHeader = JsonDocument.Parse(itemHeaderLine);
                var type = itemHeader.RootElement.GetProperty("type").GetString() ?? "";
                if (itemHeader.RootElement.TryGetProperty("length", out var length))
                {
                    items.Add(new SentryItem(project, type, Encoding.UTF8.GetString(data, pos, length.GetInt32())));
                    pos += length.GetInt32() + 1;
                }
                else
                {
                    items.Add(new SentryItem(project, type, Line() ?? ""));
                }
            }

            lock (_sentryItems) _sentryItems.AddRange(items);
            return Results.Ok(new { id = header.RootElement.TryGetProperty("event_id", out var id) ? id.GetString() : null });
        });
    }
}
