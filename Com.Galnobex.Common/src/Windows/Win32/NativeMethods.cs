/*
 * Declares the native Windows functions the program calls (process, window, icon, menu, monitor,
 * printer-form and session-notification APIs), plus the message and flag constants used with them.
 * Most imports are paired with a managed overload that pins an out or ref argument or a string
 * with fixed and forwards the pointer to the raw import. The overloads that return icon or menu
 * handles wrap them in owning SafeHandle types, so the handle is destroyed when the wrapper is
 * disposed or finalized. Overloads that take a SafeHandle hold a reference on it for the length of
 * the native call. WINDOWPLACEMENT at the end mirrors the native structure field for field.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Windows.Win32.Foundation;
using Windows.Win32.UI.Input.KeyboardAndMouse;
using Windows.Win32.UI.WindowsAndMessaging;

namespace Windows.Win32
{
    /// <summary>
    /// Each raw import names its exact W or plain entry point with ExactSpelling, so the runtime
    /// does no A/W name probing. DefaultDllImportSearchPaths limits the DLL lookup to System32.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.49-beta+91f5c15987")]
    internal static class PInvoke
    {
        #region PInvoke

        /// <summary>
        /// Window message numbers, matching winuser.h, for SendMessage or a window procedure to
        /// compare against.
        /// </summary>
        internal const uint WM_SETICON = 0x0080;
        internal const uint WM_CONTEXTMENU = 0x007B;
        internal const uint WM_WTSSESSION_CHANGE = 0x02B1;
        /// <summary>
        /// Values that arrive in wParam with WM_WTSSESSION_CHANGE. They tell which session event
        /// happened, from console connect (1) to remote-control change (9).
        /// </summary>
        internal const uint WTS_CONSOLE_CONNECT = 0x1;
        internal const uint WTS_CONSOLE_DISCONNECT = 0x2;
        internal const uint WTS_REMOTE_CONNECT = 0x3;
        internal const uint WTS_REMOTE_DISCONNECT = 0x4;
        internal const uint WTS_SESSION_LOGON = 0x5;
        internal const uint WTS_SESSION_LOGOFF = 0x6;
        internal const uint WTS_SESSION_LOCK = 0x7;
        internal const uint WTS_SESSION_UNLOCK = 0x8;
        internal const uint WTS_SESSION_REMOTE_CONTROL = 0x9;
        /// <summary>
        /// dwFlags for WTSRegisterSessionNotification: 0 reports changes of the caller's session
        /// only, 1 reports changes of every session.
        /// </summary>
        internal const uint NOTIFY_FOR_THIS_SESSION = 0;
        internal const uint NOTIFY_FOR_ALL_SESSIONS = 1;
        /// <summary>
        /// wParam of WM_SETICON; 0 selects the small icon rather than the big one.
        /// </summary>
        internal const uint ICON_SMALL = 0;
        /// <summary>
        /// Bit in MONITORINFO.dwFlags marking the primary monitor; test it with a bitwise AND, not
        /// equality.
        /// </summary>
        internal const uint MONITORINFOF_PRIMARY = 1;


        // https://learn.microsoft.com/en-us/windows/win32/api/handleapi/nf-handleapi-closehandle
        [DllImport("KERNEL32.dll", EntryPoint = "CloseHandle", SetLastError = true, ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows5.0")]
        internal static extern BOOL CloseHandle(HANDLE hObject);

        // https://learn.microsoft.com/en-us/windows/win32/api/processthreadsapi/nf-processthreadsapi-getcurrentprocessid
        [DllImport("KERNEL32.dll", EntryPoint = "GetCurrentProcessId", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows5.1.2600")]
        internal static extern uint GetCurrentProcessId();

        // https://learn.microsoft.com/en-us/windows/win32/api/libloaderapi/nf-libloaderapi-freelibrary
        [DllImport("KERNEL32.dll", EntryPoint = "FreeLibrary", SetLastError = true, ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows5.1.2600")]
        internal static extern BOOL FreeLibrary(HMODULE hLibModule);

        // https://learn.microsoft.com/en-us/windows/win32/api/processthreadsapi/nf-processthreadsapi-processidtosessionid
        [DllImport("KERNEL32.dll", EntryPoint = "ProcessIdToSessionId", SetLastError = true, ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows6.0.6000")]
        internal static extern unsafe BOOL ProcessIdToSessionId(uint dwProcessId, uint* pSessionId);

        /// <summary>
        /// Lets callers use an out variable instead of a pointer. Read pSessionId only when the
        /// result is true; on false, SetLastError = true makes Marshal.GetLastWin32Error give the
        /// reason.
        /// </summary>
        [SupportedOSPlatform("windows6.0.6000")]
        internal static unsafe BOOL ProcessIdToSessionId(uint dwProcessId, out uint pSessionId)
        {
            // Pinning keeps the garbage collector from moving the target while native code writes
            // to it. This matters when the out argument is a field of a heap object.
            fixed (uint* sessionIdPointer = &pSessionId)
            {
                return ProcessIdToSessionId(dwProcessId, sessionIdPointer);
            }
        }

        // https://learn.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-setwindowpos
        [DllImport("USER32.dll", EntryPoint = "SetWindowPos", SetLastError = true, ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows5.0")]
        internal static extern BOOL SetWindowPos(HWND hWnd, HWND hWndInsertAfter, int X, int Y, int cx, int cy, SET_WINDOW_POS_FLAGS uFlags);

        // https://learn.microsoft.com/en-us/windows/win32/api/shellapi/nf-shellapi-extracticonw
        [DllImport("SHELL32.dll", EntryPoint = "ExtractIconW", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows5.1.2600")]
        internal static extern HICON ExtractIcon(HINSTANCE hInst, PCWSTR pszExeFileName, uint nIconIndex);

        /// <summary>
        /// Returns an owning wrapper instead of a raw HICON. A zero result, meaning no icon was
        /// found, makes the wrapper IsInvalid, so callers check that before use.
        /// </summary>
        [SupportedOSPlatform("windows5.1.2600")]
        internal static unsafe DestroyIconSafeHandle ExtractIcon(string pszExeFileName, uint nIconIndex)
        {
            // Fixing a string yields a pointer to its first character, and .NET strings are
            // null-terminated, so it is a valid PCWSTR. A null string gives a null pointer.
            fixed (char* fileNamePointer = pszExeFileName)
            {
                // The instance argument is passed as zero.
                HICON icon = ExtractIcon(default(HINSTANCE), (PCWSTR)fileNamePointer, nIconIndex);
                // With ownsHandle true, disposing or finalizing the wrapper calls DestroyIcon. The
                // caller must dispose it and must not destroy the raw value a second time.
                return new DestroyIconSafeHandle((nint)icon, true);
            }
        }

        // https://learn.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-getwindowrect
        [DllImport("USER32.dll", EntryPoint = "GetWindowRect", SetLastError = true, ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows5.0")]
        internal static extern unsafe BOOL GetWindowRect(HWND hWnd, RECT* lpRect);

        /// <summary>
        /// On success, lpRect holds the window's outer bounds in screen coordinates. On false, its
        /// contents are not meaningful.
        /// </summary>
        [SupportedOSPlatform("windows5.0")]
        internal static unsafe BOOL GetWindowRect(HWND hWnd, out RECT lpRect)
        {
            fixed (RECT* rectPointer = &lpRect)
            {
                return GetWindowRect(hWnd, rectPointer);
            }
        }

        // https://learn.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-getwindowplacement
        [DllImport("USER32.dll", EntryPoint = "GetWindowPlacement", SetLastError = true, ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows5.0")]
        internal static extern unsafe BOOL GetWindowPlacement(HWND hWnd, WINDOWPLACEMENT* lpwndpl);

        /// <summary>
        /// Takes ref rather than out because the native side reads lpwndpl.length. The caller must
        /// set it to Marshal.SizeOf&lt;WINDOWPLACEMENT&gt;() first, or the call fails.
        /// </summary>
        [SupportedOSPlatform("windows5.0")]
        internal static unsafe BOOL GetWindowPlacement(HWND hWnd, ref WINDOWPLACEMENT lpwndpl)
        {
            fixed (WINDOWPLACEMENT* placementPointer = &lpwndpl)
            {
                return GetWindowPlacement(hWnd, placementPointer);
            }
        }

        // https://learn.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-getcursorpos
        [DllImport("USER32.dll", EntryPoint = "GetCursorPos", SetLastError = true, ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows5.0")]
        internal static extern unsafe BOOL GetCursorPos(Point* lpPoint);

        /// <summary>
        /// System.Drawing.Point serves as the native POINT because both are two consecutive 32-bit
        /// ints, X then Y.
        /// </summary>
        [SupportedOSPlatform("windows5.0")]
        internal static unsafe BOOL GetCursorPos(out Point lpPoint)
        {
            fixed (Point* pointPointer = &lpPoint)
            {
                return GetCursorPos(pointPointer);
            }
        }

        // https://learn.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-enumdisplaymonitors
        [DllImport("USER32.dll", EntryPoint = "EnumDisplayMonitors", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows5.0")]
        internal static extern unsafe BOOL EnumDisplayMonitors(Windows.Win32.Graphics.Gdi.HDC hdc, [Optional] RECT* lprcClip, Windows.Win32.Graphics.Gdi.MONITORENUMPROC lpfnEnum, LPARAM dwData);

        // https://learn.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-getmonitorinfow
        [DllImport("USER32.dll", EntryPoint = "GetMonitorInfoW", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows5.0")]
        internal static extern unsafe BOOL GetMonitorInfo(Windows.Win32.Graphics.Gdi.HMONITOR hMonitor, Windows.Win32.Graphics.Gdi.MONITORINFO* lpmi);

        /// <summary>
        /// ref because MONITORINFO.cbSize must hold the structure size before the call; the native
        /// side uses it to decide how much to fill.
        /// </summary>
        [SupportedOSPlatform("windows5.0")]
        internal static unsafe BOOL GetMonitorInfo(Windows.Win32.Graphics.Gdi.HMONITOR hMonitor, ref Windows.Win32.Graphics.Gdi.MONITORINFO lpmi)
        {
            fixed (Windows.Win32.Graphics.Gdi.MONITORINFO* monitorInfoPointer = &lpmi)
            {
                return GetMonitorInfo(hMonitor, monitorInfoPointer);
            }
        }

        // https://learn.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-enumdisplaysettingsw
        [DllImport("USER32.dll", EntryPoint = "EnumDisplaySettingsW", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows5.0")]
        internal static extern unsafe BOOL EnumDisplaySettings(PCWSTR lpszDeviceName, Windows.Win32.Graphics.Gdi.ENUM_DISPLAY_SETTINGS_MODE iModeNum, Windows.Win32.Graphics.Gdi.DEVMODEW* lpDevMode);

        /// <summary>
        /// DEVMODEW.dmSize must be set before the call. A null device name becomes a null pointer,
        /// which selects the display device of the calling thread.
        /// </summary>
        [SupportedOSPlatform("windows5.0")]
        internal static unsafe BOOL EnumDisplaySettings(string lpszDeviceName, Windows.Win32.Graphics.Gdi.ENUM_DISPLAY_SETTINGS_MODE iModeNum, ref Windows.Win32.Graphics.Gdi.DEVMODEW lpDevMode)
        {
            // Both the structure and the name stay pinned until the inner call returns; the
            // nesting order does not matter.
            fixed (Windows.Win32.Graphics.Gdi.DEVMODEW* devModePointer = &lpDevMode)
            {
                fixed (char* deviceNamePointer = lpszDeviceName)
                {
                    return EnumDisplaySettings((PCWSTR)deviceNamePointer, iModeNum, devModePointer);
                }
            }
        }

        // https://learn.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-destroyicon
        [DllImport("USER32.dll", EntryPoint = "DestroyIcon", SetLastError = true, ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows5.0")]
        internal static extern BOOL DestroyIcon(HICON hIcon);

        // https://learn.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-sendmessagew
        [DllImport("USER32.dll", EntryPoint = "SendMessageW", SetLastError = true, ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows5.0")]
        internal static extern LRESULT SendMessage(HWND hWnd, uint Msg, WPARAM wParam, LPARAM lParam);


        // https://learn.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-setwindowlongw
        [DllImport("USER32.dll", EntryPoint = "SetWindowLongW", SetLastError = true, ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows5.0")]
        internal static extern int SetWindowLong(HWND hWnd, WINDOW_LONG_PTR_INDEX nIndex, int dwNewLong);


        // https://learn.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-showwindow
        [DllImport("USER32.dll", EntryPoint = "ShowWindow", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows5.0")]
        internal static extern BOOL ShowWindow(HWND hWnd, SHOW_WINDOW_CMD nCmdShow);


        // https://learn.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-getwindowlongw
        [DllImport("USER32.dll", EntryPoint = "GetWindowLongW", SetLastError = true, ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows5.0")]
        internal static extern int GetWindowLong(HWND hWnd, WINDOW_LONG_PTR_INDEX nIndex);

        // https://learn.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-destroymenu
        [DllImport("USER32.dll", EntryPoint = "DestroyMenu", SetLastError = true, ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows5.0")]
        internal static extern BOOL DestroyMenu(HMENU hMenu);

        // https://learn.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-loadmenuw
        [DllImport("USER32.dll", EntryPoint = "LoadMenuW", SetLastError = true, ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows5.0")]
        internal static extern HMENU LoadMenu(HINSTANCE hInstance, PCWSTR lpMenuName);

        /// <summary>
        /// A null hInstance passes instance zero. The menu comes back in an owning wrapper that
        /// calls DestroyMenu when released, and a zero handle means the load failed (IsInvalid).
        /// </summary>
        [SupportedOSPlatform("windows5.0")]
        internal static unsafe DestroyMenuSafeHandle LoadMenu(SafeHandle hInstance, string lpMenuName)
        {
            // Records whether DangerousAddRef succeeded, so finally releases only a reference that
            // was actually taken.
            bool instanceReferenced = false;
            // The finally releases the reference on every exit, including a normal return from
            // inside fixed and an exception from the native call.
            try
            {
                fixed (char* menuNamePointer = lpMenuName)
                {
                    // Stays zero when no instance handle is supplied.
                    HINSTANCE instance = (HINSTANCE)new IntPtr(0L);
                    if (hInstance != null)
                    {
                        // Raising the reference count stops another thread from closing the handle
                        // during the native call. It throws ObjectDisposedException if the handle
                        // is already closed, and then the flag stays false.
                        hInstance.DangerousAddRef(ref instanceReferenced);
                        // The raw value is read only after the reference is held, so it cannot be
                        // closed and reused in between.
                        instance = (HINSTANCE)hInstance.DangerousGetHandle();
                    }

                    HMENU menu = LoadMenu(instance, (PCWSTR)menuNamePointer);
                    return new DestroyMenuSafeHandle((nint)menu, true);
                }
            }
            finally
            {
                // False when hInstance was null or AddRef threw; calling DangerousRelease then
                // would unbalance the count.
                if (instanceReferenced)
                {
                    hInstance.DangerousRelease();
                }
            }
        }

        // https://learn.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-getdpiforwindow
        [DllImport("USER32.dll", EntryPoint = "GetDpiForWindow", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows10.0.14393")]
        internal static extern uint GetDpiForWindow(HWND hwnd);

        // https://learn.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-registerhotkey
        [DllImport("USER32.dll", EntryPoint = "RegisterHotKey", SetLastError = true, ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows6.0.6000")]
        internal static extern BOOL RegisterHotKey(HWND hWnd, int id, HOT_KEY_MODIFIERS fsModifiers, uint vk);

        // https://learn.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-setforegroundwindow
        [DllImport("USER32.dll", EntryPoint = "SetForegroundWindow", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows5.0")]
        internal static extern BOOL SetForegroundWindow(HWND hWnd);

        // https://learn.microsoft.com/en-us/windows/win32/api/winspool/nf-winspool-setformw
        [DllImport("winspool.drv", EntryPoint = "SetFormW", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern unsafe BOOL SetForm(HANDLE hPrinter, PWSTR pFormName, uint Level, byte* pForm);

        /// <summary>
        /// pForm is the first byte of a form structure whose layout Level selects. It is taken by
        /// readonly reference and pinned so native code can read the whole structure from that
        /// address. Unlike LoadMenu, a null handle is rejected instead of being sent as zero.
        /// </summary>
        internal static unsafe BOOL SetForm(SafeHandle hPrinter, PWSTR pFormName, uint Level, in byte pForm)
        {
            if (hPrinter == null)
            {
                throw new ArgumentNullException(nameof(hPrinter));
            }

            bool printerReferenced = false;
            try
            {
                // Pinning comes first. If DangerousAddRef then throws, the flag is still false and
                // finally releases nothing.
                fixed (byte* formPointer = &pForm)
                {
                    hPrinter.DangerousAddRef(ref printerReferenced);
                    // Read only after the reference is held, for the same reason as in LoadMenu.
                    HANDLE printer = (HANDLE)hPrinter.DangerousGetHandle();
                    return SetForm(printer, pFormName, Level, formPointer);
                }
            }
            finally
            {
                // Balances the DangerousAddRef above; it is skipped when AddRef never succeeded.
                if (printerReferenced)
                {
                    hPrinter.DangerousRelease();
                }
            }
        }

        // https://learn.microsoft.com/en-us/windows/win32/api/wtsapi32/nf-wtsapi32-wtsregistersessionnotification
        [DllImport("WTSAPI32.dll", EntryPoint = "WTSRegisterSessionNotification", SetLastError = true, ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows6.0.6000")]
        internal static extern BOOL WTSRegisterSessionNotification(HWND hWnd, uint dwFlags);

        // https://learn.microsoft.com/en-us/windows/win32/api/wtsapi32/nf-wtsapi32-wtsunregistersessionnotification
        [DllImport("WTSAPI32.dll", EntryPoint = "WTSUnRegisterSessionNotification", SetLastError = true, ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows6.0.6000")]
        internal static extern BOOL WTSUnRegisterSessionNotification(HWND hWnd);
        #endregion
    }
}

namespace Windows.Win32.UI.WindowsAndMessaging
{
    #region Native struct
    /// <summary>
    /// C# structs default to sequential layout, so this struct's field order must match the native
    /// WINDOWPLACEMENT exactly. Reordering or adding fields breaks the data GetWindowPlacement
    /// writes.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.49-beta+91f5c15987")]
    internal struct WINDOWPLACEMENT
    {
        /// <summary>
        /// Must be set to the structure size before passing it to GetWindowPlacement.
        /// </summary>
        internal uint length;
        internal WINDOWPLACEMENT_FLAGS flags;

        /// <summary>
        /// Backing field for showCmd. Properties add no storage, so the layout stays length, flags,
        /// showCmd, ptMinPosition, ptMaxPosition, rcNormalPosition. The enum's default int base
        /// gives the 4 bytes the native UINT needs.
        /// </summary>
        private SHOW_WINDOW_CMD _showCmd;

        internal SHOW_WINDOW_CMD showCmd { get => _showCmd; set => _showCmd = value; }
        /// <summary>
        /// Point is two 32-bit ints, the same as the native POINT, so the offsets line up.
        /// </summary>
        internal global::System.Drawing.Point ptMinPosition;
        internal global::System.Drawing.Point ptMaxPosition;
        /// <summary>
        /// The window's restored bounds. Native WINDOWPLACEMENT gives these in workspace
        /// coordinates, which can differ from the screen coordinates GetWindowRect returns when a
        /// taskbar sits on the top or left edge.
        /// </summary>
        internal Windows.Win32.Foundation.RECT rcNormalPosition;
    }
    #endregion
}
