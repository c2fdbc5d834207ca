/*
 * Acts as the desktop app's view model: it creates the alerts manager, lab-ordering engine, app
 * guardian and alerts engine, then links engine events to overlay messages and exposes commands
 * and pause state to the UI. Engine state changes and notifications are handed to UiContext and
 * mapped to predefined messages shown through the overlay message manager. Clicks on those
 * overlays come back through one handler, which routes by message id and button id. Pausing
 * disables the overlay manager and the engine together, and keeps CanPause false until the
 * engine's asynchronous switch finishes.
 */
using CommunityToolkit.Mvvm.Input;
using Com.Galnobex.Common.Definitions;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Common.Interfaces.Pattern;
using Com.Galnobex.Common.Interfaces.Utility;
using Com.Galnobex.Common.Pattern;
using Com.Galnobex.Common.Utility;
using Com.Galnobex.DtAppCore.Args;
using Com.Galnobex.DtAppCore.Definitions;
using Com.Galnobex.DtAppCore.Interfaces.Model;
using Com.Galnobex.DtAppCore.Interfaces.Utility;
using Com.Galnobex.DtAppCore.Interfaces.ViewModel;
using Com.Galnobex.DtAppCore.Model;
using Com.Galnobex.DtAppCore.Utility;
using Com.Galnobex.Logging.Definitions;
using Com.Galnobex.Logging.Interfaces.Pattern;
using Com.Galnobex.Logging.Pattern;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

namespace Com.Galnobex.DtAppCore.ViewModel;

[ExcludeFromCodeCoverage(Justification = "UI Related")]
public sealed class DesktopAppViewModel : ViewModelBase, IDesktopAppViewModel
{
   private readonly IAlertsEngine _engine;
   private readonly ILabOrderingEngine _loEngine;
   /// <summary>
   /// Nullable even though the constructor always assigns it; the test-report command reaches it
   /// with a null-conditional call.
   /// </summary>
   private readonly IAppGuardian? _appGuardian;
   private readonly IActiveAlertsManager _alertsManager;
   private readonly IOverlayMessageManager _msgManager;
   private readonly IGalnobexLogger? _logger;
   private MessageBoxParameters _activeMessage;
   private bool _isPaused;

   public DesktopAppViewModel(IAppOperations appOps, IGalnobexLogger? logger = null)
   {
      // The same alerts manager feeds the engine and the overlays.
      _alertsManager        = new ActiveAlertsManager();
      _loEngine             = new LabOrderingEngine();
      _appGuardian          = new SentryAppGuardian();
      // Construction order matters here: the engine takes the alerts manager, lab-ordering engine
      // and guardian created just above, plus the logger, which may be null.
      _engine               = new AlertsEngine(_alertsManager, appOps, _loEngine, logger, _appGuardian, new Range(23330, 23339));

      // Both handlers only queue UI work, through UiContext.Call and UiContext.CallAfter, rather
      // than showing messages directly.
      _engine.StateChanged += (_, a) => ShowInformationMessage(a.NewState, a.OldState);
      _engine.Notification += (_, a) => ShowNotificationMessage(a.Notification);
      _logger               = logger;

      // Built on the same alerts manager as the engine, and its button clicks are routed to
      // MsgManagerOnOverlayWindowButtonClicked.
      _msgManager = new OverlayMessageManager(_alertsManager);
      _msgManager.OverlayWindowButtonClicked += MsgManagerOnOverlayWindowButtonClicked;

      AppManager.AppName = appOps.ApplicationName;
      AvailableMessages = AppMessages.AllMessages;
      // The default selection is the multi-message example, which ShowCurrentMessageCommand treats
      // as a special case.
      ActiveMessage     = AppMessages.MultiMessageExample;

      ShowCurrentMessageCommand = new RelayCommand(async () =>
      {
         // For the example entry, six messages are shown together as one full-screen warning. Any
         // other selection is shown alone as a normal message.
         if (ActiveMessage == AppMessages.MultiMessageExample)
            await _msgManager.ShowAsync(MessageBoxOption.FullScreenWarning, AppMessages.PanicAlertsUnpairButton, AppMessages.PanicAlertsPairingIssueLogin,
                                        AppMessages.PanicAlertsButtonUnpaired, AppMessages.PanicAlertsPairingIssueUnplug, AppMessages.PanicAlertsConnectionRestored,
                                        AppMessages.PanicAlertsButtonPaired);
         else
            await _msgManager.ShowAsync(MessageBoxOption.Normal, ActiveMessage);
      });
      CloseApplicationCommand = new RelayCommand(appOps.ForceExit);
      ResetLocalDataCommand   = new RelayCommand(() => _engine.ClearLocalUserData());
      ComErrorCommand         = new RelayCommand(() => _engine.SimulateComError());
      BrowserCommand = new RelayCommand(() => 
         _loEngine.Run(new LaunchLegacyAppInfo() { LaunchUrl = "https://webapp-tests.example/legacy-web-app-tests/"}));
      // This is for testing purposes
      SendTestReportCommand = new RelayCommand(() => _appGuardian?.Log("Test report from Galnobex Desktop Application", LoggerLevel.Fatal));
      // After a delay of 3000, the engine is first marked available and only then asked for a
      // usability check, so the check never runs before MarkAvailable.
      UiContext.Instance.CallAfter(
         3000, 
         () =>
         {
            _engine.MarkAvailable();
            _engine.TriggerUsabilityCheck();
         });
   }
   
