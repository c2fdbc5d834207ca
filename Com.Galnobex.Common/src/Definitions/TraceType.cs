namespace Com.Galnobex.Common.Definitions;

/// <summary>
/// Focus on trace enabled with various levels.
/// </summary>
public enum TraceType
{
    /// <summary>
    /// No trace
    /// </summary>
    None,
    /// <summary>
    /// Complete tracing
    /// </summary>
    All,
    /// <summary>
    /// Tracing with emphasis on errors.
    /// </summary>
    Errors
}
