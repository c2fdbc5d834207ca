using Com.Galnobex.Common.Definitions;
using Com.Galnobex.DtAppCore.Definitions;

namespace Com.Galnobex.DtAppCore.Args;

/// <summary>
/// Carries the button clicked on an overlay message; a handler sets ClickAction to say what
/// happens to the message.
/// </summary>
public class OverlayWindowButtonClickedEventArgs(MessageBoxParameters message, MessageButton button) : EventArgs
{
    public MessageBoxParameters Message { get; } = message;
    public MessageButton Button { get; } = button;
    public OverlayWindowClickAction ClickAction { get; set; }
}
