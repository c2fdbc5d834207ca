namespace Com.Galnobex.Common.Definitions;

/// <summary>
/// Message box options
/// </summary>
public enum MessageBoxOption
{
    /// <summary>
    /// Normal (non-none)
    /// </summary>
    Normal,
    /// <summary>
    /// Set when in full-screen mode.  Might have custom behaviors pertaining
    /// to full-screen mode like persistence over other windows. <see cref="Win32.PlatformApi.SetWindowPos(IntPtr, IntPtr, int, int, int, int)" />
    /// </summary>
    FullScreenWarning
}
