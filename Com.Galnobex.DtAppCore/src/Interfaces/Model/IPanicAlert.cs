namespace Com.Galnobex.DtAppCore.Interfaces.Model;

/// <summary>
/// One active alert as the server lists it.
/// </summary>
public interface IPanicAlert
{
    string? Id { get; }
    string? TriggeringStaffId { get; }
    string? TriggeringStaffName { get; }
    string? LocationName { get; }
    DateTime? AlertStartedDateTime { get; }
    IAlertResponse[]? Responses { get; }

    /// <summary>
    /// True when no response of the given staff member is recorded on the alert.
    /// </summary>
    bool IsResponseRequired(string staffId);
}
