namespace Com.Galnobex.Common.Definitions;

/// <summary>
/// Result of ping.
/// </summary>
public enum PingResult
{
    /// <summary>Successful ping</summary>
    Ok,
    /// <summary>Unsuccessful - reason unknown</summary>
    Fail,
    /// <summary>Unsuccessful - timed out</summary>
    Timeout
}
