using System;
using System.Drawing;
using Com.Galnobex.Appcore.Definitions;
using Com.Galnobex.Appcore.Interfaces;
using Com.Galnobex.Common.Definitions;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Common.Interfaces.Utility;
using Com.Galnobex.Common.Interop;
using Com.Galnobex.Common.Pattern;
using Com.Galnobex.Common.Utility;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Com.Galnobex.Appcore;

/// <summary>
/// Base class for a WinUI3 application that mediates startup, shutdown, reminder notifications
/// and other control functions.
/// (the open call to Application is in the App.xaml.cs)
/// </summary>
public abstract class GalnobexApplicationBase : Application, IAppOperations
{
	/// <summary>
	/// Ctor for the base class
	/// </summary>
	protected GalnobexApplicationBase()
	{
	}

	/// <summary>
	/// Derived classes must implement to provide its main viewmodel instance
	/// </summary>
	/// <returns>Assigned viewmodel</returns>
	protected abstract IGalnobexViewModelBase? OnRequestMainViewModel();

	/// <summary>
	/// Derived classes must provide the main view instance
	/// </summary>
	/// <param name="vm">The main viewmodel instance</param>
	/// <returns>The main page instance</returns>
	protected abstract Page? OnRequestWindowContent(IGalnobexViewModelBase? vm);

	/// <summary>
	/// Rerives the parameters the application has been started with
	/// </summary>
	public string[] Parameters { get; private set; } = [];
	
