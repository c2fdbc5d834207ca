using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Common.Json;
using Com.Galnobex.Common.Web;
using Com.Galnobex.DtAppCore.Config;
using Com.Galnobex.DtAppCore.Definitions;
using Com.Galnobex.DtAppCore.Interfaces.Config;
using Com.Galnobex.DtAppCore.Interfaces.Model;
using Com.Galnobex.DtAppCore.Model;
using Com.Galnobex.Hardware.Management;
using Com.Galnobex.Logging.Pattern;
using Galnobex.StandIn;

namespace Galnobex.Tests;

/// <summary>
/// The engine as the desktop program builds it, against the shared stand-in server. Engines share
/// the Windows user's config file, so they all live in this one class (run one after another).
/// </summary>
public class AlertsEngineTests
{
    /// <summary>
    /// Turns a tray icon and tooltip into their attached descriptions, the pair of strings that
    /// TrayRecorder.Last is compared with.
    /// </summary>
    private static (string, string) Tray(AppTrayState icon, AppTrayTooltip tip) => (icon.GetAttachedDescription(), tip.GetAttachedDescription());

    /// <summary>
    /// Re-reads the user's config on each call, so a wait sees what the engine has written since.
    /// </summary>
    private static IUserConfigData Saved() => new DtAppConfigAccess().GetUserConfigData(Environment.UserName);

