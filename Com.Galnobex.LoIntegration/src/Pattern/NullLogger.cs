/*
 * Satisfies IGenericLogger without producing output: each call returns without storing, formatting
 * or displaying anything. Defer hands back the same object, so calls made on its result also reach
 * this do-nothing logger. Holding no fields, it has no shared state and needs no call order.
 */
using System;
using Com.Galnobex.Common.Interfaces.Pattern;

namespace Com.Galnobex.LoIntegration.Pattern
{
    /// <summary>
    /// IGenericLogger that discards every entry; all members are empty except the generic timing
    /// overload.
    /// </summary>
    internal class NullLogger : IGenericLogger
    {
        /// <summary>
        /// There is nothing to defer, so the same instance is returned.
        /// </summary>
        public IGenericLogger Defer()
        {
            return this;
        }

        /// <summary>
        /// The format string and arguments are never passed to string.Format, so a mismatched
        /// placeholder count cannot throw here as it would in GalnobexLog.
        /// </summary>
        public void TraceLog(string formatString, params object[] prms)
        {

        }

        public void InfoLog(string formatString, params object[] prms)
        {

        }

        public void WarningLog(string formatString, params object[] prms)
        {

        }

        public void ErrorLog(string formatString, params object[] prms)
        {

        }

        public void FatalLog(string formatString, params object[] prms)
        {

        }

        /// <summary>
        /// Neither the exception nor its inner chain is read, so a null exception passes through
        /// without error.
        /// </summary>
        public void ExceptionLog(Exception e, bool showStackTrace = false, string formatString = null, params object[] prms)
        {

        }

        public void TraceCallerLog(string logString, string caller = null)
        {

        }

        public void InfoCallerLog(string logString, string caller = null)
        {

        }

        public void WarningCallerLog(string logString, string caller = null)
        {

        }

        public void ErrorCallerLog(string logString, string caller = null)
        {

        }

        public void FatalCallerLog(string logString, string caller = null)
        {

        }

        public void DebugCallerLog(string logString, string caller = null)
        {

        }

        public void ExceptionCallerLog(Exception e, string logString, bool showStackTrace = false, string caller = null)
        {

        }

        /// <summary>
        /// The condition and the failure text are not examined, so the conditional variants end the
        /// same way whichever branch the caller expected.
        /// </summary>
        public void ConditionalTraceCallerLog(bool condition, string logString, string logStringFailure = null, string caller = null)
        {

        }

        public void ConditionalInfoCallerLog(bool condition, string logString, string logStringFailure = null, string caller = null)
        {

        }

        public void ConditionalWarningCallerLog(bool condition, string logString, string logStringFailure = null, string caller = null)
        {

        }

        public void ConditionalErrorCallerLog(bool condition, string logString, string logStringFailure = null, string caller = null)
        {

        }

        public void ConditionalFatalCallerLog(bool condition, string logString, string logStringFailure = null, string caller = null)
        {

        }

        public void ConditionalExceptionCallerLog(bool condition, Exception e, string logString, string logStringFailure = null, bool showStackTrace = false, string caller = null)
        {

        }

        public void ConditionalDebugCallerLog(bool condition, string logString, string logStringFailure = null, string caller = null)
        {

        }

        public void LogElapsedTime(string logString, Action action, string caller = null)
        {

        }

        /// <summary>
        /// The function still runs so the caller gets its result; only the timing and the log entry
        /// are left out.
        /// </summary>
        public T LogElapsedTime<T>(string logString, Func<T> action, string caller = null)
        {
            // The call is not wrapped, so any exception thrown by the function reaches the caller
            // unchanged.
            return action();
        }
    }
}
