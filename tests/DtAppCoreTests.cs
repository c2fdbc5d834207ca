using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;
using Com.Galnobex.Common.Definitions;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Common.Json;
using Com.Galnobex.Common.Web;
using Com.Galnobex.DtAppCore.Config;
using Com.Galnobex.DtAppCore.Definitions;
using Com.Galnobex.DtAppCore.Extensions;
using Com.Galnobex.DtAppCore.Interfaces.Model;
using Com.Galnobex.DtAppCore.Model;
using Com.Galnobex.DtAppCore.Service;
using Com.Galnobex.Logging.Pattern;
using Galnobex.StandIn;

namespace Galnobex.Tests;

public class DtAppCoreTests
{
    /// <summary>
    /// Each converter lets FromJson build the concrete class wherever the model declares an
    /// interface, so a payload's alerts and responses deserialize.
    /// </summary>
    private static readonly JsonConverter[] Converters =
    [
        new JsonConcreteConverter<IPanicAlert, PanicAlert>(),
        new JsonConcreteConverter<IPanicAlertsPayload, PanicAlertsPayload>(),
        new JsonConcreteConverter<IAlertResponse, AlertResponse>(),
        new JsonDateTimeConverter(),
    ];

    /// <summary>
    /// One string serves as both id and name for the triggering staff member and for each
    /// responder, so a test names a staff member once.
    /// </summary>
    private static PanicAlert Alert(string id, string by, params (string Staff, ResponseAction Action)[] responses) => new()
    {
        Id = id, TriggeringStaffId = by, TriggeringStaffName = by, LocationName = "Room 1", AlertStartedDateTime = DateTime.Now,
        Responses = [.. responses.Select(r => new AlertResponse { StaffId = r.Staff, StaffName = r.Staff, ActionType = r.Action })],
    };

    private static ServerAppPairingInfo CompletePairing()
    {
        var pi = (ServerAppPairingInfo)ServerAppPairingInfo.GenerateTestData();
        // Gives the test data Sentry settings, so round trips and comparisons cover a fully filled
        // pairing.
        pi.SentryDsn = "http://key@127.0.0.1/1";
        pi.SentryEnvironment = "tests";
        return pi;
    }

    [Fact]
    public void ModelsRoundTripThroughTheConverters()
    {
        const string json = """
            {"panicAlerts":[{"id":"a1","triggeringStaffId":"s1","triggeringStaffName":"Ann","locationName":"Room 1",
              "alertStartedDateTime":"2024-05-01T10:20:30Z","responses":[{"staffId":"s2","staffName":"Bob","action":"responding"},
              {"staffId":"s3","staffName":"Cy","action":"not-responding"}]}]}
            """;
        var payload = json.FromJson<IPanicAlertsPayload>(Converters)!;
        var options = new JsonSerializerOptions();
        foreach (var c in Converters) options.Converters.Add(c);
        // Serializes with the same converters and parses again, so the loop below checks both the
        // first read and the round trip.
        var back = JsonSerializer.Serialize(payload, options).FromJson<IPanicAlertsPayload>(Converters)!;

        foreach (var a in new[] { payload.Alerts![0], back.Alerts![0] })
        {
            Assert.Equal(("a1", "s1", "Ann", "Room 1"), (a.Id, a.TriggeringStaffId, a.TriggeringStaffName, a.LocationName));
            // The UTC instant in the JSON is expected back as local time.
            Assert.Equal(new DateTime(2024, 5, 1, 10, 20, 30, DateTimeKind.Utc).ToLocalTime(), a.AlertStartedDateTime);
            Assert.Equal([ResponseAction.Responding, ResponseAction.NotResponding], a.Responses!.Select(r => r.ActionType));
        }

        var pi = CompletePairing();
        Assert.Equal<IServerAppPairingInfo>(pi, pi.ToJson()!.FromJson<IServerAppPairingInfo>(new JsonConcreteConverter<IServerAppPairingInfo, ServerAppPairingInfo>()));
        // The pairing response carries the pairing's location id and the button ids in the order
        // passed.
        var local = JsonDocument.Parse(pi.ToPairingResponse("B1", "B2")!).RootElement;
        Assert.Equal(pi.LocationId, local.GetProperty("locationId").GetString());
        Assert.Equal("B2", local.GetProperty("panicButtonIdentifiers")[1].GetString());
        // Test data with missing items gives no pairing response.
        Assert.Null(ServerAppPairingInfo.GenerateTestData(missingItems: true).ToPairingResponse("B1"));
    }

