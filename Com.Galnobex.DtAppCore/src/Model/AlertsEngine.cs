/*
 * Coordinates the panic alert flow between a local panic button, a localhost HTTP listener, a push
 * channel and a remote API, and turns their combined state into a tray icon and tooltip. Events
 * from the button, push service and remote server call TriggerUsabilityCheck, which reruns
 * RefreshAppUsabilityState. That method picks one usability state by priority, updates the tray,
 * flags external errors on the button and may resync active alerts. Alert lists from push or sync
 * pass through ActOnAlertsUpdate into the alerts manager, and ApplyAlertsState maps the result
 * back onto the button. Pairing info lives in _userCfgData, is replaced through Set, and each
 * change reruns ActOnUserConfigChange; usability checks do nothing until the start-up flag is set.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Com.Galnobex.Common.Definitions;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Common.Interfaces.Pattern;
using Com.Galnobex.Common.Interfaces.Utility;
using Com.Galnobex.Common.Interfaces.Web;
using Com.Galnobex.Common.Json;
using Com.Galnobex.Common.Threading;
using Com.Galnobex.Common.Utility;
using Com.Galnobex.DtAppCore.Args;
using Com.Galnobex.DtAppCore.Config;
using Com.Galnobex.DtAppCore.Definitions;
using Com.Galnobex.DtAppCore.Interfaces.Config;
using Com.Galnobex.DtAppCore.Interfaces.Model;
using Com.Galnobex.DtAppCore.Interfaces.Service;
using Com.Galnobex.DtAppCore.Service;
using Com.Galnobex.DtAppCore.Web;
using Com.Galnobex.Hardware.Args;
using Com.Galnobex.Hardware.Interfaces.Management;
using Com.Galnobex.Hardware.Management;
using Com.Galnobex.Logging.Interfaces.Pattern;

namespace Com.Galnobex.DtAppCore.Model
{
    /// <summary>
    /// Centralised Panic Alert flow manager. 
    /// </summary>
    public sealed class AlertsEngine : IAlertsEngine, IAppPairingInfoProvider, IDisposable
    {
        #region Members

        /// <summary>
        /// Owns the physical button; its StateChanged and IsAvailableChanged events drive tray
        /// updates, remote alert signalling and pairing.
        /// </summary>
        private readonly IPanicButtonStateManager _panicButtonState;
        private readonly ILocalHttpServer _localServer;
        private readonly IGalnobexPushService _pushService;
        private readonly IGalnobexRemoteApiService _rServer;
        private readonly IDtAppConfigAccess _configAccess;
        private readonly IAppOperations _appOps;
        private readonly IAppGuardian _appGuardian;
        /// <summary>
        /// _usabilityTrigger runs RefreshAppUsabilityState and _syncTrigger runs
        /// SyncActiveAlertsAsync; usability refreshes in this class go through
        /// TriggerUsabilityCheck rather than calling the refresh directly.
        /// </summary>
        private readonly ResettableExec _syncTrigger = ResettableExec.Create(500),
                                        _usabilityTrigger = ResettableExec.Create(500);
        private readonly bool _adminMode;

        /// <summary>
        /// Last icon, tooltip enum and custom text sent to the tray; SetTrayState compares the icon
        /// and tooltip enum against these to skip redundant updates, and the public Current*
        /// properties expose them.
        /// </summary>
        private AppTrayState _currentTrayState;
        /// <summary>
        /// Result of RefreshAppUsabilityState; SetTrayState reads it to choose the tooltip and to
        /// decide whether a requested icon is shown or replaced by Notification.
        /// </summary>
        private AppUsabilityState _currentUsabilityState;
        private string _currentCustomTip;
        private AppTrayTooltip _currentTrayTip = AppTrayTooltip.Standard;
        /// <summary>
        /// User config loaded in the constructor and replaced by the return value of
        /// SavePairingInfo in Set; a null PairingInfo means the app is unpaired.
        /// </summary>
        private IUserConfigData _userCfgData;
        private bool _isEnabled = true;
        private string _activeWinUser;
        private IGalnobexLogger _logger;
        /// <summary>
        /// Key and channel of the last push connection attempt, stored by ConnectToPusherAsync and
        /// reused by EnableAsync to reconnect.
        /// </summary>
        private string _key, _channel;
        /// <summary>
        /// _bootstrapComplete gates RefreshAppUsabilityState and is set by the start-up timer or by
        /// MarkAvailable.
        /// </summary>
        private bool _bootstrapComplete, _alertsDisabled;
        private IActiveAlertsManager _alertsManager;

        /// <summary>
        /// The Administrator toggle command line switch.
        /// </summary>
        private const string AdminModeSwitch = "-a";

        #endregion

        #region Constructor & Dispose

        /// <summary>
        /// Alerts Engine constructor. 
        /// </summary>
        /// <param name="alertsManager">The alerts Manager for state updates.</param>
        /// <param name="appOps">The hosting application's operational specifics.</param>
        /// <param name="loEngine">The LoEngine instance.</param>
        /// <param name="logger">A logging instance.</param>
        /// <param name="appGuardian">An app guardian instance used either during run or startup.</param>
        /// <param name="portRange">A scanning range of ports.</param>
        /// <param name="excludePorts">Ports to exclude.</param>
        public AlertsEngine(IActiveAlertsManager alertsManager, IAppOperations appOps, ILabOrderingEngine loEngine, IGalnobexLogger logger, 
            IAppGuardian appGuardian, Range portRange, params int[] excludePorts)
        {
            _appGuardian = appGuardian;
            _alertsManager = alertsManager;
            _logger = logger;
            // Admin mode is on when any start-up parameter matches the -a switch under
            // SafeCompare.
            _adminMode = appOps.Parameters.Any(s => s.SafeCompare(AdminModeSwitch));

            _pushService = new GalnobexPushService(_logger);
            AppManager.AppName = appOps.ApplicationName;
            _appOps = appOps;
            _rServer = new GalnobexRemoteApiService(this, logger);
            _configAccess = new DtAppConfigAccess(logger);

            // App config & remote server data.
            _activeWinUser = AppManager.UserName;
            // The user config is loaded before the button starts, whose pairing reads it, and
            // before the first config report, which reads its pairing info.
            _userCfgData = _configAccess.GetUserConfigData(_activeWinUser);

            // Panic Button Initialisation.
            _panicButtonState = PanicButtonStateManager.CreateWithScan(_logger);
            // Button states map onto tray states. Connected re-applies the alerts manager's
            // current response action, so a newly connected button reflects alerts already known
            // for this user.
            _panicButtonState.StateChanged += async (s, e) =>
            {
                switch (e.State)
                {
                    case Hardware.Definitions.PanicButtonState.Connected:
                        ApplyAlertsState();
                        break;

                    case Hardware.Definitions.PanicButtonState.NoHardwareFound:
                        SetTrayState();
                        break;

                    case Hardware.Definitions.PanicButtonState.Acknowledged:
                        SetTrayState(AppTrayState.Alert, AppTrayTooltip.AlertTriggered);

                        // Notify others (just this user, if "alerts" are enabled).
                        IServerAppPairingInfo pi = _userCfgData?.PairingInfo;
                        // Only a physical press is signalled to the remote server, with the
                        // location and room from pairing info; without pairing info the tray still
                        // shows the alert but nothing is sent.
                        if (pi != null && _rServer != null)
                        {
                            await _rServer.SignalAlertAsync(_activeWinUser, pi.LocationId, pi.RoomId);
                        }

                        _logger?.WarningCallerLog("PANIC ALERT HAS BEEN TRIGGERED BY A PHYSICAL BUTTON");
                        break;

                    case Hardware.Definitions.PanicButtonState.AcknowledgedManual:
                        SetTrayState(AppTrayState.Alert, AppTrayTooltip.AlertTriggered);
                        _logger?.WarningCallerLog("PANIC ALERT HAS BEEN TRIGGERED BY THE WEB APP");
                        break;

                    case Hardware.Definitions.PanicButtonState.Responding:
                        SetTrayState(AppTrayState.Alert, AppTrayTooltip.AlertResponding);
                        break;
                }
            };

            // A button that becomes available is paired unless it matches the last paired id.
            // Losing the button only reruns the usability check and leaves the stored pairing as
            // it was.
            _panicButtonState.IsAvailableChanged += async (_, _) =>
            {
                if (_panicButtonState.IsAvailable)
                {
                    await PairButtonAsync(true);
                }

                TriggerUsabilityCheck();
            };

            // Local Host Alert Management Service Initialisation.
            _localServer = new GalnobexLocalhostServer(portRange, this, loEngine, _logger, appGuardian, excludePorts);

            // Push connection and remote liveness changes only feed the usability check, while
            // pushed alert lists go straight to the alerts manager.
            _pushService.IsConnectedChanged += (_, _) => TriggerUsabilityCheck();
            _pushService.AlertReceived += (_, args) => ActOnAlertsUpdate(args.ActiveAlerts);

            _rServer.IsLiveChanged += (_, _) => TriggerUsabilityCheck();

            // Listening may fail when no port is free; the chain in RefreshAppUsabilityState then
            // reports LocalServerUnavailable once a check runs.
            EnableLocalhostServer(true);

            // Not awaited: the constructor returns while the push connection and pairing checks
            // for the loaded config may still be running.
            ReportConfigChange();

            // Until this fires after 3000 ms, or until MarkAvailable is called, every refresh
            // returns early. This final trigger evaluates the state gathered during start-up.
            TimerHelpers.CallAfter(3000, () =>
            {
                _bootstrapComplete = true;
                TriggerUsabilityCheck();
            });
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Toggles the localhost listener; a request that matches IsListening returns at once
        /// without touching the tray.
        /// </summary>
        private void EnableLocalhostServer(bool enable)
        {
            if (enable == _localServer.IsListening)
            {
                return;
            }

            if (enable)
            {
                LocalhostServerError le = _localServer.Listen();
                // A failed Listen sets _alertsDisabled and shows a balloon, but the tray is still
                // refreshed below with default values.
                if (le != LocalhostServerError.None)
                {
                    _alertsDisabled = true;
                    _appOps.ShowNotificationBalloon("Unable to communicate with the server - no ports available");
                }
            }
            else
            {
                _localServer.Stop();
            }

            SetTrayState();
        }

        /// <summary>
        /// Derives one usability state from the remote server, push channel, button, pairing info
        /// and local listener, and acts only when it differs from the previous state.
        /// </summary>
        private void RefreshAppUsabilityState()
        {
            if (!_bootstrapComplete)
            {
                return;
            }

            AppUsabilityState prevState = _currentUsabilityState;


            // All inputs are read once up front, so every branch below judges the same snapshot.
            bool serverLive = _rServer.IsLive,
                 pushConnected = _pushService.IsConnected,
                 buttonAvailable = _panicButtonState.IsAvailable,
                 hasPairingInfo = _userCfgData?.PairingInfo != null,
                 hasPairedButton = _userCfgData?.LastPairedButton != null,
                 disabledByServer = _userCfgData?.PairingInfo?.PanicButtonDisabledReason.HasValue(true) == true,
                 localServerListening = _localServer.IsListening;

            // Checks run in priority order and the first failing condition wins. Example: server
            // live, button present and paired, push disconnected gives PushChannelDown; server
            // down with the paired button missing gives RemoteServerUnavailable, because
            // ButtonUnavailable needs the server to be live.
            if (disabledByServer)
            {
                // A disabled reason from the server, checked with HasValue(true), outranks every
                // local problem, including a stopped listener.
                _currentUsabilityState = AppUsabilityState.AlertsDisabled;
            }
            else if (!localServerListening)
            {
                _currentUsabilityState = AppUsabilityState.LocalServerUnavailable;
            }
            else if (!hasPairingInfo)
            {
                _currentUsabilityState = AppUsabilityState.ApplicationUnpaired;
            }
            else if (serverLive && !buttonAvailable && hasPairedButton)
            {
                _currentUsabilityState = AppUsabilityState.ButtonUnavailable;
            }
            else if (serverLive && buttonAvailable && !hasPairingInfo)
            {
                _currentUsabilityState = AppUsabilityState.ButtonUnpaired;
            }
            else if (!serverLive)
            {
                _currentUsabilityState = AppUsabilityState.RemoteServerUnavailable;
            }
            else if (!pushConnected)
            {
                _currentUsabilityState = AppUsabilityState.PushChannelDown;
            }
            else
            {
                _currentUsabilityState = AppUsabilityState.Ok;
            }
          
            // Side effects run only on a change, so repeated triggers under unchanged conditions
            // only log.
            if (_currentUsabilityState != prevState)
            {
                _logger?.InfoCallerLog($"Usability state has changed. Previous: {prevState}, New: {_currentUsabilityState}");
                // The tray is updated before the event fires, so subscribers that read
                // CurrentTrayState already see the new state.
                SetTrayState();

                bool external = _currentUsabilityState != AppUsabilityState.Ok;
                // Any state other than Ok is flagged to the button as an external error.
                _panicButtonState.SetExternalErrors(external);
                // Active alerts are resynced when usability becomes Ok, and also in
                // ButtonUnavailable, which the chain above only reaches with the server live.
                if (!external || _currentUsabilityState == AppUsabilityState.ButtonUnavailable)
                {
                    _syncTrigger.Trigger(async () => await SyncActiveAlertsAsync());
                }

                FireStateChange(_currentUsabilityState, prevState);
            }

            _logger?.InfoCallerLog($"Usability state is {_currentUsabilityState}");
        }

        /// <summary>
        /// Any usability problem overrides the requested values: while usability is neither None
        /// nor Ok, the icon is forced to Notification and the tooltip comes from the mapping.
        /// Example: a button press during PushChannelDown requests Alert with AlertTriggered but
        /// shows Notification with AlertsUnavailable.
        /// </summary>
        private void SetTrayState(AppTrayState requestedState = AppTrayState.Ok,
            AppTrayTooltip requestedTip = AppTrayTooltip.Standard, string tipOverride = null)
        {
            // Work out tooltip.
            string customTip = _userCfgData?.PairingInfo?.PanicButtonDisabledReason;

            // Ok and None are not listed, so they fall through to the requested tooltip.
            AppTrayTooltip tip = _currentUsabilityState switch
            {
                AppUsabilityState.LocalServerUnavailable => AppTrayTooltip.NoPortsAvailable,
                AppUsabilityState.PushChannelDown => AppTrayTooltip.AlertsUnavailable,
                AppUsabilityState.ApplicationUnpaired => AppTrayTooltip.AlertsUnavailable,
                AppUsabilityState.RemoteServerUnavailable => AppTrayTooltip.AlertsUnavailable,
                AppUsabilityState.ButtonUnpaired => AppTrayTooltip.AlertsUnavailable,
                AppUsabilityState.ButtonUnavailable => AppTrayTooltip.UnableToPair,
                AppUsabilityState.AlertsDisabled => AppTrayTooltip.Unspecified,
                _ => requestedTip
            };

            // Work out tray icon (error definitely takes preference).
            AppTrayState icon = _currentUsabilityState switch
            {
                AppUsabilityState.None => requestedState,
                AppUsabilityState.Ok => requestedState,
                _ => AppTrayState.Notification
            };


            // Override text marks the tooltip enum as Unspecified, so a later call without the
            // override still counts as a change and replaces the override text.
            AppTrayTooltip newTip = tipOverride == null ? tip : AppTrayTooltip.Unspecified;

            // Refresh icon and custom tool-tip only when necessary.
            if (_currentTrayState != icon || _currentTrayTip != newTip)
            {
                // Only the icon and tooltip enum are compared, so a new disabled reason with the
                // same icon and tooltip leaves the displayed text as it was.
                _currentTrayState = icon;
                _currentTrayTip = newTip;
                _currentCustomTip = customTip;

                // The displayed text prefers the override, then the server's disabled reason, then
                // the description attached to the tooltip enum.
                _appOps.ChangeNotificationIcon(icon.GetAttachedDescription(), tipOverride ?? customTip ?? tip.GetAttachedDescription());
            }
        }

        /// <summary>
        /// Connects only when key and channel both have values, and only when the service is
        /// disconnected or either value differs from the stored pair under SafeCompare. Otherwise
        /// it logs and returns a completed task.
        /// </summary>
        private Task ConnectToPusherAsync(string key, string channel)
        {
            if (key.HasValue(true) && channel.HasValue(true))
            {
                // The values are stored before connecting, so EnableAsync reuses them even if this
                // attempt fails.
                if (!_pushService.IsConnected || !key.SafeCompare(_key, false) || !channel.SafeCompare(_channel, false))
                {
                    _key = key;
                    _channel = channel;
                    return _pushService.ConnectAsync(key, channel);
                }

                _logger?.WarningCallerLog($"Client already set-up: key={key}, channel={channel}");
            }
            else
            {
                _logger?.ErrorCallerLog($"Unable to set up Pusher client (missing info): key={key}, channel={channel}");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Wrapper so the constructor and Set can start ActOnUserConfigChange without awaiting it.
        /// </summary>
        private async void ReportConfigChange()
        {
            await ActOnUserConfigChange();
        }

        /// <summary>
        /// Reapplies everything derived from pairing info after the config is loaded or replaced.
        /// </summary>
        private async Task ActOnUserConfigChange()
        {
            IServerAppPairingInfo pairingInfo = _userCfgData?.PairingInfo;

            // RefreshAppUsabilityState never produces None, so this reset makes the next refresh
            // count as a change and rerun its side effects.
            _currentUsabilityState = AppUsabilityState.None;

            // Without pairing info, local alerts are cleared and the push channel is closed; this
            // branch triggers no usability check.
            if (pairingInfo == null)
            {
                ActOnAlertsUpdate([]);
                await _pushService.CloseAsync();
            }
            else
            {
                // Check the pairing info's integrity and complain if abnormalities are found.
                string[] invalidProperties = pairingInfo.GetIntegrityInfo();
                // Integrity problems and a missing staff id are reported, but set-up continues.
                if (invalidProperties != null)
                {
                    _appOps.ShowNotificationBalloon("Error processing pairing information from the server");
                    _logger?.FatalCallerLog($"WARNING: The following properties have invalid values: {string.Join(',', invalidProperties)}");
                }

                if (!pairingInfo.StaffId.HasValue(true))
                {
                    _logger?.FatalCallerLog("WARNING: The staffId property is missing from the data - this will disable the Alerts functionality");
                }

                // Refresh app components.
                await ConnectToPusherAsync(pairingInfo.PanicButtonNotificationKey, pairingInfo.PanicButtonNotificationChannel);

                _alertsDisabled = pairingInfo.PanicButtonDisabledReason != null;

                TriggerUsabilityCheck();

                // The app guardian is initialised with the DSN from pairing info on every config
                // change that has pairing info.
                _appGuardian?.Intitialise(pairingInfo.SentryDsn);
            }
        }

        /// <summary>
        /// Fetches active alerts from the remote server and applies them only if the response
        /// header passes CheckRemoteServerIntegrity; a missing payload or alert list is applied as
        /// an empty array.
        /// </summary>
        private Task SyncActiveAlertsAsync()
        {
            // Update state - only if the write-out was a success.
            return _rServer.GetActiveAlertsAsync().ContinueWith(t =>
            {
                if (CheckRemoteServerIntegrity(t.Result.Header))
                {
                    ActOnAlertsUpdate(t.Result.Payload?.Alerts ?? []);
                }
            });
        }

        /// <summary>
        /// Alerts are applied only for a known staff id; without one the update is dropped and the
        /// button is left untouched.
        /// </summary>
        private void ActOnAlertsUpdate(IPanicAlert[] newAlerts)
        {
            _logger?.InfoCallerLog("Acting on alerts update");

            string current = _userCfgData?.GetStaffId();
            if (current != null)
            {
                _alertsManager.Update(current, newAlerts);
                ApplyAlertsState();
            }
        }

        /// <summary>
        /// Turns the alerts manager's view for the current staff id into a button action.
        /// Responding and NotResponding drive the button directly. Otherwise a local cancel cancels
        /// the button and resets the tray, and an alert needing a response shows the Alert tray
        /// state; with neither, nothing changes.
        /// </summary>
        private void ApplyAlertsState()
        {
            string current = _userCfgData?.GetStaffId();
            if (current == null)
            {
                return;
            }

            // Work off the local service with button actions.
            switch (_alertsManager.GetResponseAction(current))
            {
                case ResponseAction.Responding:
                    _logger?.WarningCallerLog($"Applying a button state of 'responding'");
                    _panicButtonState.Responding();
                    break;

                case ResponseAction.NotResponding:
                    _logger?.WarningCallerLog($"Applying a button state of 'force-press'");
                    _panicButtonState.ForcePress();
                    break;

                default:
                    if (_alertsManager.IsLocalCancel(current))
                    {
                        _logger?.WarningCallerLog($"Applying a button state of 'cancel'");
                        _panicButtonState.Cancel();
                        SetTrayState();
                    }
                    else if (_alertsManager.IsResponseRequired(current))
                    {
                        SetTrayState(AppTrayState.Alert, AppTrayTooltip.AlertResponseRequired);
                    }

                    break;
            }
        }

        /// <summary>
        /// Pairs the main button with the server, or unpairs when pair is false or no button is
        /// available. Example: pair true with MainButtonId equal to LastPairedButton returns
        /// without a server call.
        /// </summary>
        private async Task PairButtonAsync(bool pair)
        {
            string buttonId = null;

            // If the request is to pair - and a local button is there.
            if (pair && _panicButtonState.IsAvailable)
            {
                string mainButtonId = _panicButtonState.MainButtonId;
                // A different id pairs by sending every known button id, not only the main one.
                // Unpairing sends an empty array.
                if (_userCfgData?.LastPairedButton.SafeCompare(mainButtonId, false) == true)
                {
                    return;
                }

                buttonId = _panicButtonState.MainButtonId;
            }

            // Button pairing credentials; unpairing sends no button ids.
            ResponseHeader ar = await _rServer.PairAsync(buttonId == null ? [] : _panicButtonState.AllButtonIds);
            // A null or unsuccessful result means the server call failed, so the saved id is left as
            // it was and no notification fires.
            if (ar?.Success == true)
            {
                // The saved id is null after a successful unpair, and the notification matches the
                // direction taken.
                _configAccess.SavePairedButtonId(_activeWinUser, buttonId);
                FireNotification(buttonId == null ? AlertsEngineNotification.ButtonUnpaired : AlertsEngineNotification.ButtonPaired);
            }
        }


        /// <summary>
        /// Returns false and clears local pairing data when the header reports HTTP 500; a null
        /// header passes.
        /// </summary>
        private bool CheckRemoteServerIntegrity(ResponseHeader r)
        {
            // A remote server with an OIDC Access Token expiry issue will emit a 500 on a regular endpoint
            if (r?.StatusCode == HttpStatusCode.InternalServerError)
            {
                // Clearing goes through Set(null), which also clears alerts and reruns the config
                // change before the login tooltip is requested.
                ClearLocalUserData();
                SetTrayState(AppTrayState.Notification, AppTrayTooltip.AlertsUnavailableLogin);
                return false;
            }

            return true;
        }


        private void FireStateChange(AppUsabilityState newState, AppUsabilityState oldState)
        {
            StateChanged.TryFire(this, new AlertEngineStateChangeEventArgs(newState, oldState));
        }


        private void FireNotification(AlertsEngineNotification notification)
        {
            Notification.TryFire(this, new AlertEngineNotificationEventArgs(notification));
        }


        /// <summary>
        /// Guarded by _isDisposed, so a second call does nothing. The triggers are disposed before
        /// the button, listener and servers their actions call into. Closing the push channel is
        /// not awaited, and nulling both events drops subscriber references.
        /// </summary>
        public void Dispose()
        {
            if (!_isDisposed)
            {
                _usabilityTrigger.Dispose();
                _syncTrigger.Dispose();

                _isDisposed = true;
                _panicButtonState.Dispose();
                _localServer.Dispose();
                _pushService.CloseAsync();
                _rServer.Dispose();

                StateChanged = null;
                Notification = null;
            }
        }

        private bool _isDisposed;

        #endregion

        #region Public Members

        #region Events

        /// <summary>
        /// Notifies of service usability state change.
        /// </summary>
        public event EventHandler<AlertEngineStateChangeEventArgs> StateChanged;

        /// <summary>
        /// Notifies once for each of the available notification states.
        /// </summary>
        public event EventHandler<AlertEngineNotificationEventArgs> Notification;

        #endregion

        #endregion


        #region IAppPairingInfoProvider Implementation

         /// <summary>
        /// Gets the app pairing info.
        /// </summary>
        public IServerAppPairingInfo Current => _userCfgData?.PairingInfo;

        /// <summary>
        /// Gets the current panic button ID (if available).
        /// </summary>
        public string MainButtonId => _panicButtonState.MainButtonId;

        /// <summary>
        /// Sets the pairing info
        /// </summary>
        /// <param name="pi">The pairing info to set to.</param>
        public void Set(IServerAppPairingInfo pi)
        {
            // Null clears alerts first, while the old config still supplies the staff id, then
            // saves empty pairing info with the current main button id and reruns the config
            // change.
            if (pi == null)
            {
                _logger?.WarningCallerLog("Clearing pairing info");
                ActOnAlertsUpdate([]);
                _userCfgData = _configAccess.SavePairingInfo(_activeWinUser, null, MainButtonId);
                ReportConfigChange();
            }
            else if (!pi.Equals(_userCfgData?.PairingInfo))
            {
                _logger?.WarningCallerLog($"Saving pairing info: {pi}");

                if (!pi.StaffId.HasValue(true))
                {
                    _logger?.FatalCallerLog($"WARNING: The staffId property is missing from the data - this will disable the Alerts functionality");
                }

                // Only pairing info that differs from the current one reaches this save. The
                // returned config replaces _userCfgData before ActOnUserConfigChange reads it.
                _userCfgData = _configAccess.SavePairingInfo(_activeWinUser, pi, null);
                ReportConfigChange();
            }
        }

        /// <summary>
        /// Force-cancels the button (to use for a testing scenario only). 
        /// </summary>
        public void ForceButtonCancel() => _panicButtonState.Cancel();

        /// <summary>
        /// Clears the paired button.
        /// </summary>
        public Task ClearButtonPairingAsync()
        {
            // Unpairs through the server with no button ids; on success it saves a null paired id
            // and fires ButtonUnpaired.
            return PairButtonAsync(false);
        }

        /// <summary>
        /// Injects pairing info.
        /// </summary>
        /// <param name="pairingInfo">The pairing info to inject.</param>
        public void InjectPairingInfo(IServerAppPairingInfo pairingInfo) => Set(pairingInfo);

        /// <summary>
        /// Injects pairing info JSON.
        /// </summary>
        /// <param name="json">The JSON containing info. to inject.</param>
        public void InjectPairingJson(string json) => Set(json.FromJson<IServerAppPairingInfo>(new JsonConcreteConverter<IServerAppPairingInfo, ServerAppPairingInfo>()));

        #endregion

        #region IAlertsEngine Implementation

        /// <summary>
        /// Gets the current tray state.
        /// </summary>
        public AppTrayState CurrentTrayState => _currentTrayState;

        /// <summary>
        /// Gets the tooltip corresponding to the tray state.
        /// </summary>
        public AppTrayTooltip CurrentTrayTooltip => _currentTrayTip;

        /// <summary>
        /// Gets a custom tooltip in certain instances.
        /// </summary>
        public string CurrentCustomTooltip => _currentCustomTip;

        /// <summary>
        /// Gets the port the Panic Button listener is using.
        /// </summary>
        public int ListeningOnPort => _localServer.ListeningOn.SafeFirstOrDefault(-1);

        /// <summary>
        /// Marks the engine's start-up as complete.
        /// </summary>
        public void MarkAvailable() => _bootstrapComplete = true;

        /// <summary>
        /// Asks the engine to enable (if "true") or disable (if "false") the alerts functionality (for example in a current user config. change).
        /// </summary>
        /// <param name="enable">"True" to enable, "false" to disable.</param>
        public Task EnableAsync(bool enable)
        {
            // No change.
            if (_isEnabled == enable)
            {
                return Task.CompletedTask;
            }

            _isEnabled = enable;
            // The button, the localhost listener and the push channel follow the flag together.
            _panicButtonState.IsEnabled = enable;

            EnableLocalhostServer(enable);

            if (!enable)
            {
                return _pushService.CloseAsync();
            }

            // Reconnects with the key and channel stored by the last ConnectToPusherAsync call,
            // calling the service directly without that method's checks.
            return _pushService.ConnectAsync(_key, _channel);
        }

        /// <summary>
        /// Clears current locally persisted user data.
        /// </summary>
        public void ClearLocalUserData() => Set(null);

        /// <summary>
        /// Forcefully triggers a usability check (if the app is loaded and ready to do so).
        /// </summary>
        public void TriggerUsabilityCheck() => _usabilityTrigger.Trigger(RefreshAppUsabilityState);

        /// <summary>
        /// Tests a communications error.
        /// </summary>
        public void SimulateComError() => _panicButtonState.ComErrorTest();

        /// <summary>
        /// Raised when the panic alert needs to be responded to. 
        /// </summary>
        /// <param name="respond">"True" to respond to, "false" otherwise.</param>
        /// <param name="payload">A payload with at least the alert Id - for the API to provide the response.</param>
        public void RespondToPanicAlert(bool respond, IPanicAlert payload)
        {
            IServerAppPairingInfo pi = _userCfgData?.PairingInfo;
            // A response needs both an alert id and pairing info, because the staff id is taken
            // from pairing info.
            if (payload?.Id != null && pi != null)
            {
                // Not awaited; the tray is reset to its defaults at once, which leaves the icon to
                // the usability state or Ok.
                _rServer.SignalRespondingAsync(payload.Id, respond, _activeWinUser, pi.StaffId);
                SetTrayState();
                return;
            }

            _logger?.ErrorCallerLog("Unable to signal response due to missing data");
        }

        #endregion
    }
}
