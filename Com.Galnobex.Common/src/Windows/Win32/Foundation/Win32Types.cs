// Stand-in for the Microsoft.Windows.CsWin32 source generator, which is not served here: the
// Win32 handle and value types that NativeMethods.cs and the Common interop code use, written
// by hand with the layouts the Windows API defines.
using System.Runtime.InteropServices;

namespace Windows.Win32.Foundation
{
    /// <summary>
    /// Wraps the 4-byte Win32 BOOL: any nonzero Value reads as true, so 2 converts to true, while
    /// true converts back to exactly 1.
    /// </summary>
    internal readonly struct BOOL(int value)
    {
        internal readonly int Value = value;

        public static implicit operator bool(BOOL value) => value.Value != 0;
        public static implicit operator BOOL(bool value) => new(value ? 1 : 0);
    }

    /// <summary>
    /// Making a handle from an nint needs a cast, while a handle turns back into an nint
    /// implicitly; HANDLE, HINSTANCE and HMODULE below follow the same pattern.
    /// </summary>
    internal readonly struct HWND(nint value)
    {
        internal readonly nint Value = value;

        public static explicit operator HWND(nint value) => new(value);
        public static implicit operator nint(HWND value) => value.Value;
    }

    internal readonly struct HANDLE(nint value)
    {
        internal readonly nint Value = value;

        public static explicit operator HANDLE(nint value) => new(value);
        public static implicit operator nint(HANDLE value) => value.Value;
    }

    internal readonly struct HINSTANCE(nint value)
    {
        internal readonly nint Value = value;

        public static explicit operator HINSTANCE(nint value) => new(value);
        public static implicit operator nint(HINSTANCE value) => value.Value;
    }

    internal readonly struct HMODULE(nint value)
    {
        internal readonly nint Value = value;

        public static explicit operator HMODULE(nint value) => new(value);
        public static implicit operator nint(HMODULE value) => value.Value;
    }

    /// <summary>
    /// WPARAM and LPARAM convert implicitly both ways, unlike the handles; WPARAM is unsigned and
    /// LPARAM signed, and both are pointer-sized.
    /// </summary>
    internal readonly struct WPARAM(nuint value)
    {
        internal readonly nuint Value = value;

        public static implicit operator WPARAM(nuint value) => new(value);
        public static implicit operator nuint(WPARAM value) => value.Value;
    }

    internal readonly struct LPARAM(nint value)
    {
        internal readonly nint Value = value;

        public static implicit operator LPARAM(nint value) => new(value);
        public static implicit operator nint(LPARAM value) => value.Value;
    }

    /// <summary>
    /// Has no conversion into it, so it is built with its constructor and only read back as an
    /// nint.
    /// </summary>
    internal readonly struct LRESULT(nint value)
    {
        internal readonly nint Value = value;

        public static implicit operator nint(LRESULT value) => value.Value;
    }

    /// <summary>
    /// Holds the raw pointer only, so the characters it points at must stay fixed in memory for as
    /// long as the value is used; PWSTR below is the same for writable text.
    /// </summary>
    internal unsafe readonly struct PCWSTR(char* value)
    {
        internal readonly char* Value = value;

        public static explicit operator PCWSTR(char* value) => new(value);
    }

    internal unsafe readonly struct PWSTR(char* value)
    {
        internal readonly char* Value = value;

        public static explicit operator PWSTR(char* value) => new(value);
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct RECT
    {
        internal int left;
        internal int top;
        internal int right;
        internal int bottom;

        /// <summary>
        /// Width and Height are plain differences: for example, left 100 and right 1380 give 1280,
        /// and they go negative if right or bottom is the smaller value.
        /// </summary>
        internal readonly int Width => right - left;
        internal readonly int Height => bottom - top;
    }
}
