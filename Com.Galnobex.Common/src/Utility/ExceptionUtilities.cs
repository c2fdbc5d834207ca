using Com.Galnobex.Common.Pattern;

namespace Com.Galnobex.Common.Utility;

/// <summary>
/// Runs work whose failure is reported rather than thrown.
/// </summary>
public static class ExceptionUtilities
{
    /// <summary>
    /// Runs the action and logs any exception it throws.
    /// </summary>
    /// <returns>The exception thrown, or null when the action completed.</returns>
    public static Exception? CatchException(Action action)
    {
        try
        {
            action();
            return null;
        }
        catch (Exception ex)
        {
            GenericLogger.Logger.ExceptionCallerLog(ex, "Exception caught");
            return ex;
        }
    }
}