    [Fact]
    public void PairingReportsMissingSettingsAndComparesWithoutSentry()
    {
        var pi = CompletePairing();
        Assert.Null(pi.GetIntegrityInfo());

        var broken = CompletePairing();
        broken.LocationId = broken.PanicButtonActivateAlertUrl = null;
        // Missing settings are reported by property name, in this order.
        Assert.Equal(["LocationId", "PanicButtonActivateAlertUrl"], broken.GetIntegrityInfo());
        broken.PanicButtonDisabledReason = "Disabled by the practice";
        // Once the pairing carries a disabled reason, the missing settings are no longer reported.
        Assert.Null(broken.GetIntegrityInfo());

        var other = CompletePairing();
        other.SentryDsn = null;
        // Pairings that differ only in SentryDsn compare equal through both Equals overloads and
        // share a hash code.
        Assert.True(pi.Equals(other) && pi.Equals((object)other) && pi.GetHashCode() == other.GetHashCode());
        other.PanicButtonActiveAlertsUrl += "&x";
        Assert.False(pi.Equals(other) || pi.Equals((object)other));
        Assert.False(pi.Equals(null));
    }

    [Fact]
    public void PanicAlertMessageJoinsRespondingNames()
    {
        // Concatenates the message's sub-items into one string, or gives null when the message has
        // none.
        string? Responders(PanicAlert a) => AppMessages.GetPanicAlert(a).SubSubMessageItems is { } items ? string.Concat(items.Select(i => i.Value)) : null;

        var three = Alert("a1", "Ann", ("A", ResponseAction.Responding), ("X", ResponseAction.NotResponding), ("B", ResponseAction.Responding), ("C", ResponseAction.Responding));
        var message = AppMessages.GetPanicAlert(three);

        Assert.Equal(("a1", "Ann has pressed the panic button in Room 1.", (object?)three), (message.Id, message.Message, message.Tag));
        Assert.Equal("A, B and C are responding", Responders(three));
        // Names are bold and the joining text is not: "A", ", ", "B", " and ", "C", " are
        // responding" give the six flags.
        Assert.Equal([true, false, true, false, true, false], message.SubSubMessageItems!.Select(i => i.Bold));
        Assert.Equal("A is responding", Responders(Alert("a2", "Ann", ("A", ResponseAction.Responding))));
        // An alert whose only response is not-responding shows no responder line.
        Assert.Null(Responders(Alert("a3", "Ann", ("X", ResponseAction.NotResponding))));
    }

    [Fact]
    public void AlertsManagerHidesMyOwnAndAnsweredAlertsAndTracksMyAlert()
    {
        var manager = new ActiveAlertsManager();
        var updates = 0;
        manager.AlertsUpdated += (_, _) => updates++;
        var mine = Alert("a1", "me");
        var answered = Alert("a2", "ann", ("me", ResponseAction.NotResponding));
        var open = Alert("a3", "bob", ("ann", ResponseAction.Responding));

        manager.Update("me", mine, answered, open);
        // The display list leaves out the staff member's own alert and the alert they have already
        // answered.
        Assert.Equal([open], manager.FilteredAlertsForDisplay);
        Assert.Equal(ResponseAction.NotResponding, manager.GetResponseAction("me"));
        Assert.Equal(ResponseAction.None, manager.GetResponseAction("cy"));
        Assert.True(manager.IsResponseRequired("me"));
        Assert.False(manager.IsLocalCancel("me"));

        // This update holds only the staff member's own alert, which has a responding answer from
        // bob.
        manager.Update("me", Alert("a1", "me", ("ann", ResponseAction.NotResponding), ("bob", ResponseAction.Responding)));
        Assert.Equal(ResponseAction.Responding, manager.GetResponseAction("me"));
        Assert.False(manager.IsResponseRequired("bob"));

        manager.Update("me");
        // After the staff member's own alert has left the list, IsLocalCancel turns true.
        Assert.True(manager.IsLocalCancel("me"));
        Assert.Empty(manager.FilteredAlertsForDisplay);
        manager.Update("me");
        // Four updates raise three events: the repeated empty update raises none.
        Assert.Equal(3, updates);
    }

