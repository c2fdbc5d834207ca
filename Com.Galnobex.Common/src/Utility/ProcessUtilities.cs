using System.Diagnostics;
using Com.Galnobex.Common.Pattern;

namespace Com.Galnobex.Common.Utility;

/// <summary>
/// Counts, starts and stops other programs by their executable name.
/// </summary>
public static class ProcessUtilities
{
    /// <summary>The number of running processes started from the named executable.</summary>
    public static int GetInstanceCount(string processName) => GetProcesses(processName).Length;

    /// <summary>
    /// Asks one running instance to close, and kills it if it has not exited within the timeout.
    /// </summary>
    /// <returns>True when an instance exited, false when none ran or it would not stop.</returns>
    public static bool TryStopProcess(string processName, int msecTimeout)
    {
        var process = GetProcesses(processName).FirstOrDefault();
        if (process == null)
            return false;

        try
        {
            using (process)
            {
                if (!process.CloseMainWindow() || !process.WaitForExit(msecTimeout))
                {
                    process.Kill();
                    return process.WaitForExit(msecTimeout);
                }

                return true;
            }
        }
        catch (Exception ex)
        {
            GenericLogger.Logger.ExceptionCallerLog(ex, $"Unable to stop {processName}");
            return false;
        }
    }

    /// <summary>
    /// Starts the named executable with arguments.
    /// </summary>
    /// <param name="processName">The executable file name.</param>
    /// <param name="arguments">The command line arguments.</param>
    /// <param name="inAppDirectory">True to start the executable found beside this application.</param>
    /// <param name="windowStyle">How its window first shows.</param>
    /// <param name="checkRunning">True to succeed only if the process is still running once started.</param>
    /// <returns>True when the process started (and, if asked, is running).</returns>
    public static bool RunProcess(string processName, string arguments, bool inAppDirectory, ProcessWindowStyle windowStyle, bool checkRunning)
    {
        try
        {
            var fileName = inAppDirectory ? Path.Combine(AppContext.BaseDirectory, processName) : processName;
            using var process = Process.Start(new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                WindowStyle = windowStyle
            });

            return process != null && (!checkRunning || !process.HasExited);
        }
        catch (Exception ex)
        {
            GenericLogger.Logger.ExceptionCallerLog(ex, $"Unable to start {processName}");
            return false;
        }
    }

    private static Process[] GetProcesses(string processName) => Process.GetProcessesByName(Path.GetFileNameWithoutExtension(processName));
}
