namespace Com.Galnobex.DtAppCore.Interfaces.Model;

/// <summary>
/// What this workstation reports to the server on pairing; only ever written as JSON.
/// </summary>
public interface ILocalAppPairingInfo
{
}
