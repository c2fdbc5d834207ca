namespace Com.Galnobex.DtAppCore.Interfaces.Model;

/// <summary>
/// Body sent to respond to an alert; only ever written as JSON.
/// </summary>
public interface IRespondingToAlertPayload
{
}
