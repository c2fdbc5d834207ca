/*
 * Declares the contract for tracking panic button state: availability, current state, button ids,
 * an enable switch, actions to respond, cancel, force a press, ping and report errors, and change
 * events.
 */
using Com.Galnobex.Hardware.Args;
using Com.Galnobex.Hardware.Definitions;

namespace Com.Galnobex.Hardware.Interfaces.Management;

public interface IPanicButtonStateManager : IDisposable
{
    bool IsAvailable { get; }

    PanicButtonState CurrentState { get; }

    string MainButtonId { get; }

    string[] AllButtonIds { get; }

    bool IsEnabled { get; set; }

    bool Responding();

    void Cancel();

    void ForcePress();

    void Ping();

    void SetExternalErrors(bool errored);

    void ComErrorTest();

    event EventHandler<PanicButtonStateChangeEventArgs>? StateChanged;

    event EventHandler? IsAvailableChanged;
}
