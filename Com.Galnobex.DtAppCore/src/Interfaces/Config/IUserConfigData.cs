namespace Com.Galnobex.DtAppCore.Interfaces.Config;

using Com.Galnobex.DtAppCore.Interfaces.Model;

/// <summary>
/// What is kept for one Windows user between starts.
/// </summary>
public interface IUserConfigData
{
    /// <summary>
    /// Null while the app is not paired.
    /// </summary>
    IServerAppPairingInfo? PairingInfo { get; }

    /// <summary>
    /// The id of the button last paired with the server, if any.
    /// </summary>
    string? LastPairedButton { get; }

    /// <summary>
    /// The staff id of the pairing, or null while not paired.
    /// </summary>
    string? GetStaffId();
}
