/*
 * Event data carrying a new panic button state and a settable Cancel flag.
 */
using Com.Galnobex.Hardware.Definitions;

namespace Com.Galnobex.Hardware.Args;

public class PanicButtonStateChangeEventArgs(PanicButtonState state) : EventArgs
{
    public PanicButtonState State { get; } = state;
    public bool Cancel { get; set; }
}