    [Fact]
    public async Task EngineWalksFromASavedPairingThroughButtonPairingAlertsResponsePressUnpairingAndServerErrorWhileASecondInstanceFindsNoPort()
    {
        var server = await TestSetup.Server;
        await TestSetup.WaitFor(() => NetworkHelper.Instance.IsConnected);
        Environment.SetEnvironmentVariable("GALNOBEX_BUTTON_EMULATOR", "1");
        // Ann's app was paired on an earlier run; her button comes up once the engine starts.
        var annJson = server.IssuePairing("Ann", "Ward 3");
        // The converter lets the pairing JSON be read into the interface by building a
        // ServerAppPairingInfo.
        var ann = annJson.FromJson<IServerAppPairingInfo>(new JsonConcreteConverter<IServerAppPairingInfo, ServerAppPairingInfo>())!;
        // Saved with no button, so the button that comes up is paired as new.
        new DtAppConfigAccess().SavePairingInfo(Environment.UserName, ann, null);
        var tray = new TrayRecorder();
        var alerts = new ActiveAlertsManager();
        var states = new ConcurrentQueue<AppUsabilityState>();
        var notifications = new ConcurrentQueue<AlertsEngineNotification>();
        using var guardian = new SentryAppGuardian();
        // The local pairing server takes a port from this range; ListeningOnPort reports the one
        // it got.
        using var engine = new AlertsEngine(alerts, tray, new LabOrderingEngine(), LoggerSource.Default, guardian, new Range(23330, 23339));
        engine.StateChanged += (_, e) => states.Enqueue(e.NewState);
        engine.Notification += (_, e) => notifications.Enqueue(e.Notification);
        // Only the last recorded state counts, so an earlier pass through the same state does not
        // satisfy the wait.
        Task<bool> StateIs(AppUsabilityState s) => TestSetup.WaitFor(() => states.LastOrDefault() == s);
        var port = engine.ListeningOnPort;
        // The desktop program's local endpoint, which the web app uses to get, post and delete the
        // pairing.
        var local = $"http://localhost:{port}/pairing";
        using var http = new HttpClient();

        Assert.True(await StateIs(AppUsabilityState.Ok));

        // The button paired as it came up: the server, the config and the web app's GET /pairing hold its id.
        var buttonId = PanicButtonStateManager.Emulator!.Identifier;
        Assert.True(await TestSetup.WaitFor(() => Saved().LastPairedButton == buttonId));
        // The server's pairings are keyed by staff id, and Ann's now lists only the emulated
        // button.
        Assert.Equal([buttonId], server.Pairings[ann.StaffId!].PanicButtonIdentifiers);
        var pairing = JsonDocument.Parse(await http.GetStringAsync(local)).RootElement;
        Assert.Equal((ann.LocationId, buttonId), (pairing.GetProperty("locationId").GetString(), pairing.GetProperty("panicButtonIdentifiers")[0].GetString()));
        // Clearing the button pairing raises ButtonUnpaired, clears the saved button and empties
        // the server's list.
        await engine.ClearButtonPairingAsync();
        Assert.Equal((AlertsEngineNotification.ButtonUnpaired, null), (notifications.Last(), Saved().LastPairedButton));
        Assert.Empty(server.Pairings[ann.StaffId!].PanicButtonIdentifiers!);

        // Sentry was set up from the pairing's DSN.
        var marker = Guid.NewGuid().ToString();
        // A fresh GUID lets the test find its own event among all the items the shared server has
        // received.
        guardian.Log(marker);
        Assert.True(await TestSetup.WaitFor(() => server.SentryItems.Any(i => i.Type == "event" && i.Payload.Contains(marker))));

        // Another staff member at the location raises an alert: it arrives on the push channel.
        Assert.True(await TestSetup.WaitFor(() => TestSetup.LogText().Contains($"Connection to channel {ann.PanicButtonNotificationChannel} successful")));
        // Bob is at the same location, so his activate-alert URL raises an alert that reaches
        // Ann's push channel.
        var bob = server.IssuePairing("Bob", "Ward 3").FromJson<IServerAppPairingInfo>(new JsonConcreteConverter<IServerAppPairingInfo, ServerAppPairingInfo>())!;
        await http.PostAsJsonAsync(bob.PanicButtonActivateAlertUrl, new { windowsUser = "bob-win", locationId = bob.LocationId });
        Assert.True(await TestSetup.WaitFor(() => tray.Last == Tray(AppTrayState.Alert, AppTrayTooltip.AlertResponseRequired)));

        // Reads the server's active alerts for Ann's location again on each call.
        JsonElement[] ServerAlerts() => [.. JsonDocument.Parse(server.ActiveAlertsJson(ann.LocationId!)).RootElement.GetProperty("panicAlerts").EnumerateArray()];
        // Bob's alert is the only one displayed; true answers it as responding, which the server
        // records under Ann's name.
        engine.RespondToPanicAlert(true, alerts.FilteredAlertsForDisplay.Single());
        Assert.True(await TestSetup.WaitFor(() => ServerAlerts().Single().GetProperty("responses").EnumerateArray()
            .Any(r => r.GetProperty("staffName").GetString() == "Ann" && r.GetProperty("action").GetString() == "responding")));

        // A press of the (emulated) button raises Ann's alert on the server.
        PanicButtonStateManager.Emulator!.Press();
        Assert.True(await TestSetup.WaitFor(() => ServerAlerts().Any(a => a.GetProperty("triggeringStaffName").GetString() == "Ann")));

        // A copy of Ann's pairing with a disabled reason; posting it disables alerts without
        // sending any new alert.
        var disabled = JsonNode.Parse(annJson)!;
        disabled["panicButtonDisabledReason"] = "Disabled by the practice";
        (await http.PostAsync(local, new StringContent(disabled.ToJsonString()))).EnsureSuccessStatusCode();
        Assert.True(await StateIs(AppUsabilityState.AlertsDisabled));
        Assert.Single(ServerAlerts(), a => a.GetProperty("triggeringStaffName").GetString() == "Ann");
        // While disabled, the tooltip is the server's reason text rather than a fixed tooltip.
        Assert.Equal((AppTrayState.Notification.GetAttachedDescription(), "Disabled by the practice"), tray.Last);

        (await http.DeleteAsync(local)).EnsureSuccessStatusCode();
        // After DELETE the pairing is gone from the config, and GET then answers 204 No Content.
        Assert.True(await StateIs(AppUsabilityState.ApplicationUnpaired));
        Assert.Null(Saved().PairingInfo);
        Assert.Equal(HttpStatusCode.NoContent, (await http.GetAsync(local)).StatusCode);

        // A 500 on the active alerts (an expired login on the server) clears the pairing again.
        try
        {
            // Makes the server answer its active alerts with 500; the finally block puts it back,
            // since later tests use the same server.
            server.ActiveAlertsStatus = HttpStatusCode.InternalServerError;
            // The web app (another origin) hands the pairing to the desktop app.
            var preflight = new HttpRequestMessage(HttpMethod.Options, local) { Headers = { { "Origin", "https://web.example" }, { "Access-Control-Request-Method", "POST" } } };
            // The engine answers a cross-origin preflight with a wildcard origin, so a browser
            // page may post the pairing.
            Assert.Equal("*", (await http.SendAsync(preflight)).Headers.GetValues("Access-Control-Allow-Origin").Single());
            (await http.PostAsync(local, new StringContent(annJson))).EnsureSuccessStatusCode();
            // With the 500 the engine shows the login tooltip and removes the pairing it has just
            // saved.
            Assert.True(await TestSetup.WaitFor(() => tray.Last == Tray(AppTrayState.Notification, AppTrayTooltip.AlertsUnavailableLogin)));
            Assert.Null(Saved().PairingInfo);
        }
        finally
        {
            server.ActiveAlertsStatus = null;
        }

        // A second instance: the only port of its range not excluded is the first one's.
        var secondTray = new TrayRecorder();
        var secondStates = new ConcurrentQueue<AppUsabilityState>();
        // Range (port, port+1) with port+1 excluded leaves only the first engine's port, which is
        // in use, so ListeningOnPort is -1.
        using var second = new AlertsEngine(new ActiveAlertsManager(), secondTray, new LabOrderingEngine(), LoggerSource.Default, null, new Range(port, port + 1), port + 1);
        second.StateChanged += (_, e) => secondStates.Enqueue(e.NewState);
        Assert.Equal((-1, "Unable to communicate with the server - no ports available"), (second.ListeningOnPort, secondTray.Balloons.Single()));
        Assert.True(await TestSetup.WaitFor(() => secondStates.LastOrDefault() == AppUsabilityState.LocalServerUnavailable));
        // With no local port the state is LocalServerUnavailable and the tray shows the no-ports
        // tooltip.
        Assert.Equal(Tray(AppTrayState.Notification, AppTrayTooltip.NoPortsAvailable), secondTray.Last);
    }

