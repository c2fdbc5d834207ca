using System.Net.Http.Json;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Common.Json;
using Com.Galnobex.DtAppCore.Interfaces.Model;
using Com.Galnobex.DtAppCore.Model;
using Com.Galnobex.DtAppCore.Service;
using Com.Galnobex.Logging.Pattern;

namespace Galnobex.Tests;

public class PushTests
{
    [Fact]
    public async Task AlertsRaisedOnTheServerArriveOnThePairedChannelAndOtherDataIsDropped()
    {
        var server = await TestSetup.Server;
        var pairing = server.IssuePairing("Cara", "Ward 7").FromJson<IServerAppPairingInfo>(new JsonConcreteConverter<IServerAppPairingInfo, ServerAppPairingInfo>())!;
        var push = new GalnobexPushService(LoggerSource.Default);
        var received = new List<IPanicAlert[]>();
        push.AlertReceived += (_, e) => { lock (received) received.Add(e.ActiveAlerts); };

        await push.ConnectAsync(pairing.PanicButtonNotificationKey!, pairing.PanicButtonNotificationChannel!);
        Assert.True(await TestSetup.WaitFor(() => push.IsConnected));
        // The subscription follows the connection, so the alert is raised again until one arrives.
        using var http = new HttpClient();
        for (var i = 0; i < 10 && received.Count == 0; i++)
        {
            await http.PostAsJsonAsync(pairing.PanicButtonActivateAlertUrl, new { windowsUser = "cara-win", locationId = pairing.LocationId });
            await TestSetup.WaitFor(() => received.Count > 0);
        }

        var alert = received[0][0];
        Assert.Equal(("Cara", "Ward 7"), (alert.TriggeringStaffName, alert.LocationName));
        Assert.Equal(pairing.StaffId, alert.TriggeringStaffId);
        Assert.NotNull(alert.Id);

        var marker = Guid.NewGuid().ToString();
        await server.PublishAsync(pairing.PanicButtonNotificationChannel!, "panic-alert-created", marker);
        server.CancelAlert(alert.Id);
        Assert.True(await TestSetup.WaitFor(() => received.Any(a => a.Length == 0)));
        Assert.DoesNotContain(received, a => a.Length > 0 && a[0].Id != alert.Id);
        Assert.Contains($"Alert received, but no usable data (or unable to convert to object)", TestSetup.LogText());
        Assert.Contains(marker, TestSetup.LogText());

        await push.CloseAsync();
        Assert.False(push.IsConnected);
    }
}