    [Fact]
    public void UserConfigIsSavedAndReadBackOnTheNextStart()
    {
        // A fresh user name keeps each run's config file apart from earlier ones.
        var user = "user-" + Guid.NewGuid();
        var access = new DtAppConfigAccess(LoggerSource.Default);
        var held = access.GetUserConfigData(user);
        Assert.Null(held.PairingInfo);

        var pi = CompletePairing();
        access.SavePairingInfo(user, pi, null);
        access.SavePairedButtonId(user, "B1");
        // The object read before saving already shows the new button id.
        Assert.Equal("B1", held.LastPairedButton);

        // A new DtAppConfigAccess reads the saved file back.
        var read = new DtAppConfigAccess().GetUserConfigData(user);
        Assert.Equal<IServerAppPairingInfo>(pi, read.PairingInfo);
        Assert.Equal((pi.StaffId, "B1"), (read.GetStaffId(), read.LastPairedButton));
        Assert.StartsWith(TestSetup.LocalAppData, Directory.GetFiles(TestSetup.LocalAppData, user + ".json", SearchOption.AllDirectories).Single());

        // Clearing the pairing still keeps the last paired button.
        access.SavePairingInfo(user, null, "B1");
        read = new DtAppConfigAccess().GetUserConfigData(user);
        Assert.Null(read.PairingInfo);
        Assert.Equal("B1", read.LastPairedButton);
    }

    private sealed class Pairing(string? json) : IAppPairingInfoProvider
    {
        public IServerAppPairingInfo? Current { get; private set; } = json.FromJson<IServerAppPairingInfo>(new JsonConcreteConverter<IServerAppPairingInfo, ServerAppPairingInfo>());
        public string? MainButtonId => null;
        public void Set(IServerAppPairingInfo? pi) => Current = pi;
    }

    [Fact]
    public async Task RemoteServiceRaisesListsAndAnswersAlertsOnTheServer()
    {
        // The remote service needs the network helper to report a connection first.
        await TestSetup.WaitFor(() => NetworkHelper.Instance.IsConnected);
        await using var server = await StandInServer.StartAsync();
        var ann = new Pairing(server.IssuePairing("Ann", "Room 1"));
        var bob = new Pairing(server.IssuePairing("Bob", "Room 1"));
        using var annApi = new GalnobexRemoteApiService(ann, LoggerSource.Default);
        using var bobApi = new GalnobexRemoteApiService(bob, LoggerSource.Default);

        Assert.True((await annApi.PairAsync(["B1"])).Success);
        Assert.Equal(["B1"], server.Pairings[ann.Current!.StaffId].PanicButtonIdentifiers);
        Assert.True((await annApi.PingAsync()).Success);
        Assert.True((await annApi.SignalAlertAsync("ann-win", ann.Current.LocationId, ann.Current.RoomId)).Success);

        var (header, payload) = await bobApi.GetActiveAlertsAsync();
        var alert = Assert.Single(payload!.Alerts!);
        Assert.True(header.Success);
        Assert.Equal(("Ann", "Room 1"), (alert.TriggeringStaffName, alert.LocationName));
        // The server's UTC start time comes back as local time within the last minute.
        Assert.InRange(alert.AlertStartedDateTime!.Value, DateTime.Now.AddMinutes(-1), DateTime.Now);

        Assert.True((await bobApi.SignalRespondingAsync(alert.Id!, true, "bob-win", bob.Current!.StaffId)).Success);
        var annAlerts = (await annApi.GetActiveAlertsAsync()).Payload!.Alerts!;
        Assert.Equal(("Bob", ResponseAction.Responding), Assert.Single(annAlerts.Single().Responses!) is var r ? (r.StaffName, r.ActionType) : default);
        var manager = new ActiveAlertsManager();
        manager.Update(ann.Current.StaffId, annAlerts);
        // For Ann's staff id the manager reports the responding answer on her alert.
        Assert.Equal(ResponseAction.Responding, manager.GetResponseAction(ann.Current.StaffId));

        // Forces the active-alerts call to fail with 500; the header keeps the status and the
        // payload is null.
        server.ActiveAlertsStatus = HttpStatusCode.InternalServerError;
        (header, payload) = await bobApi.GetActiveAlertsAsync();
        Assert.Equal((HttpStatusCode.InternalServerError, (IPanicAlertsPayload?)null), (header.StatusCode, payload));

        using var unpaired = new GalnobexRemoteApiService(new Pairing(null));
        // Without a pairing, both calls give null instead of a response header.
        Assert.Equal(((ResponseHeader?)null, (IPanicAlertsPayload?)null), await unpaired.GetActiveAlertsAsync());
        Assert.Null(await unpaired.PairAsync(["B1"]));
    }
}
