/*
 * Holds the latest active panic alerts, the set received before them, and a display copy filtered
 * for the local staff member. Update replaces all three and raises AlertsUpdated. The query
 * methods read only the stored arrays, so their answers reflect the last Update call.
 */
#region Usings

using Com.Galnobex.Common.Definitions;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.DtAppCore.Interfaces.Model;

#endregion

namespace Com.Galnobex.DtAppCore.Model;

public class ActiveAlertsManager : IActiveAlertsManager
{
    /// <summary>
    ///     Event raised when alerts are updated.
    /// </summary>
    public event EventHandler AlertsUpdated;
    
    private IPanicAlert[] _previousAlerts = [];
    
    private IPanicAlert[] _alerts = [];
    
    private IPanicAlert[] _filteredAlerts = [];

    public string StaffId { get; private set; } = string.Empty;

    public IPanicAlert[] FilteredAlertsForDisplay => _filteredAlerts;

    public void Update(string localStaffId, params IPanicAlert[] alerts)
    {
        // Returns without firing when both the incoming and stored sets are empty. An empty set
        // that follows a non-empty one still runs, which clears the display.
        if (alerts.Length == 0 && _alerts.Length == 0) return;

        // Drops alerts the local staff member triggered or has already responded to.
        _filteredAlerts = 
        [
            ..alerts.Where(a => 
                !a.TriggeringStaffId.SafeCompare(localStaffId) && 
                !a.Responses.SafeExists(r => r.StaffId.SafeCompare(localStaffId)))
        ];
        
        // Saved before overwriting so IsLocalCancel can detect that an alert from this staff id
        // disappeared in this update.
        _previousAlerts = _alerts;
        _alerts = alerts;

        AlertsUpdated.TryFire(this);
    }

    public ResponseAction GetResponseAction(string staffId)
    {
        var trigerring = _alerts.FirstOrDefault(a => a.TriggeringStaffId.SafeCompare(staffId));
        if (trigerring == null) return ResponseAction.None;

        // Any Responding response yields Responding; an existing alert with none yields NotResponding.
        return trigerring.Responses.SafeExists(r => r.ActionType == ResponseAction.Responding) ? 
            ResponseAction.Responding : 
            ResponseAction.NotResponding;
    }

    public bool IsLocalCancel(string staffId) =>
        _previousAlerts.SafeExists(a => a.TriggeringStaffId.SafeCompare(staffId)) && 
        !_alerts.SafeExists(a => a.TriggeringStaffId.SafeCompare(staffId));

    public bool IsResponseRequired(string staffId) =>
        _alerts.SafeExists(a => a.IsResponseRequired(staffId));
}
