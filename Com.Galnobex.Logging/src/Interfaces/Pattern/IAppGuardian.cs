/*
 * Contract for a disposable reporting service that is set up from a DSN and then sent leveled
 * messages.
 */
using System;
using Com.Galnobex.Logging.Definitions;

namespace Com.Galnobex.Logging.Interfaces.Pattern
{
  public interface IAppGuardian : IDisposable
  {
    void Intitialise ( string dsn );

    void Log ( string log , LoggerLevel level = LoggerLevel.Info );
  }
}
