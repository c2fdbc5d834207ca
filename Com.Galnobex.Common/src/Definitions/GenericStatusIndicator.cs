namespace Com.Galnobex.Common.Definitions;

/// <summary>
/// Generic have a stutus indicator.
/// </summary>
public enum GenericStatusIndicator
{
    /// <summary>
    /// Not set
    /// </summary>
    Undefined = -1,
    /// <summary>
    /// Status is "Ok".
    /// </summary>
    Ok,
    /// <summary>
    /// Status indicates Error occurred.
    /// </summary>
    Error,
    /// <summary>
    /// Status indicates Warning pertains.
    /// </summary>
    Warning
}
