using System.Drawing;
using System.Runtime.InteropServices;
using Com.Galnobex.Common.Definitions;
using Microsoft.UI.Xaml;

namespace Com.Galnobex.Common.Interop;

/// <summary>
/// The window's notification-area (tray) icon: its image, tooltip and balloon messages. Mouse
/// events on the icon come back to the window as <see cref="WndMsg.NI_CALLBACK"/>, with the event
/// in the low word of lParam.
/// </summary>
public static class ShellInterop
{
    private const uint NimAdd = 0, NimModify = 1, NimSetVersion = 4;
    private const uint NifMessage = 0x01, NifIcon = 0x02, NifTip = 0x04, NifInfo = 0x10;
    private const uint NiifInfo = 0x01, NiifUser = 0x04;
    private const uint NotifyIconVersion4 = 4;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct NOTIFYICONDATAW
    {
        public uint cbSize;
        public nint hWnd;
        public uint uID;
        public uint uFlags;
        public uint uCallbackMessage;
        public nint hIcon;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string szTip;
        public uint dwState;
        public uint dwStateMask;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szInfo;
        public uint uVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szInfoTitle;
        public uint dwInfoFlags;
        public Guid guidItem;
        public nint hBalloonIcon;
    }

    [DllImport("shell32.dll", EntryPoint = "Shell_NotifyIconW", CharSet = CharSet.Unicode)]
    private static extern bool Shell_NotifyIcon(uint dwMessage, ref NOTIFYICONDATAW lpData);

    private static readonly HashSet<nint> IconsAdded = [];

    /// <summary>Shows the tray icon for the window, or changes its image and tooltip.</summary>
    public static void SetNotificationIcon(Window win, Icon? icon, string tip)
    {
        var data = Create(win, NifIcon | NifTip);
        data.hIcon = icon?.Handle ?? 0;
        data.szTip = tip;
        Send(ref data);
    }

    /// <summary>Shows a balloon message from the window's tray icon.</summary>
    public static void CreateNotificationBalloon(Window win, string message, Icon? icon = null)
    {
        var data = Create(win, NifInfo);
        data.szInfo = message;
        data.szInfoTitle = win.Title ?? string.Empty;
        data.dwInfoFlags = icon != null ? NiifUser : NiifInfo;
        data.hBalloonIcon = icon?.Handle ?? 0;
        Send(ref data);
    }

    private static NOTIFYICONDATAW Create(Window win, uint flags) => new()
    {
        cbSize = (uint)Marshal.SizeOf<NOTIFYICONDATAW>(),
        hWnd = win.GetWindowHandle(),
        uFlags = flags | NifMessage,
        uCallbackMessage = (uint)WndMsg.NI_CALLBACK,
        szTip = string.Empty,
        szInfo = string.Empty,
        szInfoTitle = string.Empty
    };

    // The first call for a window adds its icon and asks for version 4 events; later calls modify it.
    private static void Send(ref NOTIFYICONDATAW data)
    {
        if (IconsAdded.Add(data.hWnd))
        {
            Shell_NotifyIcon(NimAdd, ref data);
            data.uVersion = NotifyIconVersion4;
            Shell_NotifyIcon(NimSetVersion, ref data);
            data.uVersion = 0;
        }
        else
        {
            Shell_NotifyIcon(NimModify, ref data);
        }
    }
}
