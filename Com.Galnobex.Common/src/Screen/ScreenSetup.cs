using System.Runtime.InteropServices;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.Graphics.Gdi;
using Com.Galnobex.Common.Definitions;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Common.Interfaces.Screen;
using Com.Galnobex.Common.Interop;
using Microsoft.UI.Xaml;

namespace Com.Galnobex.Common.Screen;

/// <summary>
/// Screen setup class for multi-screen support and window cross-over.
/// </summary>
public class ScreenSetup : IScreenSetup
{
    private static readonly List<ScreenDetails> InternalAllScreens = [];
    private static readonly List<(MONITORINFOEXW mon, DEVMODEW dev, bool prim, double sclFactor)> RawScreenData = [];
    private static IScreenSetup? _instance;
    private const double NormalDpi = 96.0;

    static ScreenSetup()
    {
        // The static constructor fills the screen lists once per process. Later changes appear
        // only after Refresh.
        QueryDisplayDevices();
    }

    /// <summary>
    /// Singleton type instance.
    /// </summary>
    public static IScreenSetup Instance => _instance ?? (_instance = new ScreenSetup());

    /// <summary>
    /// A collection of all screens.
    /// </summary>
    public IReadOnlyList<ScreenDetails> AllScreens => InternalAllScreens;

    /// <summary>
    /// A collection of all screens that are not the primary.
    /// </summary>
    public IReadOnlyList<ScreenDetails> SecondaryScreens =>
        InternalAllScreens.Where(s => !s.Primary).ToArray();

    /// <summary>
    /// Gets the primary screen, if any.
    /// </summary>
    public ScreenDetails? PrimaryScreen =>
        AllScreens.FirstOrDefault(s => s.Primary);

    // ReSharper disable once InconsistentNaming
    /// <summary>
    /// Gets the size of all screens combined.
    /// </summary>
    public IntRect ScreenArea => AllScreens.Select(s => s.RelativeBounds)
        .SafeAggregate(static (r, r2) => r.Union(r2));

    /// <summary>
    /// Checks whether the primary screen is landscape or not.
    /// </summary>
    public bool IsPrimaryLandscape => PrimaryScreenWidth > PrimaryScreenHeight;

    /// <summary>
    /// The width of the primary monitor, if any.
    /// </summary>
    public int PrimaryScreenWidth => PrimaryScreen?.PhysicalBounds.Width ?? -1;

    /// <summary>
    /// The height of the primary screen, if any.
    /// </summary>
    public int PrimaryScreenHeight => PrimaryScreen?.PhysicalBounds.Height ?? -1;

    /// <summary>
    /// Get a screen for a specific given <see cref="IntRect"/>.
    /// </summary>
    /// <param name="rect">The <see cref="IntRect"/> in question.</param>
    /// <returns>The containing <see cref="ScreenDetails"/> or null otherwise.</returns>
    public ScreenDetails? ScreenFromRect(IntRect rect) =>
    InternalAllScreens.Find(s => s.PhysicalBounds.Contains(rect.Left, rect.Top));

    // ReSharper disable once InconsistentNaming

    /// <summary>
    /// Gets the DPI for a window.
    /// </summary>
    /// <param name="win">The window in question.</param>
    /// <returns>The DPI setting.</returns>
    public uint GetDpiForWindow(Window win) => PInvoke.GetDpiForWindow((HWND)WindowInterop.GetWindowHandle(win));

    /// <summary>
    /// Gets the DPI scaling factor for the given window.
    /// </summary>
    /// <param name="win">The window in question.</param>
    /// <returns>The DPI setting scaling.</returns>
    public double GetDpiScalingFactorForWindow(Window win) => GetDpiForWindow(win) / NormalDpi;

    // ReSharper disable once InconsistentNaming

    /// <summary>
    /// Refresh the screens.
    /// </summary>
    public void Refresh()
    {
        // Refresh rebuilds the shared static lists, so every instance sees the new data.
        QueryDisplayDevices();
    }

    /// <summary>
    /// Gets the width of the primary screen.
    /// </summary>
    /// <returns>The width in pixels if determined, otherwise -1.</returns>
    public int GetPrimaryScreenWidth()
    {
        return PrimaryScreen?.PhysicalBounds.Width ?? -1;
    }

    /// <summary>
    /// Gets the height of the primary screen.
    /// </summary>
    /// <returns>The height in pixels if determined, otherwise -1.</returns>
    public int GetPrimaryScreenHeight()
    {
        return PrimaryScreen?.PhysicalBounds.Height ?? -1;
    }