   /// <summary>
   /// Clicks on any message arrive here; Message.Id is reduced to an integer and the button Id
   /// decides what happens. A panic alert message carries the alert's own id (e.g. "e5b1..."),
   /// so it is not reduced and always takes the alert path.
   /// </summary>
   private async void MsgManagerOnOverlayWindowButtonClicked(object? sender, OverlayWindowButtonClickedEventArgs e)
   {
      var msg   = e.Message;
      var alert = e.Message.Tag as IPanicAlert;
      // A message without a panic alert gets its integer from the Id; a tagged alert forces 0, so
      // it falls to the default branch.
      var id    = alert == null ? msg.Id.ExtractInteger() : 0;
      var btnId = e.Button.Id;

      switch (id)
      {
         case (int)AppMessages.MessageIds.UnpairButton:
            // Only the Yes button clears the pairing. Returning after the await skips setting
            // ClickAction; any other button breaks out and the message is closed.
            if (btnId == AppMessages.YesUnpairButton.Id)
            {
               await _engine.ClearButtonPairingAsync();
               return;
            }

            break;

         case (int)AppMessages.MessageIds.PairingIssue:
            if (btnId == AppMessages.UnpairButton.Id)
            {
               // The unpair button on the pairing-issue message opens the unpair confirmation as a
               // new message, and returns without marking this message for closing.
               await _msgManager.ShowAsync(MessageBoxOption.Normal, AppMessages.PanicAlertsUnpairButton);
               return;
            }

            break;

         // On every other message, buttons 103 and 104 answer the panic alert with true or false.
         // alert is null when the Tag is not an IPanicAlert.
         default:
            // Button ids other than 103 and 104 do nothing here, but the message is still closed.
            switch (btnId)
            {
               case 103:
                  _engine.RespondToPanicAlert(true,  alert);
                  break;
         
               case 104:
                  _engine.RespondToPanicAlert(false, alert);
                  break;
            }

            break;
      }
      
      // Every path that reaches this line has not awaited anything, so ClickAction is set before
      // this async void handler first yields and the event raiser can read it.
      e.ClickAction = OverlayWindowClickAction.CloseMessage;
   }

