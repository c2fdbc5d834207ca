/*
 * Severity levels a log entry can carry, Trace through Fatal, plus Custom1.
 */
namespace Com.Galnobex.Logging.Definitions
{
  public enum LoggerLevel
  {
    Trace,
    Info,
    Warning,
    Error,
    Exception,
    Fatal,
    Custom1
  }
}