    // ReSharper disable once InconsistentNaming
    private static unsafe void QueryDisplayDevices()
    {
        // Both lists are static and rebuilt in place, so the list returned by AllScreens sees the
        // refreshed contents. Nothing here locks them, so readers on other threads can observe a
        // half-built list during Refresh.
        RawScreenData.Clear();
        InternalAllScreens.Clear();

        // EnumProc fills RawScreenData synchronously during this call, so the data is complete
        // before the loop below reads it.
        PInvoke.EnumDisplayMonitors(default, null, EnumProc, new LPARAM(0));

        // With no monitor there are no screens and the factor is unused.
        var minScalingFactor = RawScreenData.Count > 0 ? RawScreenData.Min(static t => t.sclFactor) : 1.0;

        var displayPaths = QueryDisplayConfigHelper.GetAvailableAdapterData();
        var pathsCount = displayPaths?.Length ?? 0;

        for (var i = 0; i < RawScreenData.Count; i++)
        {
            var (mon, dev, prim, sclFactor) = RawScreenData[i];

            var monitor = mon.monitorInfo.rcMonitor;
            var workArea = mon.monitorInfo.rcWork;
            var devName = mon.szDevice.ToString();

            // try to convert to a nicer looking monitor name
            var extractedMonitorNo = devName.ExtractInteger();
            // ExtractInteger pulls the number out of the device name. It is only looked up in the
            // adapter data when it does not exceed the number of paths, and the raw device name is
            // kept when no Id matches.
            if (extractedMonitorNo <= pathsCount)
            {
                devName = displayPaths?.FirstOrDefault(ad => (int)ad.Id == extractedMonitorNo)?.Name ?? devName;
            }

            ScreenDetails sd = new(
                devName, 
                new IntRect(monitor.left, monitor.top, monitor.Width, monitor.Height), 
                new IntRect(workArea.left, workArea.top, workArea.Width, workArea.Height), 
                new IntRect((int)(monitor.left*minScalingFactor), (int)(monitor.top*minScalingFactor), (int)(monitor.Width*sclFactor), (int)(monitor.Height*sclFactor)), 
                new IntRect((int)(workArea.left*minScalingFactor), (int)(workArea.top*minScalingFactor), (int)(workArea.Width*sclFactor), (int)(workArea.Height*sclFactor)), 
                new IntSize(monitor.Width, monitor.Height),
                new IntSize((int)dev.dmPelsWidth, (int)dev.dmPelsHeight), 
                sclFactor,
                prim, (int)dev.dmDisplayFrequency);

            InternalAllScreens.Add(sd);
        }
    }

    private static unsafe BOOL EnumProc(
        HMONITOR monitor, 
        HDC hdc, 
        RECT* clipRect,
        LPARAM data)
    {
        // ReSharper disable once CommentTypo
        // ReSharper disable once StringLiteralTypo
        var monitorInfo = new MONITORINFOEXW { monitorInfo = { cbSize = (uint)Marshal.SizeOf<MONITORINFOEXW>() } };
        if (PInvoke.GetMonitorInfo(monitor, (MONITORINFO*)&monitorInfo))
        {
            var dev = new DEVMODEW
            {
                dmSize = (ushort)Marshal.SizeOf<DEVMODEW>()
            };
            // The return value of EnumDisplaySettings is ignored. On failure dev stays zeroed
            // apart from dmSize, which gives a factor of 0, zero physical pixels and a refresh
            // rate of 0.
            PInvoke.EnumDisplaySettings(monitorInfo.szDevice.ToString(), ENUM_DISPLAY_SETTINGS_MODE.ENUM_CURRENT_SETTINGS,
                ref dev);
            // The primary flag compares dwFlags for equality, not as a bit test, so any extra flag
            // set on the primary monitor would mark it as not primary.
            RawScreenData.Add((monitorInfo, dev, monitorInfo.monitorInfo.dwFlags == PInvoke.MONITORINFOF_PRIMARY,
                Math.Round((double)dev.dmPelsWidth / monitorInfo.monitorInfo.rcMonitor.Width, 2)));
        }

        // Returning true keeps the enumeration going, even past monitors whose info could not be
        // read. Those monitors are simply left out.
        return true;
    }

    internal static bool CheckEqual(double self, double checkWith, double delta = 0.0001) =>
        Math.Abs(self - checkWith) < delta;
}
