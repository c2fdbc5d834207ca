using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.UI.WindowsAndMessaging;

namespace Com.Galnobex.Common.Interop;

/// <summary>
/// Win32 operations on a WinUI <see cref="Window"/>: its handle, its AppWindow, minimise, restore
/// and the taskbar entry.
/// </summary>
public static class WindowInterop
{
    private const int WsExToolWindow = 0x00000080;
    private const int WsExAppWindow = 0x00040000;

    /// <summary>The native window handle.</summary>
    public static IntPtr GetWindowHandle(this Window win) => WinRT.Interop.WindowNative.GetWindowHandle(win);

    /// <summary>The AppWindow that hosts the window.</summary>
    public static AppWindow GetAppWindowFromWindow(this Window win)
        => AppWindow.GetFromWindowId(Win32Interop.GetWindowIdFromWindow(win.GetWindowHandle()));

    /// <summary>Minimises the window.</summary>
    public static void Minimize(Window win) => PInvoke.ShowWindow((HWND)win.GetWindowHandle(), SHOW_WINDOW_CMD.SW_MINIMIZE);

    /// <summary>Restores the window from minimised or hidden and brings it to the front.</summary>
    public static void Restore(Window win)
    {
        var hwnd = (HWND)win.GetWindowHandle();
        PInvoke.ShowWindow(hwnd, SHOW_WINDOW_CMD.SW_RESTORE);
        PInvoke.SetForegroundWindow(hwnd);
    }

    /// <summary>Shows or removes the window's taskbar entry.</summary>
    public static void ShowInTaskbar(Window win, bool show)
    {
        var hwnd = (HWND)win.GetWindowHandle();
        var style = PInvoke.GetWindowLong(hwnd, WINDOW_LONG_PTR_INDEX.GWL_EXSTYLE);
        style = show ? (style | WsExAppWindow) & ~WsExToolWindow : (style | WsExToolWindow) & ~WsExAppWindow;
        PInvoke.SetWindowLong(hwnd, WINDOW_LONG_PTR_INDEX.GWL_EXSTYLE, style);
        PInvoke.SetWindowPos(hwnd, default, 0, 0, 0, 0,
                             SET_WINDOW_POS_FLAGS.SWP_NOMOVE | SET_WINDOW_POS_FLAGS.SWP_NOSIZE |
                             SET_WINDOW_POS_FLAGS.SWP_NOZORDER | SET_WINDOW_POS_FLAGS.SWP_FRAMECHANGED);
    }
}
