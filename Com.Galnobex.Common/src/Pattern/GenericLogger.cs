/*
 * Holds one process-wide, replaceable IGenericLogger that starts as NullLogger, so Logger is
 * non-null until a custom logger is assigned. NullLogger discards every message. Its only active
 * code is in the two LogElapsedTime overloads, which still run the supplied delegate so callers
 * keep its effects and result.
 */
using Com.Galnobex.Common.Interfaces.Pattern;

namespace Com.Galnobex.Common.Pattern;

/// <summary>
/// Generic logger.
/// </summary>
public static class GenericLogger
{
    /// <summary>
    /// Allows to set a custom logger.
    /// </summary>
    public static IGenericLogger Logger { get; set; } = new NullLogger();
}

/// <summary>
/// Default logger behind GenericLogger.Logger; every logging method has an empty body, so nothing
/// is written anywhere.
/// </summary>
internal class NullLogger : IGenericLogger
{
    /// <summary>
    /// Returns this same instance; with no state held, there is nothing to defer.
    /// </summary>
    public IGenericLogger Defer() => this;

    public void TraceLog(string formatString, params object[] prms)
    {
        // Empty logger.
    }

    public void InfoLog(string formatString, params object[] prms)
    {
        // Empty logger.
    }

    public void WarningLog(string formatString, params object[] prms)
    {
        // Empty logger.
    }

    public void ErrorLog(string formatString, params object[] prms)
    {
        // Empty logger.
    }

    public void FatalLog(string formatString, params object[] prms)
    {
        // Empty logger.
    }

    /// <summary>
    /// The exception, the stack-trace flag and any format arguments are all dropped.
    /// </summary>
    public void ExceptionLog(Exception e, bool showStackTrace = false, string? formatString = null, params object[] prms)
    {
        // Empty logger.
    }

    public void TraceCallerLog(string logString, string? caller = null)
    {
        // Empty logger.
    }

    public void InfoCallerLog(string logString, string? caller = null)
    {
        // Empty logger.
    }

    public void WarningCallerLog(string logString, string? caller = null)
    {
        // Empty logger.
    }

    public void ErrorCallerLog(string logString, string? caller = null)
    {
        // Empty logger.
    }

    public void FatalCallerLog(string logString, string? caller = null)
    {
        // Empty logger.
    }

    public void DebugCallerLog(string logString, string? caller = null)
    {
        // Empty logger.
    }

    public void ExceptionCallerLog(Exception e, string logString, bool showStackTrace = false, string? caller = null)
    {
        // Empty logger.
    }

    /// <summary>
    /// The condition picks nothing here: both logString and logStringFailure are dropped, whatever
    /// its value.
    /// </summary>
    public void ConditionalTraceCallerLog(bool condition, string logString, string? logStringFailure = null, string? caller = null)
    {
        // Empty logger.
    }

    public void ConditionalInfoCallerLog(bool condition, string logString, string? logStringFailure = null, string? caller = null)
    {
        // Empty logger.
    }

    public void ConditionalWarningCallerLog(bool condition, string logString, string? logStringFailure = null, string? caller = null)
    {
        // Empty logger.
    }

    public void ConditionalErrorCallerLog(bool condition, string logString, string? logStringFailure = null, string? caller = null)
    {
        // Empty logger.
    }

    public void ConditionalFatalCallerLog(bool condition, string logString, string? logStringFailure = null, string? caller = null)
    {
        // Empty logger.
    }

    public void ConditionalExceptionCallerLog(bool condition, Exception e, string logString, string? logStringFailure = null, bool showStackTrace = false, string? caller = null)
    {
        // Empty logger.
    }

    public void ConditionalDebugCallerLog(bool condition, string logString, string? logStringFailure = null, string? caller = null)
    {
        // Empty logger.
    }

    /// <summary>
    /// No time is measured, but the action still runs so the caller's work happens; a null action
    /// is skipped through the null-conditional call.
    /// </summary>
    public void LogElapsedTime(string logString, Action action, string? caller = null)
    {
        // Empty logger.
        action?.Invoke();
    }

    /// <summary>
    /// Returns the delegate's result unchanged, so callers get the same value as with a timing
    /// logger; here a null action throws NullReferenceException rather than being skipped.
    /// </summary>
    public T LogElapsedTime<T>(string logString, Func<T> action, string? caller = null)
    {
        // Empty logger.
        return action.Invoke();
    }
}
