/*
 * Declares Win32 window geometry for WinUI windows: setting and reading a window's bounds and
 * restored bounds as IntRect values, and reading the cursor position as an IntPoint.
 */
using Com.Galnobex.Common.Definitions;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.Win32;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.Graphics.Gdi;

namespace Com.Galnobex.Common.Interfaces.Interop
{
    public interface IScreenInterop
    {
        void SetWin32Bounds(Window window, IntRect setBounds);
        IntRect GetWin32Bounds(Window window);
        IntRect GetWin32RestoredBounds(Window window);
        IntPoint GetCursorPos();
    }
}