	/// <summary>
	/// Called once the app has been started, sets up main window functions then
	/// calls for the appplication content
	/// </summary>
	/// <param name="args">Arguments passed to OnLaunched</param>
	protected override async void OnLaunched(LaunchActivatedEventArgs args)
	{
		var singleUse = Features.IsSet(ApplicationFeatures.SingleUse);
		var singleUsePerSession = Features.IsSet(ApplicationFeatures.SingleUsePerSession);
		// Either feature requires an instance name check; with neither set, any number of copies
		// may run.
		var startLimit = singleUse || singleUsePerSession;
		var instanceName = string.Empty;
		
		// We want to enforce 1 instance per user
		if (singleUsePerSession)
		{
			var currSession = WndProcInterop.GetCurrentSessionId();
			// Prefixing the session id gives each session its own name, e.g. session 3 yields "3"
			// followed by the assembly name.
			instanceName = $"{currSession}{AppManager.ApplicationAssemblyName}";
		}
		// Or 1 instance per machine
		else if (singleUse)
		{
			// A null assembly name falls back to an empty instance name.
			instanceName = AppManager.ApplicationAssemblyName ?? string.Empty;
		}

		// Check and exit if required under any of these scenarios
		if (startLimit && !AppManager.CanStartInstance(instanceName, !startLimit))
		{
			GenericLogger.Logger.WarningCallerLog("App is already running - shutting down");
			Exit();
			return;
		}
		
		// Element 0 is the executable path and is always present, so this yields an empty array
		// when no arguments were given.
		Parameters = Environment.GetCommandLineArgs()[1..];

		// Create the main application window
		MainWindow = new MainWindow
		{
			Title = ApplicationTitle
		};

		// Set up the static object for UI context
		UiContext.Instance.Init(MainWindow);

		// The tray starts with the application's icon; the view model changes it from here on
		if (Features.IsSet(ApplicationFeatures.TraySupport))
		{
			ChangeNotificationIcon(IconAssetPath, ApplicationTitle);
		}
		
		// Repeat as requested by derived classes
		var vm = _vm = OnRequestMainViewModel();
		// Returning null here is what puts the app into hidden mode.
		var page = OnRequestWindowContent(vm);
		if (page != null)
		{
			page.DataContext = vm;
		}
		else
		{
			GenericLogger.Logger.WarningCallerLog("App will be in Hidden Mode (i.e. no visible UI)");
			_hiddenMode = true;
		}

		// Setup the tray icon functions if required, this may exit!
		if (Features.IsSet(ApplicationFeatures.TraySupport))
		{
			// Setting hidden mode we want exit to be via special options...
			_allowExit = false;
			
			// The following code will pop a balloon tip after the application is minimised (after being
			// restored) and block exit until requested via tray icon context menu
			MainWindow.Closed += (sender, eventArgs) =>
			{
				// Only ever false when TraySupport is set, so without that feature every close
				// proceeds normally.
				if (!_allowExit)
				{
					// Just hide the UI and do not allow exit
					eventArgs.Handled = true;

					// Remove the window, flash the icon to indicate the application is still alive and interactive
					WindowInterop.Minimize(MainWindow);
					// Dropping the taskbar entry leaves the tray icon as the only way back to the
					// window.
					WindowInterop.ShowInTaskbar(MainWindow, false);
					ShellInterop.CreateNotificationBalloon(MainWindow, "The application is still running!");
				}
				else
				{
					// If view model supports cleanup operations (I see no better way of approaching this
					// at the moment
					if (_vm is IDisposable dispose)
					{
						// Set before Dispose so shared code can tell the view model is being torn
						// down for shutdown, not reused.
						AppManager.Exiting = true;
						dispose.Dispose();
					}
					
					// Switch off session notification hook, only on a real exit (a hide to the tray
					// keeps the window, its session events and the instance)
					WndProcInterop.RegisterForSessionChanges(MainWindow, false);
					
					// Allow single use operations to cease and tidy up sharing started by this instance
					AppManager.ShutdownCleanup();
				}
			};

			// When being shown for general user need to restore the icon, click balloon so wnd proc can't handle it
			MainWindow.VisibilityChanged += (_, e) =>
			{
				// The taskbar entry follows visibility, undoing the removal done on a blocked
				// close.
				WindowInterop.ShowInTaskbar(MainWindow, e.Visible);
				// The 1st time we show after show in taskbar false, the icon remains the console
				MainWindow.SetIcon(IconExtensions.GetIconFromProcess());
			};
		}

		// Without this hook WndCallback never runs, so tray clicks and session changes are
		// ignored.
		if (Features.IsSet(ApplicationFeatures.MessageHook))
		{
			// Enable the window message function so we can interpret the ShellInterop messages
			WndProcInterop.SetWndProc(MainWindow, WndCallback);
			
			// Set up hook for session change messages
			WndProcInterop.RegisterForSessionChanges(MainWindow, true);
		}

		// Clear the extends flag to allow a title bar to be shown title etc
		MainWindow.ExtendsContentIntoTitleBar = false;

		// If in hidden mode don't assign content and show main window
		if (_hiddenMode == false)
		{
			MainWindow.Content = page;
			MainWindow.Activate();
		}
		else
		{
			// Hide main window
			WindowInterop.GetAppWindowFromWindow(MainWindow).Hide();
		}
		
		// Use the icon of the current process for the window
		MainWindow.SetIcon(IconExtensions.GetIconFromProcess());
		
		// With the window active, and any UI available we can request the VM intialises itself (if support exists)
		await vm.InitialiseAsync(null);

		// Tell base all done
		base.OnLaunched(args);
	}

	/// <summary>
	/// Derived classes may support session change notifications
	/// </summary>
	/// <param name="state">The session state change</param>
	/// <param name="sessionId">The session the change refers to</param>
	protected virtual void OnSessionChange(WindowsSessionState state, int sessionId)
	{	
		
	}

