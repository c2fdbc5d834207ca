using System.Runtime.CompilerServices;
using Com.Galnobex.Logging.Pattern;
using Galnobex.StandIn;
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

    private static readonly Lazy<Task<StandInServer>> SharedServer = new(async () =>
    {
        var server = await StandInServer.StartAsync();
        Environment.SetEnvironmentVariable("GALNOBEX_PUSHER_HOST", server.BaseUrl.Replace("http://", "ws://"));
        return server;
    });

    /// <summary>The stand-in server that the push client is pointed at, started once for all tests.</summary>
    public static Task<StandInServer> Server => SharedServer.Value;

    /// <summary>The text the desktop program's log file holds so far.</summary>
    public static string LogText()
    {
        using var reader = new StreamReader(new FileStream(Path.Combine(LocalAppData, "Galnobex", "log", "galnobex-app-log.txt"),
                                                           FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        return reader.ReadToEnd();
    }

    /// <summary>Waits up to ten seconds for a condition.</summary>
    public static async Task<bool> WaitFor(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++)
            await Task.Delay(100);
        return condition();
    }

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
