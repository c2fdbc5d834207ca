namespace Com.Galnobex.DtAppCore.Interfaces.Model;

using Com.Galnobex.Common.Definitions;

/// <summary>
/// Keeps the active alert list and answers what it means for one staff member.
/// </summary>
public interface IActiveAlertsManager
{
    event EventHandler AlertsUpdated;

    /// <summary>
    /// The alerts still waiting for this staff member's answer.
    /// </summary>
    IPanicAlert[] FilteredAlertsForDisplay { get; }

    void Update(string localStaffId, params IPanicAlert[] alerts);
    ResponseAction GetResponseAction(string staffId);
    bool IsLocalCancel(string staffId);
    bool IsResponseRequired(string staffId);
}
