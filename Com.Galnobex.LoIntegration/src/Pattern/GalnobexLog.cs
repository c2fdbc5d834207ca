/*
 * Represents one immutable log entry. The constructor records the local time and the constructing
 * thread, upper-cases the level name, formats the message, and picks a display colour for the
 * level. Read-only properties expose these values for display and for text export. Brushes for the
 * colours come from a cache shared by every entry.
 */
using System;
using System.Collections.Concurrent;
using System.Windows.Media;
using Com.Galnobex.LoIntegration.Definitions;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.LoIntegration.Extensions;
using Com.Galnobex.LoIntegration.Interfaces.Pattern;

namespace Com.Galnobex.LoIntegration.Pattern
{
    internal sealed class GalnobexLog : IGalnobexLog
    {
        /// <summary>
        /// Static and concurrent, so it is shared across all entries and threads, and each colour
        /// gets a single brush however many entries use it.
        /// </summary>
        private static readonly ConcurrentDictionary<Color, Brush> BrushCache = new ConcurrentDictionary<Color, Brush>();
        private GalnobexLog(LoggerLevel level, string formatString, params object[] prms)
        {
            Time = DateTime.Now;
            Level = level.ToString().ToUpper();
            // Formatting runs only when arguments are given, so text such as "{x}" with no
            // arguments is kept literally instead of making string.Format throw.
            Message = prms.Length > 0 ? string.Format(formatString, prms) : formatString;
            ThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;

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
                default:
                    // Any level not listed here aborts creation, including a value cast from an
                    // out-of-range integer.
                    throw new ArgumentOutOfRangeException(nameof(level), level, null);
            }
        }
        public static IGalnobexLog Create(LoggerLevel level, string formatString, params object[] prms) => new GalnobexLog(level, formatString, prms);
        public DateTime Time { get; }
        /// <summary>
        /// For a time whose millisecond part is 7, this string ends in ":0007". The date part
        /// follows the current culture's general format.
        /// </summary>
        public string TimeString => $@"{Time:G}:{Time.Millisecond:0000}";
        public int ThreadId { get; }
        public string Level { get; }
        public Color LevelColor { get; }
        public Brush LevelBrush => BrushCache.SafeLookupWithCreate(LevelColor, () => LevelColor.GetBrush(0.4));
        public string Message { get; }
        /// <summary>
        /// Tab-separated fields, in the order level, thread id, time, message.
        /// </summary>
        public override string ToString() => $"{Level}\t{ThreadId}\t{TimeString}\t{Message}";

    }
}
