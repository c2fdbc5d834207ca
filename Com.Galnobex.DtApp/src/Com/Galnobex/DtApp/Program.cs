/*
 * Custom entry point that checks XAML process requirements and sets up WinRT COM wrappers before
 * starting the XAML application. Its start callback installs a DispatcherQueue synchronization
 * context on the UI thread and only then constructs App.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;

using WinRT;

namespace Com.Galnobex.DtApp;

public static class Program
{
    /// <summary>
    /// Native import of XamlCheckProcessRequirements from Microsoft.ui.xaml.dll, searched for only
    /// in safe directories.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImportAttribute("Microsoft.ui.xaml.dll", EntryPoint = "XamlCheckProcessRequirements")]
    [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
    static extern void XamlCheckProcessRequirements();

    /// <summary>
    /// Is the main for the Galnobex Desktop application.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", "3.0.0.2406")]
    [global::System.STAThreadAttribute]
    static void Main(string[] args)
    {
        XamlCheckProcessRequirements();
        ComWrappersSupport.InitializeComWrappers();

        global::Microsoft.UI.Xaml.Application.Start((p) =>
        {
            // Installed before App is constructed so that awaits inside app code resume on this
            // thread's DispatcherQueue.
            SynchronizationContext.SetSynchronizationContext(new DispatcherQueueSynchronizationContext(DispatcherQueue.GetForCurrentThread()));
            new global::Com.Galnobex.DtApp.App();

        });
    }
}
