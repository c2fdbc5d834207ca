/*
 * Collects log entries from any thread and shows them in a bindable, filterable list. Each logging
 * method builds its text and calls SendToDisplay, which creates an entry, queues it, and then
 * either flushes the queue at once or hands DumpLogs to a trigger. DumpLogs moves queued entries
 * into the full history and, when they pass the current filter, into the displayed collection.
 * Both lists are capped, and both are changed only while holding the lock on _allLogs;
 * GetLogsAsString, ClearDisplayLogs and the filter rebuild take the same lock. Changing
 * DisplayLogsFilter rebuilds the displayed list from the history through a second trigger.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Com.Galnobex.LoIntegration.Definitions;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.LoIntegration.Extensions;
using Com.Galnobex.LoIntegration.Interfaces.Pattern;
using Com.Galnobex.Common.Interfaces.Utility;
using Com.Galnobex.Common.Utility;
using RelayCommandEx = Com.Galnobex.LoIntegration.Utility.RelayCommandEx;

namespace Com.Galnobex.LoIntegration.Pattern
{
    internal class GalnobexLogger : NotifiableBase, IGalnobexLogger, IScrollFunctions
    {
        private readonly ObservableCollection<IGalnobexLog> _displayLogs;
        private string _displayLogsFilter;
        /// <summary>
        /// Counter for telemetry ActionIDs, changed only through Interlocked.
        /// </summary>
        private long _uniqueActionId;
        private readonly string _user;
        private int _displayLogThreshold;
        private bool _onlyShowScrollbarWhenScrolling;
        private bool _enableDumpAudit;
        /// <summary>
        /// The cap applies separately to the full history and to the displayed list, and the oldest
        /// entries are dropped first.
        /// </summary>
        private const int MaxLogs = 50000;

        /// <summary>
        /// Full history of flushed entries. This instance is also the lock object for both lists.
        /// </summary>
        private readonly List<IGalnobexLog> _allLogs = new List<IGalnobexLog>();
        private readonly ResettableExec _filterChangeReport = ResettableExec.Create(800);
        private readonly ResettableExec _addLog = ResettableExec.Create(150);
        private readonly string _sessionId = Guid.NewGuid().ToString();
        private bool _trackLatest = true;
        private bool _displayLogsEnabled = true;
        /// <summary>
        /// Entries waiting for DumpLogs. The concurrent queue lets any thread enqueue without
        /// taking the list lock.
        /// </summary>
        private readonly ConcurrentQueue<IGalnobexLog> _pendingLogs = new ConcurrentQueue<IGalnobexLog>();
        /// <summary>
        /// Keeps DumpLogs calls from overlapping.
        /// </summary>
        private readonly ReentrancyGuard _dumpGuard = new ReentrancyGuard(null);

        public GalnobexLogger()
        {
            // Registers this instance as the common logger, so constructing another instance
            // replaces it.
            Common.Pattern.GenericLogger.Logger = this;

            _user = WindowsIdentity.GetCurrent().Name;
            _displayLogThreshold = 1000000;
            _displayLogs = new ObservableCollection<IGalnobexLog>();
        }
        public bool DisplayLogsEnabled
        {
            get => _displayLogsEnabled;
            set
            {
                _displayLogsEnabled = value;
                // Turning display off also wipes the history and the display. SendToDisplay then
                // drops new entries until display is turned back on.
                if (!_displayLogsEnabled)
                {
                    ClearDisplayLogs();
                }
            }
        }

        public IReadOnlyList<IGalnobexLog> DisplayLogs => _displayLogs;
        /// <summary>
        /// Returned as text, for example "0" when the list is empty.
        /// </summary>
        public string DisplayLogsCount => DisplayLogs?.Count.ToString() ?? "0";

        public string DisplayLogsFilter
        {
            get => _displayLogsFilter;
            // ApplyFilter runs after the value changes, so the displayed list is rebuilt for the
            // new filter.
            set => this.ChangeAndNotifyWithAction(ref _displayLogsFilter, value, ApplyFilter);
        }

        public string CurrentDocumentId { get; set; }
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

        /// <summary>
        /// These overloads forward prms to the entry, so InfoLog("{0} items", 3) is shown as "3
        /// items". ConstructFullLog returns the text unchanged here because telemetry stays off.
        /// </summary>
        public void TraceLog(string formatString, params object[] prms) => SendToDisplay(LoggerLevel.Trace, ConstructFullLog(formatString), prms);
        public void InfoLog(string formatString, params object[] prms) => SendToDisplay(LoggerLevel.Info, ConstructFullLog(formatString), prms);
        public void WarningLog(string formatString, params object[] prms) => SendToDisplay(LoggerLevel.Warning, ConstructFullLog(formatString), prms);
        public void ErrorLog(string formatString, params object[] prms) => SendToDisplay(LoggerLevel.Error, ConstructFullLog(formatString), prms);
        public void ExceptionLog(string formatString, params object[] prms) => SendToDisplay(LoggerLevel.Exception, ConstructFullLog(formatString), prms);
        public void FatalLog(string formatString, params object[] prms) => SendToDisplay(LoggerLevel.Fatal, ConstructFullLog(formatString), prms);

        /// <summary>
        /// Only one level of inner exception is included; ExceptionCallerLog walks the whole chain.
        /// </summary>
        public void ExceptionLog(Exception e, bool showStackTrace = false, string formatString = null, params object[] prms)
        {
            var innerException = e.InnerException;
            // With an outer message "A" and an inner message "B", this yields
            // "Outer(A)\nInner(B)".
            string s = innerException == null ? e.Message : "Outer(" + e.Message + ")\nInner(" + innerException.Message + ")";
            if (showStackTrace)
            {
                // When an inner exception exists, its stack trace is used instead of the outer
                // one.
                var trace = innerException == null ? e.StackTrace : innerException.StackTrace;
                s = $"{s}\n{trace}";
            }
            if (formatString.HasValue())
                s = $"{(prms.Length > 0 ? string.Format(formatString, prms) : formatString)}\n{s}";

            SendToDisplay(LoggerLevel.Exception, ConstructFullLog(s));
        }

        /// <summary>
        /// Without a caller argument the text starts with ": ", because a null string concatenates
        /// as empty. Unlike ExceptionCallerLog, these methods do not fill caller automatically.
        /// </summary>
        public void TraceCallerLog(string logString, string caller = null)
        {
            SendToDisplay(LoggerLevel.Trace, ConstructFullLog(caller + ": " + logString));
        }

        public void InfoCallerLog(string logString, string caller = null)
        {
            SendToDisplay(LoggerLevel.Info, ConstructFullLog(caller + ": " + logString));
        }

        public void WarningCallerLog(string logString, string caller = null)
        {
            SendToDisplay(LoggerLevel.Warning, ConstructFullLog(caller + ": " + logString));
        }

        public void ErrorCallerLog(string logString, string caller = null)
        {
            SendToDisplay(LoggerLevel.Error, ConstructFullLog(caller + ": " + logString));
        }

        public void FatalCallerLog(string logString, string caller = null)
        {
            SendToDisplay(LoggerLevel.Fatal, ConstructFullLog(caller + ": " + logString));
        }

        public void DebugCallerLog(string logString, string caller = null)
        {
            // Debug messages use the Custom1 level, which an entry shows in IndianRed.
            SendToDisplay(LoggerLevel.Custom1, ConstructFullLog(caller + ": " + logString));
        }

        /// <summary>
        /// Walks the whole inner-exception chain, numbering each message from the outermost: a
        /// chain of two gives "Level 0:" and then "Level 1:". The result is logged at Error level,
        /// not Exception, and only the outermost stack trace is appended.
        /// </summary>
        public void ExceptionCallerLog(Exception e, string logString, bool showStackTrace = false, [CallerMemberName] string caller = null)
        {
            var exception = e;
            var exceptionString = new StringBuilder();
            var index = 0;
            while (exception != null)
            {
                exceptionString.AppendLine($"Level {index++}:");
                exceptionString.AppendLine(exception.Message ?? "Missing exception data");
                exception = exception.InnerException;
            }
            if (showStackTrace)
            {
                exceptionString.AppendLine(e.StackTrace);
            }

            SendToDisplay(LoggerLevel.Error, ConstructFullLog($"{caller}: {logString}\n{exceptionString}"));
        }

        /// <summary>
        /// On a false condition, the failure text is logged only when HasValue holds for it;
        /// otherwise nothing is written. The other Conditional methods follow the same rule.
        /// </summary>
        public void ConditionalTraceCallerLog(bool condition, string logString, string logStringFailure = null, string caller = null)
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

        public void ConditionalInfoCallerLog(bool condition, string logString, string logStringFailure = null, string caller = null)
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

        public void ConditionalWarningCallerLog(bool condition, string logString, string logStringFailure = null, string caller = null)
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

        public void ConditionalErrorCallerLog(bool condition, string logString, string logStringFailure = null, string caller = null)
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

        public void ConditionalFatalCallerLog(bool condition, string logString, string logStringFailure = null, string caller = null)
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

        public void ConditionalExceptionCallerLog(bool condition, Exception e, string logString, string logStringFailure = null, bool showStackTrace = false, string caller = null)
        {
            if (condition)
            {
                ExceptionCallerLog(e, logString, showStackTrace, caller);
            }
            else if (logStringFailure.HasValue())
            {
                // The exception is still passed along, so its chain is logged together with the
                // failure text.
                ExceptionCallerLog(e, logStringFailure ?? string.Empty, showStackTrace, caller);
            }
        }

        public void ConditionalDebugCallerLog(bool condition, string logString, string logStringFailure = null, string caller = null)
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
        /// TimeSpan ticks are 100 ns each, so dividing by 1e4 gives milliseconds: 25,000 ticks
        /// become "2.5000ms". If the action throws, nothing is logged.
        /// </summary>
        public void LogElapsedTime(string logString, Action action, [CallerMemberName] string caller = null)
        {
            var st = Stopwatch.StartNew();
            action();
            var elapsedMs = st.Elapsed.Ticks / 1e4;
            InfoCallerLog($"{logString} took {elapsedMs:F4}ms", caller);
        }

        /// <summary>
        /// Times the function the same way as the Action overload and returns its result after
        /// logging. Here caller is not filled automatically, so it stays null unless it is passed.
        /// </summary>
        public T LogElapsedTime<T>(string logString, Func<T> func, string caller = null)
        {
            var st = Stopwatch.StartNew();
            var ret = func();
            var elapsedMs = st.Elapsed.Ticks / 1e4;
            InfoCallerLog($"{logString} took {elapsedMs:F4}ms", caller);
            return ret;
        }
        public event EventHandler LogsChanged;
        public ICommand ClearLogsCommand => new RelayCommandEx(ClearDisplayLogs);
        public string Version => string.Empty;
        public void Init(string logRoot)
        {
        }

        /// <summary>
        /// Starts five endless background loops, one per level, each writing at its own interval.
        /// Nothing in this class stops them.
        /// </summary>
        public void StartLogTester()
        {
            Task.Run(() => { while (true) { Thread.Sleep(150); TraceLog("This is a debug log message"); } });
            Task.Run(() => { while (true) { Thread.Sleep(250); InfoLog("This is an Information log message"); } });
            Task.Run(() => { while (true) { WarningLog("This is a Warning log message"); Thread.Sleep(350); } });
            Task.Run(() => { while (true) { ErrorLog("This is an Error log message"); Thread.Sleep(1000); } });
            Task.Run(() => { while (true) { FatalLog("This is a Fatal Error log message"); Thread.Sleep(3000); } });
        }

        public string GetLogsAsString()
        {
            var sb = new StringBuilder();
            var displays = DisplayLogs;
            if (displays != null)
                lock (_allLogs) displays.Aggregate(sb, (store, next) => store.AppendLine(next.ToString()));
            return sb.ToString();
        }

        public void ClearDisplayLogs()
        {
            lock (_allLogs)
            {
                // Entries still in _pendingLogs are not cleared, so they appear at the next dump.
                _allLogs.Clear();
                _displayLogs.Clear();
            }
            Notify(nameof(DisplayLogsCount));
        }

        private void SendToDisplay(LoggerLevel level, string formatString, params object[] prms)
        {
            // While display is off, entries are dropped here, before any formatting is done.
            if (!DisplayLogsEnabled) return;

            var log = GalnobexLog.Create(level, formatString, prms);
            // The entry, including its thread id and time, is created on the caller's thread
            // before it is queued.
            _pendingLogs.Enqueue(log);
            // Once the trip count passes 200, the queue is flushed synchronously on this thread
            // and the count is reset. Otherwise DumpLogs is handed to _addLog.Trigger.
            if (_addLog.TripCount > 200)
            {
                DumpLogs();
                _addLog.ResetTripCount();
            }
            else
            {
                _addLog.Trigger(DumpLogs);
            }

        }

        private void DumpLogs()
        {
            using (var guardEntry = _dumpGuard.Enter())
            {
                // Without a guard entry the method returns before dequeuing, so queued entries
                // wait for a later call.
                if (guardEntry == null) return;

                var newLogs = new List<IGalnobexLog>();
                // Drains everything queued so far, and entries enqueued while this loop runs can
                // be picked up too.
                while (_pendingLogs.TryDequeue(out var lg))
                {
                    newLogs.Add(lg);
                }
                var lgs = newLogs.ToArray();
                lock (_allLogs) ActionExtensions.SafeCall(() =>
                {
                    _allLogs.AddRange(lgs);
                    // The history keeps only the newest MaxLogs entries: with 49,990 held and 20
                    // added, the first 10 are removed.
                    var extraCnt = _allLogs.Count - MaxLogs;
                    if (extraCnt > 0)
                        _allLogs.RemoveRange(0, extraCnt);
                    if (_displayLogsFilter.HasValue())
                        lgs = lgs.Where(lg => DoesLogPassFilter(_displayLogsFilter.ToLower(), lg)).ToArray();
                    if (lgs.SafeCount() > 0)
                    {
                        AddRange(lgs);
                        extraCnt = _displayLogs.Count - MaxLogs;
                        // The display is trimmed from the front, oldest first, one RemoveAt per
                        // surplus entry.
                        if (extraCnt > 0)
                            for (var i = 0; i < extraCnt; i++)
                                _displayLogs.RemoveAt(0);
                        Notify(nameof(DisplayLogsCount));
                        // The count change and LogsChanged are raised only when something was
                        // actually added to the display.
                        LogsChanged.TryFire(this, null);
                    }
                }, true, false);
            }

        }

        private void ApplyFilter()
        {
            // The rebuild is handed to _filterChangeReport.Trigger instead of running inside the
            // property setter.
            _filterChangeReport.Trigger(async () =>
            {
                if (!_displayLogsFilter.HasValue())
                {
                    // An empty filter restores the whole history to the display.
                    lock (_allLogs) ActionExtensions.SafeCall(() => AddRange(_allLogs.ToArray(), true), false, false);
                }
                else
                {
                    var lcFilter = _displayLogsFilter.ToLower();
                    IGalnobexLog[] ufLogsCopy;
                    // A snapshot is taken under the lock so that filtering on a worker thread does
                    // not hold it. The display is then replaced under the lock.
                    lock (_allLogs) ufLogsCopy = _allLogs.ToArray();
                    var filteredItems = await Task.Run(() => ufLogsCopy.Where(log => DoesLogPassFilter(lcFilter, log)).ToArray());
                    lock (_allLogs) ActionExtensions.SafeCall(() => AddRange(filteredItems, true), false, false);
                }
            });
        }

        private bool DoesLogPassFilter(string filter, IGalnobexLog log)
        {
            // Matches a case-insensitive substring in the level or the message; the filter "warn"
            // matches every entry whose Level is "WARNING".
            return log.Level.ToLower().Contains(filter) || log.Message.ToLower().Contains(filter);
        }

        private string ConstructFullLog(string message, bool includeTelemetry = false)
        {
            // Without telemetry the message is returned as it is.
            return includeTelemetry ? $"{GetTelemetryPrefix()}/{message}" : message;
        }

        private string GetTelemetryPrefix()
        {
            // Interlocked increment gives each prefix its own ActionID, even across threads. A
            // missing document id is shown as "-".
            var suid = Interlocked.Increment(ref _uniqueActionId);
            var docId = CurrentDocumentId ?? "-";
            return $@"ActionID:{suid}/UserID:{_user}/SessionID:{_sessionId}/Mode:-/DocumentId:{docId}/TimeStamp:{Environment.TickCount}";
        }

        /// <summary>
        /// With clearFirst, the display is emptied and then refilled, which raises one reset
        /// notification followed by one notification per added entry.
        /// </summary>
        private void AddRange(IGalnobexLog[] logs, bool clearFirst = false)
        {
            if (clearFirst)
            {
                _displayLogs.Clear();
            }
            foreach (var lg in logs) _displayLogs.Add(lg);
        }
    }
}
