using System.ComponentModel;

namespace Com.Galnobex.DtAppCore.Definitions;

/// <summary>
/// The tray icon; each description is the icon's asset path.
/// </summary>
public enum AppTrayState
{
    [Description("Com.Galnobex.DtApp.Assets.Icons.galnobex.ico")]
    Ok,
    [Description("Com.Galnobex.DtApp.Assets.Icons.galnobex-alert.ico")]
    Alert,
    [Description("Com.Galnobex.DtApp.Assets.Icons.galnobex-notification.ico")]
    Notification,
}
