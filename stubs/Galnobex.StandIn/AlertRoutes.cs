// Stands in for the Galnobex web server's REST calls of the desktop app: pairing, availability
// check, activate alert, respond to alert and the active alert list. Alerts and responses live in
// memory. The URLs a pairing hands out carry the staff id as their token, as the real ones carry
// an access token, so each call knows which staff member it comes from.
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Galnobex.StandIn;

public sealed partial class StandInServer
{
    private const string AppRoot = "/integrations/windows-desktop-app";

    private static readonly JsonSerializerOptions WebJson = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    private readonly object _alertsGate = new();
    private readonly Dictionary<string, string> _staffNames = [];
    private readonly Dictionary<string, string> _locationNames = [];
    private readonly Dictionary<string, LocalPairing> _pairings = [];
    private readonly List<Alert> _alerts = [];

    /// <summary>
    /// Raised with the push event name ("panic-alert-created", "panic-alert-response-created",
    /// "panic-alert-responded", "panic-alert-cancelled") and the alert's location id whenever the
    /// alerts change.
    /// </summary>
    public event Action<string, string>? AlertsChanged;

    /// <summary>When set, active-alerts answers with this status instead of the list.</summary>
    public HttpStatusCode? ActiveAlertsStatus { get; set; }

    /// <summary>The pairing each staff member's desktop app last posted, by staff id.</summary>
    public IReadOnlyDictionary<string, LocalPairing> Pairings
    {
        get { lock (_alertsGate) return new Dictionary<string, LocalPairing>(_pairings); }
    }

    /// <summary>
    /// Registers a staff member at a location (staff at the same location name share it) and gives
    /// the pairing JSON the web app would hand to that staff member's desktop app.
    /// </summary>
    public string IssuePairing(string staffName, string locationName)
    {
        var staffId = Guid.NewGuid().ToString();
        string locationId;
        lock (_alertsGate)
        {
            _staffNames[staffId] = staffName;
            locationId = _locationNames.FirstOrDefault(l => l.Value == locationName).Key ?? Guid.NewGuid().ToString();
            _locationNames[locationId] = locationName;
        }

        var host = new Uri(BaseUrl).Authority;
        var app = BaseUrl + AppRoot;
        var token = "?token=" + staffId;
        return JsonSerializer.Serialize(new Dictionary<string, string>
        {
            ["staffId"] = staffId,
            ["locationId"] = locationId,
            ["pairingURL"] = $"{app}/pair{token}",
            ["panicButtonNotificationHost"] = host,
            ["panicButtonNotificationKey"] = "stand-in",
            ["panicButtonNotificationChannel"] = AlertsChannel(locationId),
            ["panicButtonActivateAlertURL"] = $"{app}/activate-alert{token}",
            ["panicButtonRespondToAlertURL"] = $"{app}/panic-button/response{token}",
            ["panicButtonServerAvailabilityCheckURL"] = $"{app}/availability-check",
            ["panicButtonActiveAlertsURL"] = $"{app}/panic-button/alerts/{locationId}{token}",
            ["sentryDSN"] = $"http://stand-in@{host}/1",
            ["sentryEnvironment"] = "stand-in",
        });
    }

    /// <summary>The push channel of a location's alerts.</summary>
    private static string AlertsChannel(string locationId) => "panic-alerts-" + locationId;

    /// <summary>Cancels an alert, as a staff member allowed to would in the web app.</summary>
    public void CancelAlert(string alertId)
    {
        Alert? alert;
        lock (_alertsGate)
        {
            alert = _alerts.FirstOrDefault(a => a.Id == alertId);
            if (alert == null) return;
            _alerts.Remove(alert);
        }

        AlertsChanged?.Invoke("panic-alert-cancelled", alert.LocationId);
    }

    /// <summary>The active alerts of a location as {"panicAlerts":[...]}.</summary>
    public string ActiveAlertsJson(string locationId)
    {
        lock (_alertsGate)
            return JsonSerializer.Serialize(new { panicAlerts = _alerts.Where(a => a.LocationId == locationId) }, WebJson);
    }

    partial void MapAlertRoutes(WebApplication app)
    {
        app.MapGet(AppRoot + "/availability-check", () => Results.Ok());

        app.MapPost(AppRoot + "/pair", (string? token, LocalPairing body) =>
        {
            lock (_alertsGate)
            {
                if (token == null || !_staffNames.ContainsKey(token)) return Results.Unauthorized();
                _pairings[token] = body;
            }

            return Results.Ok();
        });

        app.MapPost(AppRoot + "/activate-alert", (string? token, ActivateBody body) =>
        {
            Alert alert;
            lock (_alertsGate)
            {
                if (token == null || !_staffNames.TryGetValue(token, out var staffName)) return Results.Unauthorized();
                if (body.LocationId == null || !_locationNames.TryGetValue(body.LocationId, out var locationName)) return Results.BadRequest();

                alert = new Alert(Guid.NewGuid().ToString(), body.LocationId, body.WindowsUser, token, staffName, locationName, DateTime.UtcNow);
                _alerts.Add(alert);
            }

            AlertsChanged?.Invoke("panic-alert-created", alert.LocationId);
            return Results.Ok();
        });

        app.MapPost(AppRoot + "/panic-button/response", (string? token, RespondBody body) =>
        {
            Alert? alert;
            string eventName;
            lock (_alertsGate)
            {
                if (token == null || !_staffNames.TryGetValue(token, out var staffName)) return Results.Unauthorized();
                if (body.Action is not ("responding" or "not-responding")) return Results.BadRequest();
                alert = _alerts.FirstOrDefault(a => a.Id == body.PanicAlertId);
                if (alert == null) return Results.NotFound();

                // A staff member has one response per alert; answering again replaces it.
                var response = new AlertResponse(token, staffName, body.RespondingWindowsUserId, body.Action);
                var earlier = alert.Responses.FindIndex(r => r.StaffId == token);
                if (earlier < 0) alert.Responses.Add(response);
                else alert.Responses[earlier] = response;
                eventName = earlier < 0 ? "panic-alert-response-created" : "panic-alert-responded";
            }

            AlertsChanged?.Invoke(eventName, alert.LocationId);
            return Results.Ok();
        });

        app.MapGet(AppRoot + "/panic-button/alerts/{locationId}", (string locationId, string? token) =>
        {
            lock (_alertsGate)
                if (token == null || !_staffNames.ContainsKey(token)) return Results.Unauthorized();
            if (ActiveAlertsStatus is { } status) return Results.StatusCode((int)status);
            return Results.Content(ActiveAlertsJson(locationId), "application/json");
        });
    }

    /// <summary>The LocalAppPairingInfo a desktop app posts to pair.</summary>
    public sealed record LocalPairing(
        string? LocationId,
        string? RoomId,
        string? WindowsUserName,
        string? WindowsMachineName,
        string? WindowsOperatingSystemVersion,
        string? DesktopAppVersion,
        string[]? PanicButtonIdentifiers);

    private sealed record ActivateBody(string? WindowsUser, string? LocationId);

    private sealed record RespondBody(string? PanicAlertId, string? Action, string? RespondingWindowsUserId);

    private sealed record AlertResponse(string StaffId, string StaffName, string? WindowsUserId, string Action);

    private sealed record Alert(
        string Id,
        [property: JsonIgnore] string LocationId,
        string? TriggeringWindowsUser,
        string TriggeringStaffId,
        string TriggeringStaffName,
        string LocationName,
        DateTime AlertStartedDateTime)
    {
        public List<AlertResponse> Responses { get; } = [];
    }
}