	/// <summary>
	/// Funciton handler for window messages
	/// </summary>
	/// <param name="msg">Message</param>
	/// <param name="wParam">First param</param>
	/// <param name="lParam">2nd param</param>
	private (bool handled, nint res) WndCallback(nint hwnd, uint msg, nint wParam, nint lParam)
	{	
		switch (msg)
		{
			case WmSessionChange:
				// For a session change, wParam carries the change reason and lParam the session
				// id.
				var state = (WindowsSessionState)wParam.ToInt32();
				var sessionId = lParam.ToInt32();
				GenericLogger.Logger.WarningCallerLog($"Session change detected - {state} ({wParam}) for session-id {sessionId}");
				OnSessionChange(state, sessionId);
				break;

			// Did we get a shell notification
			case WmTrayNotification:
				// The low word selects the tray event handled below; the high word is only logged.
				var msgPart = WndProcInterop.GetLoWord(lParam);
				var trayPart = WndProcInterop.GetHiWord(lParam);
				
				GenericLogger.Logger.InfoCallerLog($"NI: LPARAM is {lParam:x8}, LOWORD is {msgPart:x8}, HIWORD is {trayPart:x8}, WPARAM is {wParam:x8}");
				
				switch ((WndMsg)msgPart)
				{
					// Show event menu (we should show our quit menu)
					case WndMsg.WM_CONTEXTMENU:
						GenericLogger.Logger.InfoCallerLog("NI: Request for Context Menu");
						// The view model decides what the tray menu shows; a null view model
						// ignores the request.
						_vm?.OnTrayCallback();
						break;

					// The icon was double-clicked, if we are in-vis just show, no restore required
					case WndMsg.WM_LBUTTONDBLCLK:
						// In hidden mode the window has no content, so it is not restored.
						if (!_hiddenMode && MainWindow != null)
						{
							WindowInterop.Restore(MainWindow);
						}
						break;
				}

				return (false, IntPtr.Zero);
		}

		return (false, 0);
	}

	/// <summary>
	/// Called from a derived class to re-asset the notification icon with new image and tip
	/// </summary>
	/// <param name="assetPath">Path to the asset</param>
	/// <param name="tip">The new tip</param>
	public void ChangeNotificationIcon(string assetPath, string tip)
	{
		// MainWindow is only set once OnLaunched has run, so calling this earlier dereferences
		// null. The engine calls from timer, port and server threads; the window is read on its own.
		UiContext.Instance.Call(() => ShellInterop.SetNotificationIcon(MainWindow!, _iconCache.Load(assetPath), tip));
	}

	/// <summary>
	/// Shows a notification balloon
	/// </summary>
	/// <param name="message">Message to display in balloon</param>
	public void ShowNotificationBalloon(string message, Icon? icon = null)
	{
		// Same precondition and thread as ChangeNotificationIcon; a null icon is passed through unchanged.
		UiContext.Instance.Call(() => ShellInterop.CreateNotificationBalloon(MainWindow!, message, icon));
	}

	/// <summary>
	/// Call to force an exit
	/// </summary>
	public void ForceExit()
	{
		// Must be set before Exit so the Closed handler lets the close proceed and disposes the
		// view model instead of hiding the window.
		_allowExit = true;
		Exit();
	}

	/// <summary>
	/// Optionally overridden to specify the features the application supports
	/// </summary>
	protected virtual ApplicationFeatures Features => ApplicationFeatures.None;

	/// <summary>
	/// The main application window
	/// </summary>
	public Window? MainWindow { get; private set; }

	/// <summary>
	/// Abatract application title to be implemented by derived classes.
	/// </summary>
	protected abstract string ApplicationTitle { get; }

	/// <summary>
	/// Abstract application name to be implemented by derived class
	/// </summary>
	public abstract string ApplicationName { get; }

	/// <summary>
	/// Abstract company name to be implemented by derived class
	/// </summary>
	protected abstract string CompanyName { get; }

	/// <summary>
	/// Abstract icon to be implemented by derived class.
	/// </summary>
	protected abstract string IconAssetPath { get; }

	private const uint WmSessionChange = (uint)WndMsg.WM_WTSSESSION_CHANGE;
	/// <summary>
	/// Lies in the WM_USER range (0x0400 to 0x7FFF) reserved for private window messages.
	/// </summary>
	private const uint WmTrayNotification = (uint)WndMsg.NI_CALLBACK;

	/// <summary>
	/// Keeps loaded tray icons so repeated icon changes can reuse them.
	/// </summary>
	private readonly AppIconCache _iconCache = new ();
	
	private IGalnobexViewModelBase? _vm;

	private bool _allowExit = true;
	/// <summary>
	/// Set only when the derived class supplies no page.
	/// </summary>
	private bool _hiddenMode;
}
