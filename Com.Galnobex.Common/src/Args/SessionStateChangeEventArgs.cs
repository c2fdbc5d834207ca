using Com.Galnobex.Common.Definitions;

using System;

namespace Com.Galnobex.Common.Args;

/// <summary>
/// Communicate session state change.
/// </summary>
public class SessionStateChangeEventArgs : EventArgs
{
    /// <summary>
    /// Initializes a <see cref="SessionStateChangeEventArgs"/> instance.
    /// </summary>
    /// <param name="State">Abstraction of Windows WtsSession state info.</param>
    public SessionStateChangeEventArgs(WindowsSessionState State)
    {
    }
}
