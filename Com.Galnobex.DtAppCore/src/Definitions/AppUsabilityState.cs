namespace Com.Galnobex.DtAppCore.Definitions;

/// <summary>
/// Whether alerts can work, and if not the first reason why.
/// </summary>
public enum AppUsabilityState
{
    None,
    Ok,
    AlertsDisabled,
    LocalServerUnavailable,
    ApplicationUnpaired,
    ButtonUnavailable,
    ButtonUnpaired,
    RemoteServerUnavailable,
    PushChannelDown,
}
