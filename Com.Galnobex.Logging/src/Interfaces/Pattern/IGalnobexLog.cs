/*
 * Read-only view of one log entry: its time, thread, level with display colour and brush, and
 * message.
 */
using System;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace Com.Galnobex.Logging.Interfaces.Pattern
{
  public interface IGalnobexLog
  {
    DateTime Time { get; }
    string TimeString { get; }
    int ThreadId { get; }
    string Level { get; }
    Color LevelColor { get; }
    Brush LevelBrush { get; }
    string Message { get; }
  }
}
