/*
 * Panic button states; emulators cast integers to these by declaration order.
 */
namespace Com.Galnobex.Hardware.Definitions;

public enum PanicButtonState
{
    Unknown,
    Disconnected,
    Unacknowledged,
    Acknowledged,
    AcknowledgedManual,
    Responding,
    Connected,
    NoHardwareFound
}
