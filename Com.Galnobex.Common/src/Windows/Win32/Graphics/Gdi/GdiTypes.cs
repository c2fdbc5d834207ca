// Stand-in for the Microsoft.Windows.CsWin32 source generator, which is not served here: the GDI
// monitor and display-mode types that ScreenSetup and NativeMethods.cs use, with the layouts the
// Windows API defines.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;

namespace Windows.Win32.Graphics.Gdi
{
    /// <summary>
    /// Unlike the foundation handles, HMONITOR and HDC have no conversion back to nint, so code
    /// reads Value directly.
    /// </summary>
    internal readonly struct HMONITOR(nint value)
    {
        internal readonly nint Value = value;

        public static explicit operator HMONITOR(nint value) => new(value);
    }

    internal readonly struct HDC(nint value)
    {
        internal readonly nint Value = value;

        public static explicit operator HDC(nint value) => new(value);
    }

    /// <summary>
    /// Windows calls this once for each monitor during enumeration and stops when it returns a
    /// false BOOL; the delegate must stay referenced until the enumerating call returns.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal unsafe delegate BOOL MONITORENUMPROC(HMONITOR param0, HDC param1, RECT* param2, LPARAM param3);

    /// <summary>
    /// Passed in place of a mode number to ask for the current or the registry-stored settings
    /// instead of one listed mode.
    /// </summary>
    internal enum ENUM_DISPLAY_SETTINGS_MODE : uint
    {
        ENUM_CURRENT_SETTINGS = 0xFFFFFFFF,
        ENUM_REGISTRY_SETTINGS = 0xFFFFFFFE,
    }

    /// <summary>
    /// cbSize has to be set to the size of the struct passed in before the monitor query, and it is
    /// how the API tells MONITORINFO from MONITORINFOEXW.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct MONITORINFO
    {
        internal uint cbSize;
        internal RECT rcMonitor;
        internal RECT rcWork;
        internal uint dwFlags;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct MONITORINFOEXW
    {
        /// <summary>
        /// Coming first lets this struct be read as a MONITORINFO; szDevice holds the monitor's
        /// device name.
        /// </summary>
        internal MONITORINFO monitorInfo;
        internal __char_32 szDevice;
    }

    /// <summary>A fixed 32-character native string buffer, read up to its first null.</summary>
    [InlineArray(32)]
    internal struct __char_32
    {
        private char _element;

        /// <summary>
        /// For example, a buffer holding 'A', 'B', a null and leftovers gives "AB", and a buffer
        /// with no null gives all 32 characters.
        /// </summary>
        public override string ToString()
        {
            ReadOnlySpan<char> chars = this;
            int end = chars.IndexOf('\0');
            return (end < 0 ? chars : chars[..end]).ToString();
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct DEVMODEW
    {
        internal __char_32 dmDeviceName;
        internal ushort dmSpecVersion;
        internal ushort dmDriverVersion;
        /// <summary>
        /// dmSize has to be set to the struct size before use, and dmFields marks which of the
        /// later fields hold valid values.
        /// </summary>
        internal ushort dmSize;
        internal ushort dmDriverExtra;
        internal DEVMODE_FIELD_FLAGS dmFields;
        // The display half of the printer/display union: dmPosition, dmDisplayOrientation and
        // dmDisplayFixedOutput.
        internal global::System.Drawing.Point dmPosition;
        internal uint dmDisplayOrientation;
        internal uint dmDisplayFixedOutput;
        internal short dmColor;
        internal short dmDuplex;
        internal short dmYResolution;
        internal short dmTTOption;
        internal short dmCollate;
        internal __char_32 dmFormName;
        internal ushort dmLogPixels;
        internal uint dmBitsPerPel;
        internal uint dmPelsWidth;
        internal uint dmPelsHeight;
        internal uint dmDisplayFlags;
        internal uint dmDisplayFrequency;
        internal uint dmICMMethod;
        internal uint dmICMIntent;
        internal uint dmMediaType;
        internal uint dmDitherType;
        internal uint dmReserved1;
        internal uint dmReserved2;
        internal uint dmPanningWidth;
        internal uint dmPanningHeight;
    }
}
