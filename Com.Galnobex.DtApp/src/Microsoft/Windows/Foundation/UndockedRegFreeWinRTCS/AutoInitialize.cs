/*
 * Runs at module load, before Main. It sets the Windows App runtime base directory to the
 * application's own folder and then makes sure that runtime is loaded.
 */
namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS;

using System;
using global::System.Runtime.CompilerServices;

internal class AutoInitialize
{
    [ModuleInitializer]
    internal static void AccessWindowsAppSDK()
    {
        Environment.SetEnvironmentVariable("MICROSOFT_WINDOWSAPPRUNTIME_BASE_DIRECTORY", AppContext.BaseDirectory);

        NativeMethods.WindowsAppRuntime_EnsureIsLoaded();
    }
}
