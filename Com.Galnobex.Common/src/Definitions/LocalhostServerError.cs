using System.Net.NetworkInformation;
using System.Runtime.ExceptionServices;

namespace Com.Galnobex.Common.Definitions;

/// <summary>
/// Standardize error codes spec by <see cref="LocalHostServer.LocalHostErrorCode"/>.
/// </summary>
public enum LocalhostServerError
{
    /// <summary>
    /// None
    /// </summary>
    None,
    /// <summary>
    /// No ports available
    /// </summary>
    NoPortsAvailable,
    /// <summary>
    /// Unspecified
    /// </summary>
    Unspecified
}
