using Com.Galnobex.Common.Interfaces.Pattern;

namespace Com.Galnobex.Appcore.Interfaces;

/// <summary>
/// The main view model of an application built on GalnobexApplicationBase: it is initialised once
/// the main window is up, and it answers the tray icon's context menu request.
/// </summary>
public interface IGalnobexViewModelBase : IViewModelBase
{
	/// <summary>
	/// Called when the tray icon asks for its context menu.
	/// </summary>
	void OnTrayCallback();
}
