using System.Runtime.CompilerServices;
using Com.Galnobex.Logging.Pattern;
using log4net;
using log4net.Config;

namespace Galnobex.Tests;

/// <summary>
/// Runs before any test: points the network check's pings and the user's local data at this
/// machine, configures log4net with the desktop program's own settings, and keeps the logger's
/// on-screen list off (its entries need the Windows runtime for their colours).
/// </summary>
internal static class TestSetup
{
    public static readonly string LocalAppData = Directory.CreateTempSubdirectory("galnobex-tests-").FullName;

    [ModuleInitializer]
    internal static void Initialise()
    {
        Environment.SetEnvironmentVariable("GALNOBEX_PING_HOST", "127.0.0.1");
        Environment.SetEnvironmentVariable("LOCALAPPDATA", LocalAppData);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", LocalAppData);
        XmlConfigurator.Configure(LogManager.GetRepository(typeof(LoggerSource).Assembly), new FileInfo(Path.Combine(AppContext.BaseDirectory, "desktop-app.config")));
        LoggerSource.Default.DisplayLogsEnabled = false;
    }
}
