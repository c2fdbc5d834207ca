/*
 * Provides one shared logger that sends each message both to log4net and to an in-memory list
 * meant for display. Each public log call writes to log4net right away, then SendToDisplay wraps
 * the text in a GalnobexLog entry and queues it from any thread. DumpLogs drains that queue and,
 * inside a UiContext callback, appends the batch to the unfiltered history (_allLogs) and the
 * filtered view (_displayLogs), capping both at MaxLogs. Changing DisplayLogsFilter rebuilds the
 * view from a snapshot of the history that is filtered on a background task.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Com.Galnobex.Common.Collection;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Common.Interfaces.Pattern;
using Com.Galnobex.Common.Interfaces.Utility;
using Com.Galnobex.Common.Pattern;
using Com.Galnobex.Common.Utility;
using Com.Galnobex.Logging.Definitions;
using Com.Galnobex.Logging.Interfaces.Pattern;
using CommunityToolkit.Mvvm.Input;
using log4net;
using log4net.Appender;
using log4net.Config;
using Microsoft.UI;
using Microsoft.UI.Xaml.Media;

namespace Com.Galnobex.Logging.Pattern
{
    /// <summary>
    /// Lazily built single access point for the logger.
    /// </summary>
    public static class LoggerSource
    {
        private static IGalnobexLogger? _defaultLogger;

        /// <summary>
        /// The first read builds a GalnobexLogger, which configures log4net and registers itself in
        /// GenericLogger; later reads return that same instance.
        /// </summary>
        public static IGalnobexLogger Default
            => _defaultLogger ??= new GalnobexLogger();
    }

    /// <summary>
    /// One immutable display entry, stamped with time, level text, color and managed thread id when
    /// it is created.
    /// </summary>
    sealed class GalnobexLog : IGalnobexLog
    {
        private GalnobexLog(LoggerLevel level, string formatString, params object[] prms)
        {
            Time = DateTime.Now;
            // The level's enum name in upper case, so LoggerLevel.Warning shows as "WARNING"; the
            // filter's Contains match sees this text.
            Level = level.ToString().ToUpper();
            // Formatting happens only when arguments are given, so text without arguments keeps
            // any braces as they are; "{x}" with no prms stays "{x}" and string.Format never runs.
            Message = prms.Length > 0
                ? string.Format(formatString, prms)
                : formatString;
            ThreadId = Environment.CurrentManagedThreadId;

            switch (level)
            {
                case LoggerLevel.Trace:
                    LevelColor = Colors.Green;
                    break;

                case LoggerLevel.Info:
                    LevelColor = Colors.Blue;
                    break;

                case LoggerLevel.Warning:
                    LevelColor = Colors.Orange;
                    break;

                case LoggerLevel.Error:
                    LevelColor = Colors.Red;
                    break;

                case LoggerLevel.Exception:
                    LevelColor = Colors.Purple;
                    break;

                case LoggerLevel.Fatal:
                    LevelColor = Colors.DarkRed;
                    break;

                case LoggerLevel.Custom1:
                    LevelColor = Colors.IndianRed;
                    break;

                // Any LoggerLevel without a case here throws, so a new level needs a color before
                // it can be displayed.
                default:
                    throw new ArgumentOutOfRangeException(nameof(level), level, null);
            }
        }

        public static IGalnobexLog Create(LoggerLevel level, string formatString, params object[] prms)
            => new GalnobexLog(level, formatString, prms);

        public DateTime Time { get; }
        /// <summary>
        /// General date/time pattern, then milliseconds padded to four digits, so 7 ms ends in
        /// ":0007".
        /// </summary>
        public string TimeString => $"{Time:G}:{Time.Millisecond:0000}";
        public int ThreadId { get; }
        public string Level { get; }
        public Windows.UI.Color LevelColor { get; }

        /// <summary>
        /// Shared across all entries, so logs with the same color use one Brush built on first use
        /// rather than one per entry.
        /// </summary>
        private static readonly ConcurrentDictionary<Windows.UI.Color, Brush> BrushCache = new();

        public Brush LevelBrush => BrushCache.SafeLookupWithCreate(LevelColor, () => LevelColor.GetBrush(0.4));

        public string Message { get; }

        /// <summary>
        /// Tab-separated line used by GetLogsAsString: level, thread id, time, message.
        /// </summary>
        public override string ToString()
            => $"{Level}\t{ThreadId}\t{TimeString}\t{Message}";
    }

    /// <summary>
    /// The logger behind LoggerSource.Default, holding the display state and the bindable settings
    /// raised through NotifiableBase.
    /// </summary>
    class GalnobexLogger : NotifiableBase, IGalnobexLogger
    {
        public GalnobexLogger()
        {
            // Load the log4net configuration file
            XmlConfigurator.Configure();
            // Registers this instance in GenericLogger as soon as log4net is configured.
            GenericLogger.Logger = this;

            // Uses the Windows account name on Windows and the plain user name elsewhere; the
            // value ends up in the telemetry prefix.
            _user = OperatingSystem.IsWindows() ? WindowsIdentity.GetCurrent().Name : Environment.UserName;
            _displayLogThreshold = 10000;
            _displayLogs = new ObservableCollectionEx<IGalnobexLog>();
        }

        #region Props and Fields
        public bool DisplayLogsEnabled
        {
            get => _displayLogsEnabled;
            set
            {
                // Turning display off clears both lists, and SendToDisplay then drops new entries;
                // log4net output goes on regardless.
                _displayLogsEnabled = value;
                if (!_displayLogsEnabled)
                {
                    ClearDisplayLogs();
                }
            }
        }

        public IReadOnlyList<IGalnobexLog> DisplayLogs => _displayLogs;

        /// <summary>
        /// Count as text for binding.
        /// </summary>
        public string DisplayLogsCount => DisplayLogs?.Count.ToString() ?? "0";

        public event EventHandler? LogsChanged;

        public string? DisplayLogsFilter
        {
            get => _displayLogsFilter;
            set
            {
                // ApplyFilter is passed as the action that rebuilds the visible list for the new
                // filter text.
                ChangeAndNotifyWithAction(ref _displayLogsFilter, value, ApplyFilter);
            }
        }

        /// <summary>
        /// A new RelayCommand is made on each read of this property.
        /// </summary>
        public ICommand ClearLogsCommand => new RelayCommand(ClearDisplayLogs);

        public string? CurrentDocumentId { get; set; }

        public int DisplayLogThreshold
        {
            get => _displayLogThreshold;
            set => ChangeAndNotify(ref _displayLogThreshold, value);
        }

        public bool TrackLatest
        {
            get => _trackLatest;
            set => ChangeAndNotify(ref _trackLatest, value);
        }

        public bool EnableDumpAudit
        {
            get => _enableDumpAudit;
            set => ChangeAndNotify(ref _enableDumpAudit, value);
        }

        public bool OnlyShowScrollbarWhenScrolling
        {
            get => _onlyShowScrollbarWhenScrolling;
            set => ChangeAndNotify(ref _onlyShowScrollbarWhenScrolling, value);
        }

        public string Version => VersionHelper.GetVersionString();

        /// <summary>
        /// Filtered view that is bound for display; it is only added to inside UiContext callbacks,
        /// apart from ClearDisplayLogs.
        /// </summary>
        private readonly ObservableCollectionEx<IGalnobexLog> _displayLogs;
        private string? _displayLogsFilter;
        /// <summary>
        /// Only changed with Interlocked.Increment, so action ids stay unique across threads.
        /// </summary>
        private long _uniqueActionId;
        private readonly string _user;
        private readonly string _sessionId = Guid.NewGuid().ToString();
        private int _displayLogThreshold;
        private bool _trackLatest = true;
        private bool _onlyShowScrollbarWhenScrolling;
        private bool _displayLogsEnabled = true;
        private bool _enableDumpAudit;
        /// <summary>
        /// Unfiltered history of up to MaxLogs entries, from which ApplyFilter rebuilds the view.
        /// </summary>
        private readonly List<IGalnobexLog> _allLogs = new();
        private readonly ResettableExec _filterChangeReport = ResettableExec.Create(800);

        /// <summary>
        /// Upper bound for both _allLogs and _displayLogs; the oldest entries are removed first.
        /// </summary>
        private const int MaxLogs = 5000;
        #endregion

        #region Public API
        /// <summary>
        /// The raw format string and prms go to log4net's DebugFormat, while the display entry
        /// formats them again by itself.
        /// </summary>
        public void TraceLog(string formatString, params object[] prms)
        {
            var fullLog = ConstructFullLog(formatString);
        
            Log.DebugFormat(fullLog, prms);
            SendToDisplay(LoggerLevel.Trace, fullLog, prms);
        }

        public void InfoLog(string formatString, params object[] prms)
        {
            var fullLog = ConstructFullLog(formatString);
        
            Log.InfoFormat(fullLog, prms);
            SendToDisplay(LoggerLevel.Info, fullLog, prms);
        }

        public void WarningLog(string formatString, params object[] prms)
        {
            var fullLog = ConstructFullLog(formatString);
        
            Log.WarnFormat(fullLog, prms);
            SendToDisplay(LoggerLevel.Warning, fullLog, prms);
        }

        public void ErrorLog(string formatString, params object[] prms)
        {
            var fullLog = ConstructFullLog(formatString);
        
            Log.ErrorFormat(fullLog, prms);
            SendToDisplay(LoggerLevel.Error, fullLog, prms);
        }

        public void ExceptionLog(string formatString, params object[] prms)
        {
            var fullLog = ConstructFullLog(formatString);
        
            // log4net has no exception level, so this is written at Error while the display entry
            // keeps the Exception level and its purple color.
            Log.ErrorFormat(fullLog, prms);
            SendToDisplay(LoggerLevel.Exception, fullLog, prms);
        }

        public void FatalLog(string formatString, params object[] prms)
        {
            var fullLog = ConstructFullLog(formatString);
        
            Log.FatalFormat(fullLog, prms);
            SendToDisplay(LoggerLevel.Fatal, fullLog, prms);
        }

        /// <summary>
        /// Builds one message from the exception, the optional caller text and an optional stack
        /// trace, and writes it at Error.
        /// </summary>
        public void ExceptionLog(Exception ex, bool showStackTrace = false, string? formatString = null, params object[] prms)
        {
            var innerEx = ex.InnerException;
            // Only one inner level is shown: an outer "A" wrapping "B" gives "Outer(A)\nInner(B)",
            // and deeper exceptions are left out.
            var logString = innerEx == null ? ex.Message : $"Outer({ex.Message})\nInner({innerEx.Message})";
            // The caller's message, when given, comes first, formatted as GalnobexLog formats one.
            if (formatString.HasValue())
                logString = (prms.Length > 0 ? string.Format(formatString, prms) : formatString) + "\n" + logString;

            if (showStackTrace)
            {
                // The inner exception's stack trace is used whenever one exists, otherwise the
                // outer one.
                var fullStackTrace = (innerEx == null) ? ex.StackTrace : innerEx.StackTrace;
                logString += "\n" + fullStackTrace;
            }
            var fullLog = ConstructFullLog(logString);

            // With includeTelemetry false ConstructFullLog returns its input as is, so this writes
            // the same text as fullLog.
            Log.Error(ConstructFullLog(fullLog));
            SendToDisplay(LoggerLevel.Exception, fullLog);
        }

        // caller log functions
        public void TraceCallerLog(string logString, string? caller = null)
        {
            // caller has no CallerMemberName attribute here, so without an argument the text
            // starts with ": ".
            var fullLog = ConstructFullLog($"{caller}: {logString}");
        
            Log.Debug(fullLog);
            SendToDisplay(LoggerLevel.Trace, fullLog);
        }

        public void InfoCallerLog(string logString, string? caller = null)
        {
            var fullLog = ConstructFullLog($"{caller}: {logString}");
        
            Log.Info(fullLog);
            SendToDisplay(LoggerLevel.Info, fullLog);
        }

        public void WarningCallerLog(string logString, string? caller = null)
        {
            var fullLog = ConstructFullLog($"{caller}: {logString}");
        
            Log.Warn(fullLog);
            SendToDisplay(LoggerLevel.Warning, fullLog);
        }

        public void ErrorCallerLog(string logString, string? caller = null)
        {
            var fullLog = ConstructFullLog($"{caller}: {logString}");
        
            Log.Error(fullLog);
            SendToDisplay(LoggerLevel.Error, fullLog);
        }

        public void FatalCallerLog(string logString, string? caller = null)
        {
            var fullLog = ConstructFullLog($"{caller}: {logString}");
        
            Log.Fatal(fullLog);
            SendToDisplay(LoggerLevel.Fatal, fullLog);
        }

        /// <summary>
        /// Written to log4net at Debug but shown with the Custom1 level and its IndianRed color.
        /// </summary>
        public void DebugCallerLog(string logString, string? caller = null)
        {
            var fullLog = ConstructFullLog($"{caller}: {logString}");
        
            Log.Debug(fullLog);
            SendToDisplay(LoggerLevel.Custom1, fullLog);
        }

        /// <summary>
        /// Unlike ExceptionLog, this walks the whole InnerException chain and is shown at Error
        /// level, not Exception.
        /// </summary>
        public void ExceptionCallerLog(Exception ex, string logString, bool showStackTrace = false, [CallerMemberName] string? caller = null)
        {
            var exCurrent = ex;
            var sbExceptionDetails = new StringBuilder();
            var level = 0;
            // An outer exception wrapping two more gives "Level 0:", "Level 1:" and "Level 2:",
            // each followed by that exception's message.
            while (exCurrent != null)
            {
                sbExceptionDetails.AppendLine($"Level {level++}:");
                sbExceptionDetails.AppendLine(exCurrent.Message ?? "Missing exception data");
                exCurrent = exCurrent.InnerException;
            }

            // Only the outermost exception's stack trace is added.
            if (showStackTrace)
                sbExceptionDetails.AppendLine(ex.StackTrace);

            var fullLog = ConstructFullLog($"{caller}: {logString}\n{sbExceptionDetails}");
        
            Log.Error(fullLog);
            SendToDisplay(LoggerLevel.Error, fullLog);
        }

        /// <summary>
        /// When condition is false, logStringFailure is logged only if it passes HasValue;
        /// otherwise nothing is written.
        /// </summary>
        public void ConditionalTraceCallerLog(bool condition, string logString, string? logStringFailure = null, string? caller = null)
        {
            if (condition)
            {
                TraceCallerLog(logString, caller);
            }
            else if (logStringFailure.HasValue())
            {
                TraceCallerLog(logStringFailure ?? string.Empty, caller);
            }
        }

        public void ConditionalInfoCallerLog(bool condition, string logString, string? logStringFailure = null, string? caller = null)
        {
            if (condition)
            {
                InfoCallerLog(logString, caller);
            }
            else if (logStringFailure.HasValue())
            {
                InfoCallerLog(logStringFailure, caller);
            }
        }

        public void ConditionalWarningCallerLog(bool condition, string logString, string? logStringFailure = null, string? caller = null)
        {
            if (condition)
            {
                WarningCallerLog(logString, caller);
            }
            else if (logStringFailure.HasValue())
            {
                WarningCallerLog(logStringFailure, caller);
            }
        }

        public void ConditionalErrorCallerLog(bool condition, string logString, string? logStringFailure = null, string? caller = null)
        {
            if (condition)
            {
                ErrorCallerLog(logString, caller);
            }
            else if (logStringFailure.HasValue())
            {
                ErrorCallerLog(logStringFailure, caller);
            }
        }

        public void ConditionalFatalCallerLog(bool condition, string logString, string? logStringFailure = null, string? caller = null)
        {
            if (condition)
            {
                FatalCallerLog(logString, caller);
            }
            else if (logStringFailure.HasValue())
            {
                FatalCallerLog(logStringFailure, caller);
            }
        }

        public void ConditionalExceptionCallerLog(
            bool condition,
            Exception ex,
            string logString,
            string? logStringFailure = null,
            bool showStackTrace = false,
            string? caller = null)
        {
            if (condition)
            {
                ExceptionCallerLog(ex, logString, showStackTrace, caller);
            }
            else if (logStringFailure.HasValue())
            {
                ExceptionCallerLog(ex, logStringFailure ?? string.Empty, showStackTrace, caller);
            }
        }

        public void ConditionalDebugCallerLog(bool condition, string logString, string? logStringFailure = null, string? caller = null)
        {
            if (condition)
            {
                DebugCallerLog(logString, caller);
            }
            else if (logStringFailure.HasValue())
            {
                DebugCallerLog(logStringFailure, caller);
            }
        }

        /// <summary>
        /// The action runs on the calling thread; if it throws, the exception passes through and no
        /// time is logged.
        /// </summary>
        public void LogElapsedTime(string logString, Action action, [CallerMemberName] string? caller = null)
        {
            var stopwatch = Stopwatch.StartNew();
            action.Invoke();
            // Ticks divided by TicksPerMillisecond give fractional milliseconds: 12345 ticks is
            // 1.2345 ms, printed with four decimals.
            var elapsed = stopwatch.Elapsed.Ticks / (double)TimeSpan.TicksPerMillisecond;
            InfoCallerLog($"{logString} took {elapsed:F4}ms", caller);
        }

        public T LogElapsedTime<T>(string logString, Func<T> func, string? caller = null)
        {
            var stopwatch = Stopwatch.StartNew();
            var result = func.Invoke();
            var elapsed = stopwatch.Elapsed.Ticks / (double)TimeSpan.TicksPerMillisecond;
            InfoCallerLog($"{logString} took {elapsed:F4}ms", caller);
            return result;
        }

        #endregion

        /// <summary>
        /// With the default false the message comes back unchanged; with true it is prefixed with
        /// the telemetry fields and a "/".
        /// </summary>
        private string ConstructFullLog(string message, bool includeTelemetry = false)
        {
            if (!includeTelemetry)
                return message;

            var telemetryPrefix = GetTelemetryPrefix();
            return telemetryPrefix + "/" + message;
        }

        private string GetTelemetryPrefix()
        {
            // Each call takes the next action id, so two prefixes never share one.
            var actionId = Interlocked.Increment(ref _uniqueActionId);
            var documentId = (CurrentDocumentId ?? "-");
            const string mode = "-";
            // Milliseconds since system start, as reported by Environment.TickCount.
            var timeStamp = Environment.TickCount;

            return $"ActionID:{actionId}/" +
                   $"UserID:{_user}/" +
                   $"SessionID:{_sessionId}/" +
                   $"Mode:{mode}/" +
                   $"DocumentId:{documentId}/" +
                   $"TimeStamp:{timeStamp}";
        }

        /// <summary>
        /// log4net logger named after this type; all public log calls go through it, and Init adds
        /// the file appender to it.
        /// </summary>
        static readonly ILog Log = LogManager.GetLogger(typeof(GalnobexLogger));

        /// <summary>
        /// Adds a file appender writing under logRoot at log\galnobex-app-log.txt, appending to an
        /// existing file, with date, thread, level and message on each line.
        /// </summary>
        public void Init(string logRoot)
        {
            var fileAppender = new FileAppender()
            {
                File = logRoot.SafeCombinePath(@"log\galnobex-app-log.txt"),
                AppendToFile = true,
                Layout = new log4net.Layout.PatternLayout("%date [%thread]\t%level\t| %message%newline")
            };
            ((log4net.Repository.Hierarchy.Logger)Log.Logger).AddAppender(fileAppender);
        }

        /// <summary>
        /// Starts five background loops, one per level from Trace to Fatal, every 0.15, 0.25, 0.35,
        /// 1 and 3 seconds; none has an exit condition.
        /// </summary>
        public void StartLogTester()
        {
            Task.Run(() =>
            {
                while (true)
                {
                    Task.Delay(TimeSpan.FromSeconds(0.15)).Wait();
                    TraceLog("This is a debug log message");
                }
            });

            Task.Run(() =>
            {
                while (true)
                {
                    Task.Delay(TimeSpan.FromSeconds(0.25)).Wait();
                    InfoLog("This is an Information log message");
                }
            });

            Task.Run(() =>
            {
                while (true)
                {
                    WarningLog("This is a Warning log message");
                    Task.Delay(TimeSpan.FromSeconds(0.35)).Wait();
                }
            });

            Task.Run(() =>
            {
                while (true)
                {
                    ErrorLog("This is an Error log message");
                    Task.Delay(TimeSpan.FromSeconds(1)).Wait();
                }
            });

            Task.Run(() =>
            {
                while (true)
                {
                    FatalLog("This is a Fatal Error log message");
                    Task.Delay(TimeSpan.FromSeconds(3)).Wait();
                }
            });
        }

        /// <summary>
        /// Joins only the entries in the filtered view, one ToString line each, not the full
        /// history.
        /// </summary>
        public string GetLogsAsString()
        {
            var sb = new StringBuilder();
            DisplayLogs?.Aggregate(sb,
                (store, next) => store.AppendLine(next.ToString()));

            return sb.ToString();
        }

        /// <summary>
        /// Empties both the history and the view and updates the bound count; this runs on the
        /// caller's thread.
        /// </summary>
        public void ClearDisplayLogs()
        {
            _allLogs.Clear();
            _displayLogs.Clear();
            Notify(nameof(DisplayLogsCount));
        }

        private readonly ResettableExec _addLog = ResettableExec.Create(150);
        private readonly ConcurrentQueue<IGalnobexLog> _pendingLogs = new();
        private readonly ReentrancyGuard _dumpLogsGuard = new();
        /// <summary>
        /// Can be called from any thread: it creates the entry and queues it, and the UI
        /// collections are changed later by DumpLogs.
        /// </summary>
        private void SendToDisplay(LoggerLevel level, string formatString, params object[] prms)
        {
            if (!DisplayLogsEnabled)
                return;

            var log = GalnobexLog.Create(level, formatString, prms);

            _pendingLogs.Enqueue(log);

            // Once TripCount is over 200, DumpLogs runs at once on this thread and the count is
            // reset; below that, DumpLogs is handed to _addLog.Trigger.
            if (_addLog.TripCount > 200)
            {
                DumpLogs();
                _addLog.ResetTripCount();
            }
            else
                _addLog.Trigger(DumpLogs);

        }

        /// <summary>
        /// Moves queued entries into the history and view in one UI callback, trimming both to
        /// MaxLogs.
        /// </summary>
        private void DumpLogs()
        {
            // A null entry means a DumpLogs call is already running, so this one returns and
            // leaves queued entries for a later call.
            using var guardEntry = _dumpLogsGuard.Enter();
            if (guardEntry == null)
                return;

            var logs = new List<IGalnobexLog>();

            // The queue is drained here on the calling thread, and the UI callback gets a fixed
            // array instead of the live queue.
            while (_pendingLogs.TryDequeue(out var log))
                logs.Add(log);

            UiContext.Instance.CallWithState(
                (IGalnobexLog[] lst) =>
                {
                    // The batch is dropped, not stored, once AppManager reports the app is
                    // exiting.
                    if (AppManager.Exiting)
                        return; // don't store now that we're closing out

                    // The history always takes the whole batch, filtered or not, so a later filter
                    // change can find these entries.
                    _allLogs.AddRange(lst);

                    // truncate
                    var numOverFlow = _allLogs.Count - MaxLogs;
                    // With 4990 stored and 20 added, numOverFlow is 10 and the 10 oldest entries
                    // are removed.
                    if (numOverFlow > 0)
                    {
                        _allLogs.RemoveRange(0, numOverFlow);
                    }

                    // apply filter
                    if (_displayLogsFilter.HasValue())
                    {
                        // Only the new batch is filtered; entries already in the view passed the
                        // same filter when they came in.
                        lst = lst
                            .Where(lg =>
                                DoesLogPassFilter(_displayLogsFilter.ToLower(),
                                    lg))
                            .ToArray();
                    }

                    // do a bulk add if anything is valid
                    if (lst.SafeCount() > 0)
                    {
                        _displayLogs.AddRangeNotify(lst, false);

                        // we're going to trim from the display collection
                        // instead of trimming lists and refreshing it
                        if (_displayLogs.Count - MaxLogs > 0)
                        {
                            // The view is trimmed from the front in the same way, so at most
                            // MaxLogs entries stay visible.
                            _displayLogs.RemoveRange(0, _displayLogs.Count - MaxLogs);
                        }

                        Notify(nameof(DisplayLogsCount));
                        // Raised once per batch, after the count notification.
                        LogsChanged.TryFire(this, null);
                    }
                }, logs.ToArray());
        }

        /// <summary>
        /// Debounces filter changes through _filterChangeReport, then replaces the view's contents.
        /// </summary>
        private void ApplyFilter()
        {
            _filterChangeReport.Trigger(async () =>
            {
                // An empty filter puts the whole history back into the view.
                if (!_displayLogsFilter.HasValue())
                {
                    UiContext.Instance.Call(() =>
                    {
                        _displayLogs.AddRangeNotify(_allLogs, true);
                        Notify(nameof(DisplayLogsCount));
                    });
                }
                else
                {
                    var lcFilter = _displayLogsFilter.ToLower();
                    // The list is copied on the UI thread so that the background filter works
                    // on a fixed snapshot. DumpLogs may add to _allLogs on the UI thread while the
                    // filter runs.
                    var ufLogsCopy = await UiContext.Instance.CallAsync(() => _allLogs.ToArray());
                    // The matching runs on the thread pool so large histories don't block the UI;
                    // only the result goes back to the UI thread.
                    IGalnobexLog[] filteredItems = await Task.Run(() => 
                        ufLogsCopy
                            .Where(log => DoesLogPassFilter(lcFilter, log))
                            .ToArray());

                    UiContext.Instance.Call(() =>
                    {
                        _displayLogs.AddRangeNotify(filteredItems, true);
                        Notify(nameof(DisplayLogsCount));
                    });
                }
            });
        }

        /// <summary>
        /// Case-insensitive match on level or message; filter comes in already lower-case, so
        /// "warn" matches every "WARNING" entry.
        /// </summary>
        private bool DoesLogPassFilter(string filter, IGalnobexLog log)
        {
            return log.Level.ToLower().Contains(filter) || 
                   log.Message.ToLower().Contains(filter);
        }
    }
}
