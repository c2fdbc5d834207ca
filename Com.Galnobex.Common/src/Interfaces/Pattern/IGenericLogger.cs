using Com.Galnobex.Common.Extensions;
using Microsoft.UI.Xaml;
using System.Runtime.CompilerServices;

namespace Com.Galnobex.Common.Interfaces.Pattern
{
    /// <summary>
    /// A Generic Logger Interface - to avoid direct dependencies to any specific logger
    /// </summary>
    public interface IGenericLogger
    {
        /// <summary>
        /// The format methods take a format string with positional arguments, so braces in literal
        /// text must be escaped.
        /// </summary>
        void TraceLog(string formatString, params object[] prms);
        void InfoLog(string formatString, params object[] prms);
        void WarningLog(string formatString, params object[] prms);
        void ErrorLog(string formatString, params object[] prms);
        void FatalLog(string formatString, params object[] prms);
        /// <summary>
        /// The stack trace is left out unless showStackTrace is true; the format string and
        /// arguments add context and may be null.
        /// </summary>
        void ExceptionLog(Exception e, bool showStackTrace = false, string formatString = null, params object[] prms);

        /// <summary>
        /// These uses the CallMembername attribute to determinte the callers name and automatically prepends it to the log string
        /// </summary>
        /// <param name="logString"></param>
        /// <param name="caller"></param>
        void TraceCallerLog(string logString, [CallerMemberName] string caller = null);
        /// <summary>
        /// The caller parameter is filled by the compiler at the call site; passing it explicitly
        /// overrides the method name that is prepended.
        /// </summary>
        void InfoCallerLog(string logString, [CallerMemberName] string caller = null);
        void WarningCallerLog(string logString, [CallerMemberName] string caller = null);
        void ErrorCallerLog(string logString, [CallerMemberName] string caller = null);
        void FatalCallerLog(string logString, [CallerMemberName] string caller = null);
        void DebugCallerLog(string logString, [CallerMemberName] string caller = null);
        void ExceptionCallerLog(Exception e, string logString, bool showStackTrace = false, [CallerMemberName] string caller = null);

        /// <summary>
        /// These allow for conditional failure and success logging, also using the CallMembername attribute to prepend method names. 
        /// </summary>
        /// <param name="condition"></param>
        void ConditionalTraceCallerLog(bool condition, string logString, string logStringFailure = null, [CallerMemberName] string caller = null);
        /// <summary>
        /// When condition is false, logStringFailure is logged instead, if one is given; with no
        /// failure string only the success case logs.
        /// </summary>
        void ConditionalInfoCallerLog(bool condition, string logString, string logStringFailure = null, [CallerMemberName] string caller = null);
        void ConditionalWarningCallerLog(bool condition, string logString, string logStringFailure = null, [CallerMemberName] string caller = null);
        void ConditionalErrorCallerLog(bool condition, string logString, string logStringFailure = null, [CallerMemberName] string caller = null);
        void ConditionalFatalCallerLog(bool condition, string logString, string logStringFailure = null, [CallerMemberName] string caller = null);
        void ConditionalExceptionCallerLog(bool condition, Exception e, string logString, string logStringFailure = null, bool showStackTrace = false, [CallerMemberName] string caller = null);
        void ConditionalDebugCallerLog(bool condition, string logString, string logStringFailure = null, [CallerMemberName] string caller = null);

        /// <summary>
        /// Runs the action and logs how long it took under the caller's name; the generic overload
        /// hands back the function's result.
        /// </summary>
        void LogElapsedTime(string logString, Action action, [CallerMemberName] string caller = null);
        T    LogElapsedTime<T>(string logString, Func<T> action, [CallerMemberName] string caller = null);
    }
}
