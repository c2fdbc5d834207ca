namespace Com.Galnobex.DtAppCore.Definitions;

/// <summary>
/// Outcome of starting the integration browser.
/// </summary>
public enum LabOrderingResult
{
    Ok,
    TooManyInstances,
    NonSpecificFailure,
}
