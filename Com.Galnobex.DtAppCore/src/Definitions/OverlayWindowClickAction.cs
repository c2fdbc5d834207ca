namespace Com.Galnobex.DtAppCore.Definitions;

/// <summary>
/// What a button click does to its overlay message; None leaves it open.
/// </summary>
public enum OverlayWindowClickAction
{
    None,
    CloseMessage,
}
