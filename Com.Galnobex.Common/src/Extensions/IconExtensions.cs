/*
 * Loads System.Drawing icons from an assembly's embedded resources or from the running executable,
 * then applies them to a WinUI window. SetIcon goes through the window's AppWindow, and SetIconEx
 * sends WM_SETICON to the native handle. Every method catches and logs its exceptions, returning
 * null or leaving the window unchanged, so callers never see a throw.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using Com.Galnobex.Common.Interop;
using Com.Galnobex.Common.Pattern;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.UI.WindowsAndMessaging;

namespace Com.Galnobex.Common.Extensions;

public static class IconExtensions
{
    /// <summary>
    /// Load a resource specific icon
    /// </summary>
    public static Icon? LoadIcon(this Assembly assembly, string name)
    {
        try
        {
            // The resource is looked up in the given assembly, and a missing resource gives null.
            using var stm = assembly.GetManifestResourceStream(name);
            return stm != null ? new Icon(stm) : null;
        }
        catch (Exception ex)
        {
            GenericLogger.Logger.ExceptionCallerLog(ex, $"Unable to load icon: {name}");
        }

        return null;
    }

    /// <summary>
    /// Extract the icon from process startup image
    /// </summary>
    public static Icon? GetIconFromProcess()
    {
        try
        {
            // If the main module or its file name is unavailable, null is returned without trying
            // an extraction.
            return Process.GetCurrentProcess().MainModule?.FileName is { } path ? Icon.ExtractAssociatedIcon(path) : null;  
        }
        catch (Exception ex)
        {
            GenericLogger.Logger.ExceptionCallerLog(ex, "Unable to load extract icon from application");
        }
        return null;
    }


    public static void SetIcon(this Window win, Icon? icon)
    {
        try
        {
            // A null window or icon returns silently before any interop work.
            if (win == null! || icon == null!)
                return;

            AppWindow aw = win.GetAppWindowFromWindow();
            // The native icon handle is converted to an IconId, the form that AppWindow.SetIcon
            // accepts.
            aw.SetIcon(Win32Interop.GetIconIdFromIcon(icon.Handle));
        }
        catch (Exception ex)
        {
            GenericLogger.Logger.ExceptionCallerLog(ex, "Unable to load extract icon from application");
        }
    }

    /// <summary>
    /// Set the small icon of the window by sending WM_SETICON
    /// </summary>
    public static void SetIconEx(this Window win, Icon? icon)
    {
        try
        {
            // The icon handle goes in lParam with ICON_SMALL in wParam, so only the small icon is
            // set; a null icon ends in the catch block and is only logged.
            PInvoke.SendMessage((HWND)win.GetWindowHandle(), PInvoke.WM_SETICON, (WPARAM)PInvoke.ICON_SMALL, (LPARAM)icon!.Handle);
        }
        catch (Exception ex)
        {
            GenericLogger.Logger.ExceptionCallerLog(ex, "Unable to load extract icon from application");
        }
    }
    
}
