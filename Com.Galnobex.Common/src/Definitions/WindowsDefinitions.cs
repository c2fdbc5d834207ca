using System;

namespace Com.Galnobex.Common.Definitions;

/// <summary>
/// Windows Message IDs.
/// </summary>
public enum WndMsg : uint
{
    /// <summary>Messags indicating context menu</summary>
    WM_CONTEXTMENU = 0x7B,
    /// <summary>Messags indicating right button down</summary>
    WM_RBUTTONDOWN = 0x0204,
    /// <summary>Messags indicating left button double click</summary>
    WM_LBUTTONDBLCLK = 0x0203,
    /// <summary>Messags indicating right button double click</summary>
    WM_RBUTTONDBLCLK = 0x0206,
    /// <summary>Messags indicating hide/show window event</summary>
    WM_SHOWWINDOW = 0x18,
    /// <summary>Message indicating registred hotkey.</summary>
    WM_HOTKEY = 0x312,
    /// <summary>Custom event for tray icon semantics</summary>
    NI_CALLBACK = 0x5700,
    /// <summary>Message specific to tray icon</summary>
    NIN_SELECT = 0x0400,
    /// <summary>Indicate logon, logoff, lock, and unlock</summary>
    WM_WTSSESSION_CHANGE = 0x02B1,
}

/// <summary>
/// A select list of <see cref="EventArgs" /> that reflect
/// Windows Session State without subsequent in-context data
/// indicating WtsSession_change messages.
/// </summary>
public enum WindowsSessionState
{
    /// <summary>
    /// Not specified (NOT WINDOWS_SESSION_STATE.NONE). 
    /// </summary>
    None = 0,
    /// <summary>
    /// A local client has logged on to the Remote session associated with playing out video.
    /// </summary>
    ConsoleConnect = 1,
    /// <summary>
    /// The local client has disconnected from the Remote Session associated with playing out video.
    /// </summary>
    ConsoleDisconnect = 2,
    /// <summary>
    /// A remote controler has logged onto the endpoint associated with playing out video.
    /// </summary>
    RemoteConnect = 3,
    /// <summary>
    /// A remote controller has disconnected from endpoint, returning control to the local user.  If connection
    /// is interrupted abnormally, there might be a lag before the application layer picks up on this event.
    /// </summary>
    RemoteDisconnect = 4,
    /// <summary>
    /// A user has logged onto a session.
    /// </summary>
    Logon = 5,
    /// <summary>
    /// A user had logged off of a session.
    /// </summary>
    Logoff = 6,
    /// <summary>
    /// The local Windows Session has been locked.
    /// </summary>
    Lock = 7,
    /// <summary>
    /// The local Widows Session has been unlocked.
    /// </summary>
    Unlock = 8,
    /// <summary>
    /// The local Windows has been switched from Console to remote control or vice versa.
    /// </summary>
    RemoteControl = 9,
}
