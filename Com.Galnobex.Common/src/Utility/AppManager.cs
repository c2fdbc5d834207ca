using System.Reflection;

namespace Com.Galnobex.Common.Utility;

/// <summary>
/// Application-wide facts (user, machine, OS and application version, names) and the named mutex
/// that keeps a single instance running.
/// </summary>
public static class AppManager
{
    private static Mutex? _instanceMutex;

    /// <summary>The Windows user running the application.</summary>
    public static string UserName => Environment.UserName;

    /// <summary>The machine the application runs on.</summary>
    public static string MachineName => Environment.MachineName;

    /// <summary>The operating system version text.</summary>
    public static string OsVersion => Environment.OSVersion.VersionString;

    /// <summary>The version of the started application.</summary>
    public static string? ApplicationVersion => Assembly.GetEntryAssembly()?.GetName().Version?.ToString();

    /// <summary>The assembly name of the started application.</summary>
    public static string? ApplicationAssemblyName => Assembly.GetEntryAssembly()?.GetName().Name;

    /// <summary>The application name, as the running application gives it.</summary>
    public static string? AppName { get; set; }

    /// <summary>True once the application has begun to shut down.</summary>
    public static bool Exiting { get; set; }

    /// <summary>
    /// Claims the named instance mutex. False when another process already holds it, unless
    /// several instances are allowed.
    /// </summary>
    /// <param name="instanceName">The mutex name that identifies the instance.</param>
    /// <param name="allowMultiple">True to allow any number of instances.</param>
    public static bool CanStartInstance(string instanceName, bool allowMultiple)
    {
        if (allowMultiple)
            return true;

        _instanceMutex = new Mutex(true, instanceName, out var createdNew);
        if (!createdNew)
        {
            _instanceMutex.Dispose();
            _instanceMutex = null;
        }

        return createdNew;
    }

    /// <summary>Releases the instance mutex so another instance may start.</summary>
    public static void ShutdownCleanup()
    {
        _instanceMutex?.ReleaseMutex();
        _instanceMutex?.Dispose();
        _instanceMutex = null;
    }
}
