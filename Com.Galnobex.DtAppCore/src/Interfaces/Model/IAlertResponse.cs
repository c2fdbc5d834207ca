namespace Com.Galnobex.DtAppCore.Interfaces.Model;

using Com.Galnobex.Common.Definitions;

/// <summary>
/// One staff member's answer to an alert.
/// </summary>
public interface IAlertResponse
{
    string? StaffId { get; }
    string? StaffName { get; }
    ResponseAction ActionType { get; }
}
