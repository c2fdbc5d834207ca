using Com.Galnobex.DtAppCore.Definitions;

namespace Com.Galnobex.DtAppCore.Args;

/// <summary>
/// Carries a change of the engine's usability state.
/// </summary>
public class AlertEngineStateChangeEventArgs(AppUsabilityState newState, AppUsabilityState oldState) : EventArgs
{
    public AppUsabilityState NewState { get; } = newState;
    public AppUsabilityState OldState { get; } = oldState;
}
