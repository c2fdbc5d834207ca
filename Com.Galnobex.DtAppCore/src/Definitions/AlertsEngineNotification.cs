namespace Com.Galnobex.DtAppCore.Definitions;

/// <summary>
/// One-off notices of the engine.
/// </summary>
public enum AlertsEngineNotification
{
    ButtonPaired,
    ButtonUnpaired,
}
