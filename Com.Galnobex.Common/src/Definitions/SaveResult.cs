namespace Com.Galnobex.Common.Definitions;

/// <summary>
/// Result of an attempted save.
/// </summary>
public enum SaveResult
{
    /// <summary>
    /// Save successful.
    /// </summary>
    Ok,
    /// <summary>
    /// No data to save.
    /// </summary>
    NoData,
    /// <summary>
    /// Error writing data.  In general, effort has been made to absract write mechanism from
    /// generic implementation but the permission should be noted.
    /// </summary>
    WriteError,
}
