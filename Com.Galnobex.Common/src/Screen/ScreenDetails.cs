using System.Diagnostics;
using Com.Galnobex.Common.Definitions;

namespace Com.Galnobex.Common.Screen;

// ReSharper disable once InconsistentNaming

/// <summary>
/// Details for screen parameters for a monitor.
/// </summary>
/// <param name="DeviceName">The name of the monitor as known by Windows.</param>
/// <param name="PhysicalBounds">The physical bounds of the monitor, i.e. the actual size of the viewable area.</param>
/// <param name="PhysicalWorkingArea">The size of the screen minus any in-screen buttons, i.e., a taskbar.</param>
/// <param name="RelativeBounds">The bounds this monitor relative to other monitors.</param>
/// <param name="RelativeWorkingArea">The working area of this monitor in relative bounds to other monitors.</param>
/// <param name="ScaledPixels">The number of pixels in this monitor if no scaling.</param>
/// <param name="PhysicalPixels">The number of pixels in this monitor.</param>
/// <param name="ScalingFactor">The scaling factor (how much the resolution is scaled, if at all.</param>
/// <param name="Primary">Indicates whether this is the primary monitor.</param>
/// <param name="RefreshRate">Monitor refresh rate.</param>
[DebuggerDisplay("{DeviceName} {PhysicalBounds} SF:{ScalingFactor} Primary:{Primary}")]
// ReSharper disable once InconsistentNaming
public record ScreenDetails(string DeviceName, IntRect PhysicalBounds, IntRect PhysicalWorkingArea,
    IntRect RelativeBounds, IntRect RelativeWorkingArea, IntSize ScaledPixels, IntSize PhysicalPixels, 
    double ScalingFactor, bool Primary, int RefreshRate);