    [Fact]
    public async Task EngineWhoseServerIsDownWhileTheNetworkIsUpReportsTheServerUnavailableAndKeepsTheButtonPairingItCouldNotSend()
    {
        await TestSetup.Server;
        await TestSetup.WaitFor(() => NetworkHelper.Instance.IsConnected);
        Environment.SetEnvironmentVariable("GALNOBEX_BUTTON_EMULATOR", "1");
        // Dee's app was paired with a server that is down now; her button was paired as B1.
        var down = await StandInServer.StartAsync();
        var dee = down.IssuePairing("Dee", "Ward 9").FromJson<IServerAppPairingInfo>(new JsonConcreteConverter<IServerAppPairingInfo, ServerAppPairingInfo>())!;
        await down.DisposeAsync();
        // The saved pairing carries button B1, which the engine must try to clear on the dead
        // server.
        new DtAppConfigAccess().SavePairingInfo(Environment.UserName, dee, "B1");
        var states = new ConcurrentQueue<AppUsabilityState>();
        var notifications = new ConcurrentQueue<AlertsEngineNotification>();
        using var engine = new AlertsEngine(new ActiveAlertsManager(), new TrayRecorder(), new LabOrderingEngine(), LoggerSource.Default, null, new Range(23330, 23339));
        engine.StateChanged += (_, e) => states.Enqueue(e.NewState);
        engine.Notification += (_, e) => notifications.Enqueue(e.Notification);

        // The network check passed above, so the failure is put down to the remote server rather
        // than the network.
        Assert.True(await TestSetup.WaitFor(() => states.LastOrDefault() == AppUsabilityState.RemoteServerUnavailable));
        await engine.ClearButtonPairingAsync();
        // The clear could not reach the server, so B1 stays saved and no notification is raised.
        Assert.Equal(("B1", 0), (Saved().LastPairedButton, notifications.Count));
    }
}
