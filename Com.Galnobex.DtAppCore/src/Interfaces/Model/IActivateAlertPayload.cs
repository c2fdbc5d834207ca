namespace Com.Galnobex.DtAppCore.Interfaces.Model;

/// <summary>
/// Body sent to raise an alert; only ever written as JSON.
/// </summary>
public interface IActivateAlertPayload
{
}
