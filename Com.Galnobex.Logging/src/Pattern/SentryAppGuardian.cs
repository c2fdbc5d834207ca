/*
 * Sends messages to Sentry through the IAppGuardian contract. Intitialise keeps one SDK instance
 * per DSN. A repeat call with the live DSN is ignored, and any other call releases the old
 * instance and starts a new one only if the DSN passes HasValue(true). Log and Dispose act only
 * while an instance exists.
 */
using System;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Common.Utility;
using Com.Galnobex.Logging.Definitions;
using Com.Galnobex.Logging.Interfaces.Pattern;
using Sentry;

namespace Com.Galnobex.Logging.Pattern
{
  public sealed class SentryAppGuardian : IAppGuardian
  {
    private IDisposable? _inst;
    private string? _currentDsn;
    
    public void Intitialise ( string dsn )
    {
      if ( dsn == null )
        return;

      var valid = dsn.HasValue ( true );

      if ( _inst != null && dsn.Equals( _currentDsn ) )
        return;
      
      _inst?.Dispose ();
      _inst = null;

      _currentDsn = dsn;

      if ( !valid )
        return;

      _inst = SentrySdk.Init ( o =>
        {
          o.Dsn = dsn;
          o.TracesSampleRate = 1;
          // Global mode keeps one scope for the whole process, so the user and machine tags set
          // below apply to every captured message.
          o.IsGlobalModeEnabled = true;
          o.CaptureFailedRequests = true;
        }
      );
      
      SentrySdk.ConfigureScope(scope =>
        {
          scope.SetTag ( "userName", AppManager.UserName );
          scope.SetTag ( "machineName", AppManager.MachineName );
        }
      );
    }

    public void Log ( string log, LoggerLevel level = LoggerLevel.Info )
    {
      if ( _inst != null )
      {
        // Exception and Custom1 fall to the default arm and are sent at Debug level.
        var lvl = level switch
        {
          LoggerLevel.Trace => SentryLevel.Debug,
          LoggerLevel.Info => SentryLevel.Info,
          LoggerLevel.Warning => SentryLevel.Warning,
          LoggerLevel.Error => SentryLevel.Error,
          LoggerLevel.Fatal => SentryLevel.Fatal,
          _ => SentryLevel.Debug
        };
        LoggerSource.Default.WarningCallerLog ( $@"Sentry log requested ({level}): {log}" );
        var id = SentrySdk.CaptureMessage ( log, lvl );
        LoggerSource.Default.WarningCallerLog ( $@"Message captured, id is {id}" );
      }
      else
        LoggerSource.Default.WarningCallerLog ( $@"Sentry log requested, but library isn't initialised" );
    }

    public void Dispose ()
    {
      _inst?.Dispose ();
      _inst = null;
    }
  }
}
