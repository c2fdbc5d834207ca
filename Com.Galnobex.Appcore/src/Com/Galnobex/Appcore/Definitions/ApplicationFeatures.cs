namespace Com.Galnobex.Appcore.Definitions;

/// <summary>
/// The features an application asks of GalnobexApplicationBase; they combine.
/// </summary>
[Flags]
public enum ApplicationFeatures
{
	/// <summary>
	/// No features.
	/// </summary>
	None = 0,
	/// <summary>
	/// One instance per machine.
	/// </summary>
	SingleUse = 1,
	/// <summary>
	/// One instance per Windows session.
	/// </summary>
	SingleUsePerSession = 2,
	/// <summary>
	/// A tray icon; closing the main window hides it instead of exiting.
	/// </summary>
	TraySupport = 4,
	/// <summary>
	/// The main window's messages are hooked for tray icon clicks and session changes.
	/// </summary>
	MessageHook = 8,
}
