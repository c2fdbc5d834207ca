/*
 * Describes the captured monitor layout: every screen, the primary and secondary screens, the
 * overall screen area, primary size and orientation, and per-window DPI values. Refresh is the
 * member that captures the layout again.
 */
using Com.Galnobex.Common.Definitions;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Common.Interfaces.Interop;
using Com.Galnobex.Common.Screen;
using Microsoft.UI.Xaml;
using Windows.Graphics;
using Windows.Win32;
using Windows.Win32.Graphics.Gdi;

namespace Com.Galnobex.Common.Interfaces.Screen
{
    public interface IScreenSetup
    {
        IReadOnlyList<ScreenDetails> AllScreens { get; }
        IReadOnlyList<ScreenDetails> SecondaryScreens { get; }

        ScreenDetails PrimaryScreen { get; }
        IntRect ScreenArea { get; }
        bool IsPrimaryLandscape { get; }
        int PrimaryScreenWidth { get; }
        int PrimaryScreenHeight { get; }

        /// <summary>
        /// Finds the ScreenDetails entry that a given rectangle belongs to.
        /// </summary>
        ScreenDetails ScreenFromRect(IntRect rect);

        uint   GetDpiForWindow(Window win);
        /// <summary>
        /// A scaling factor, as a double, unlike the raw uint DPI above.
        /// </summary>
        double GetDpiScalingFactorForWindow(Window win);

        void Refresh();                         // recaptures screen layout
    }
}
