namespace Com.Galnobex.DtAppCore.Interfaces.Model;

using Com.Galnobex.DtAppCore.Definitions;

/// <summary>
/// Starts the lab-ordering integration browser.
/// </summary>
public interface ILabOrderingEngine
{
    LabOrderingResult Run(ILaunchLegacyAppInfo launchInfo);
}
