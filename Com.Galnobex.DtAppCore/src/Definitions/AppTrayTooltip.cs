using System.ComponentModel;

namespace Com.Galnobex.DtAppCore.Definitions;

/// <summary>
/// The tray tooltip; each description is the text shown.
/// </summary>
public enum AppTrayTooltip
{
    /// <summary>
    /// The text comes from elsewhere (the server's disabled reason or an override).
    /// </summary>
    [Description("Galnobex Desktop")]
    Unspecified,
    [Description("Galnobex Desktop - panic alerts are active")]
    Standard,
    [Description("Panic alert triggered")]
    AlertTriggered,
    [Description("Panic alert - someone is responding")]
    AlertResponding,
    [Description("Panic alert - please respond")]
    AlertResponseRequired,
    [Description("Panic alerts unavailable - no ports available")]
    NoPortsAvailable,
    [Description("Panic alerts unavailable")]
    AlertsUnavailable,
    [Description("Panic alerts unavailable - please login to Galnobex on this computer")]
    AlertsUnavailableLogin,
    [Description("Unable to pair the panic button")]
    UnableToPair,
}
