namespace Com.Galnobex.Common.Definitions;

/// <summary>
/// Identity codes for database result suspects and other pickers.
/// </summary>
public enum MessageButtonId
{
    /// <summary>
    /// Not specified.
    /// </summary>
    None,
    /// <summary>
    /// "Ok"
    /// </summary>
    Ok,
    /// <summary>
    /// "Cancel"
    /// </summary>
    Cancel,
    /// <summary>
    /// "Yes"
    /// </summary>
    Yes,
    /// <summary>
    /// "No"
    /// </summary>
    No,
    /// <summary>
    /// "Abort"
    /// </summary>
    Abort,
    /// <summary>
    /// "Retry"
    /// </summary>
    Retry,
    /// <summary>
    /// "Dismiss"
    /// </summary>
    Dismiss,
    /// <summary>
    /// "Dismiss Now"
    /// </summary>
    DismissNow,

    /// <summary>
    /// "Respond"
    /// </summary>
    Respond,
    /// <summary>
    /// Not Responding
    /// </summary>
    NotResponding
}
