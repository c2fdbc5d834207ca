using Com.Galnobex.Common.Definitions;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.DtAppCore.Definitions;
using Com.Galnobex.DtAppCore.Model;

namespace Galnobex.Tests;

public class DesktopAppTests
{
    // DesktopAppViewModel (WinUI timers, so not built here) maps overlay clicks by the message's
    // integer id and the button id: 5 + 101 unpairs, 9 + 100 asks to unpair, 103/104 on a message
    // that carries its alert answer that alert. These are the ids and tags it finds.
    [Fact]
    public void OverlayMessagesCarryTheIdsAndButtonsTheClickMappingReads()
    {
        static int[] Buttons(MessageBoxParameters m) => [.. m.VisibleButtons.Select(b => b.Id)];

        Assert.Equal(5, AppMessages.PanicAlertsUnpairButton.Id.ExtractInteger());
        Assert.Equal([101, 102], Buttons(AppMessages.PanicAlertsUnpairButton));
        Assert.Equal(9, AppMessages.PanicAlertsPairingIssue.Id.ExtractInteger());
        Assert.Equal([100, 7], Buttons(AppMessages.PanicAlertsPairingIssue));
        Assert.All([.. AppMessages.AllMessages, AppMessages.PanicAlertsPairingIssue, AppMessages.PanicAlertsConnectionIssue], m => Assert.Null(m.Tag));

        // An alert's message keeps the server's id, which can read as 5; the alert it carries
        // routes the click.
        var alert = new PanicAlert { Id = "e5b1c2d4-0000-4000-8000-000000000009", TriggeringStaffName = "Ann", LocationName = "Room 1" };
        var message = AppMessages.GetPanicAlert(alert);
        Assert.Equal(5, message.Id.ExtractInteger());
        Assert.Same(alert, message.Tag);
        Assert.Equal([103, 104], Buttons(message));
    }
}
