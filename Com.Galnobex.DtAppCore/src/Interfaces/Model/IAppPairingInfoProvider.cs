namespace Com.Galnobex.DtAppCore.Interfaces.Model;

/// <summary>
/// Holds the pairing the server handed out, which every remote call reads its URL from.
/// </summary>
public interface IAppPairingInfoProvider
{
    /// <summary>
    /// Null while the app is not paired.
    /// </summary>
    IServerAppPairingInfo? Current { get; }

    /// <summary>
    /// The id of the panic button in use, if one is connected.
    /// </summary>
    string? MainButtonId { get; }

    /// <summary>
    /// Stores new pairing info; null clears it.
    /// </summary>
    void Set(IServerAppPairingInfo? pi);
}
