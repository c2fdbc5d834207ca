namespace Com.Galnobex.DtAppCore.Interfaces.Config;

using Com.Galnobex.DtAppCore.Interfaces.Model;

/// <summary>
/// Reads and saves the per-Windows-user settings of the desktop app.
/// </summary>
public interface IDtAppConfigAccess
{
    IUserConfigData GetUserConfigData(string winUser);

    /// <summary>
    /// Replaces the pairing info and the paired button id together.
    /// </summary>
    IUserConfigData SavePairingInfo(string winUser, IServerAppPairingInfo? pairingInfo, string? pairedButtonId);

    IUserConfigData SavePairedButtonId(string winUser, string? buttonId);
}
