// Stand-in for the Microsoft.Windows.CsWin32 source generator, which is not served here: the
// window, menu, icon and hot-key types that NativeMethods.cs and the Common interop code use,
// with the values the Windows API defines.
using System.Runtime.InteropServices;

namespace Windows.Win32.UI.WindowsAndMessaging
{
    internal readonly struct HMENU(nint value)
    {
        internal readonly nint Value = value;

        public static explicit operator HMENU(nint value) => new(value);
        public static implicit operator nint(HMENU value) => value.Value;
    }

    internal readonly struct HICON(nint value)
    {
        internal readonly nint Value = value;

        public static explicit operator HICON(nint value) => new(value);
        public static implicit operator nint(HICON value) => value.Value;
    }

    internal enum WINDOW_LONG_PTR_INDEX
    {
        GWL_EXSTYLE = -20,
        GWL_STYLE = -16,
        GWL_WNDPROC = -4,
    }

    internal enum SHOW_WINDOW_CMD
    {
        SW_HIDE = 0,
        SW_SHOWNORMAL = 1,
        SW_SHOWMINIMIZED = 2,
        SW_SHOW = 5,
        SW_MINIMIZE = 6,
        SW_RESTORE = 9,
    }

    [Flags]
    internal enum SET_WINDOW_POS_FLAGS : uint
    {
        SWP_NOSIZE = 0x0001,
        SWP_NOMOVE = 0x0002,
        SWP_NOZORDER = 0x0004,
        SWP_NOACTIVATE = 0x0010,
        SWP_FRAMECHANGED = 0x0020,
        SWP_SHOWWINDOW = 0x0040,
    }

    [Flags]
    internal enum WINDOWPLACEMENT_FLAGS : uint
    {
        WPF_SETMINPOSITION = 0x0001,
        WPF_RESTORETOMAXIMIZED = 0x0002,
        WPF_ASYNCWINDOWPLACEMENT = 0x0004,
    }
}

namespace Windows.Win32.UI.Input.KeyboardAndMouse
{
    [Flags]
    internal enum HOT_KEY_MODIFIERS : uint
    {
        MOD_ALT = 0x0001,
        MOD_CONTROL = 0x0002,
        MOD_SHIFT = 0x0004,
        MOD_WIN = 0x0008,
        MOD_NOREPEAT = 0x4000,
    }
}

namespace Windows.Win32
{
    /// <summary>Owns an icon handle and destroys it when released.</summary>
    internal class DestroyIconSafeHandle : SafeHandle
    {
        internal DestroyIconSafeHandle(nint preexistingHandle, bool ownsHandle = true) : base(0, ownsHandle) => SetHandle(preexistingHandle);

        public override bool IsInvalid => handle == 0;

        protected override bool ReleaseHandle() => PInvoke.DestroyIcon((UI.WindowsAndMessaging.HICON)handle);
    }

    /// <summary>Owns a menu handle and destroys it when released.</summary>
    internal class DestroyMenuSafeHandle : SafeHandle
    {
        internal DestroyMenuSafeHandle(nint preexistingHandle, bool ownsHandle = true) : base(0, ownsHandle) => SetHandle(preexistingHandle);

        public override bool IsInvalid => handle == 0;

        protected override bool ReleaseHandle() => PInvoke.DestroyMenu((UI.WindowsAndMessaging.HMENU)handle);
    }
}