   /// <summary>
   /// Several states share one message: PushChannelDown and RemoteServerUnavailable both show the
   /// connection issue, and LocalServerUnavailable and ApplicationUnpaired both show the
   /// configuration issue. States not listed show nothing.
   /// </summary>
   private void ShowInformationMessage(AppUsabilityState newState, AppUsabilityState oldState)
   {
      UiContext.Instance.Call(async () =>
      {
         switch (newState)
         {
            case AppUsabilityState.LocalServerUnavailable:
               await _msgManager.ShowAsync(MessageBoxOption.Normal, AppMessages.PanicAlertsConfigurationIssue);
               break;
            case AppUsabilityState.PushChannelDown:
               await _msgManager.ShowAsync(MessageBoxOption.Normal, AppMessages.PanicAlertsConnectionIssue);
               break;
            case AppUsabilityState.RemoteServerUnavailable:
               await _msgManager.ShowAsync(MessageBoxOption.Normal, AppMessages.PanicAlertsConnectionIssue);
               break;
            case AppUsabilityState.ButtonUnpaired:
               await _msgManager.ShowAsync(MessageBoxOption.Normal, AppMessages.PanicAlertsPairingIssueLogin);
               break;
            case AppUsabilityState.ApplicationUnpaired:
               await _msgManager.ShowAsync(MessageBoxOption.Normal, AppMessages.PanicAlertsConfigurationIssue);
               break;
            case AppUsabilityState.ButtonUnavailable:
               await _msgManager.ShowAsync(MessageBoxOption.Normal, AppMessages.PanicAlertsPairingIssue);
               break;
            case AppUsabilityState.Ok:
               // Going from PushChannelDown to Ok shows "connection restored". Going from
               // ButtonUnpaired to Ok closes all overlays. Going from Ok to Ok does nothing.
               if (oldState is AppUsabilityState.RemoteServerUnavailable or AppUsabilityState.PushChannelDown)
                  await _msgManager.ShowAsync(MessageBoxOption.Normal, AppMessages.PanicAlertsConnectionRestored);
               else if (oldState != AppUsabilityState.Ok)
                  _msgManager.CloseAll();

               break;
         }
      });
   }

   private void ShowNotificationMessage(AlertsEngineNotification n)
   {
      // Each notification is shown after this delay. Values other than ButtonUnpaired and
      // ButtonPaired are ignored.
      const int DELAY_BEFORE_SHOWING_MESSAGE = 1500;
      UiContext.Instance.CallAfter(DELAY_BEFORE_SHOWING_MESSAGE, async () =>
      {
         switch (n)
         {
            case AlertsEngineNotification.ButtonUnpaired:
               await _msgManager.ShowAsync(MessageBoxOption.Normal, AppMessages.PanicAlertsButtonUnpaired);
               break;
            case AlertsEngineNotification.ButtonPaired:
               await _msgManager.ShowAsync(MessageBoxOption.Normal, AppMessages.PanicAlertsButtonPaired);
               break;
         }
      });
   }

   public void Dispose()
   {
      // The message manager is disposed before the engine whose alerts manager it shares.
      _msgManager.Dispose();
      _engine.Dispose();
   }

   public MessageBoxParameters[] AvailableMessages { get; }
   public MessageBoxParameters ActiveMessage
   {
      get => _activeMessage;
      set => ChangeAndNotify(ref _activeMessage, value);
   }

   public bool IsPaused
   {
      get => _isPaused;
      // Setting true disables the overlays and calls EnableAsync(false); setting false does the
      // reverse. CanPause stays false until the engine task completes.
      set => ChangeAndNotifyWithAction(ref _isPaused, value,
                                       () => // Block pausing until the engine has switched state
                                       {
                                          CanPause = false;
                                          Notify(nameof(CanPause));
                                          _msgManager.IsEnabled = !value;
                                          // ContinueWith without options also runs when
                                          // EnableAsync faults, so CanPause is restored and the
                                          // button text updated either way.
                                          _engine.EnableAsync(!value).ContinueWith( t => // Wait for the engine to pause
                                                                                    {
                                                                                       PausedButtonText = value ? "Paused" : "Pause"; // Update the button text
                                                                                       CanPause         = true; // Now we can pause!
                                                                                       _logger?.WarningCallerLog(value ? "Alerts section is now Paused" : "Alerts section is now Enabled");
                                                                                       Notify(nameof(PausedButtonText), nameof(CanPause)); // Notify the UI
                                                                                    });
                                       });
   }

   /// <summary>
   /// Both initial values match the unpaused state that _isPaused starts in.
   /// </summary>
   public string PausedButtonText { get; private set; } = "Pause";
   public bool CanPause { get; private set; } = true;

   public ICommand ShowCurrentMessageCommand { get; }
   public ICommand CloseApplicationCommand { get; }
   public ICommand ResetLocalDataCommand { get; }
   public ICommand ComErrorCommand { get; }
   public ICommand BrowserCommand { get; }
   public ICommand SendTestReportCommand { get; }

   /// <summary>
   /// A tray callback makes the engine cancel the button, whatever the pause state.
   /// </summary>
   public void OnTrayCallback() => _engine.ForceButtonCancel();
}
