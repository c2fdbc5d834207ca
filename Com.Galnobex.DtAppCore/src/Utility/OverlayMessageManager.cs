/*
 * Shows message boxes as overlay windows, one per screen, and keeps alert messages on them in step
 * with an alerts manager. Each alert update is marshalled onto the UI context: if alert overlays
 * are already up, the new messages are merged into every window's message stack, otherwise they
 * are shown as new windows through ShowAsync. Messages that a merge returns are held as cancelled
 * and counted down on the shared UI ticker, then removed from every stack; a window whose stack
 * empties is closed. Button clicks are forwarded to listeners, and a close-message click removes
 * that message.
 */
using System.Diagnostics.CodeAnalysis;
using Com.Galnobex.Common.Definitions;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Common.Interfaces.Utility;
using Com.Galnobex.Common.Screen;
using Com.Galnobex.Common.Utility;
using Com.Galnobex.DtAppCore.Args;
using Com.Galnobex.DtAppCore.Controls;
using Com.Galnobex.DtAppCore.Definitions;
using Com.Galnobex.DtAppCore.Interfaces.Model;
using Com.Galnobex.DtAppCore.Interfaces.Utility;
using Com.Galnobex.DtAppCore.ViewModel;
using Com.Galnobex.Logging.Pattern;

namespace Com.Galnobex.DtAppCore.Utility
{
    /// <summary>
    /// An instance of IOverlayMessageManager also receives IActiveAlertsManager.AlertsUpdated events
    /// so that any new alerts are consolidated and shown as overlay message boxes too.
    /// </summary>
    [ExcludeFromCodeCoverage(Justification = "UI Related")]
    public sealed class OverlayMessageManager : IOverlayMessageManager
    {
        /// <summary>
        /// Hooks the alert source and the shared UI ticker for the lifetime of this instance; both
        /// handlers are removed in Dispose.
        /// </summary>
        public OverlayMessageManager(IActiveAlertsManager alertsManager)
        {
            //Whenever the manager alerts update, update overlays
            _alertsManager = alertsManager;
            // The lambda is kept in a field so Dispose can unsubscribe the same delegate instance;
            // a fresh lambda there would not match.
            alertsManager.AlertsUpdated += _alertsUpdated = (_, _) => OnAlertsUpdated(alertsManager);
            UiContext.Instance.Ticker += OnTicker;
            UiContext.Instance.StartTickerTimer();
        }

        /// <summary>
        /// True while windows opened for alerts are up; it decides between merging into them and
        /// opening new ones.
        /// </summary>
        private bool         _alertsShowing;
        private readonly List<OverlayWindow> _overlays = new();
        /// <summary>
        /// Messages returned by the last stack update, counted down by OnTicker until closed.
        /// </summary>
        private List<IMessageBoxParameters>  _cancelledMessages = new();
        private bool         _isEnabled = true;
        private readonly IActiveAlertsManager _alertsManager;
        private readonly EventHandler         _alertsUpdated;

        public Task ShowAsync(MessageBoxOption displayOption, params MessageBoxParameters[] mbp)
        {
            if (!_isEnabled) 
            {
                LoggerSource.Default.WarningCallerLog("Overlay is disabled - message will not be displayed");
                return Task.CompletedTask;
            }
            return ShowUserMessageAsync(displayOption, mbp);
        }

        public void CloseAll()
        {
            CloseOverlayWindows();
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                // Any real change, on or off, closes every open overlay.
                if (_isEnabled == value) return;
                _isEnabled = value;
                CloseAll();
            }
        }

        public event EventHandler<OverlayWindowButtonClickedEventArgs>? OverlayWindowButtonClicked;

        private void OnAlertsUpdated(IActiveAlertsManager alerts)
        {
            if (!_isEnabled)
            {
                LoggerSource.Default.WarningCallerLog("Overlay is disabled - message alerts will not be displayed");
                return;
            }

            UiContext.Instance.Call(async void () =>
            {
                //Displayed panic alerts
                var messages = alerts.FilteredAlertsForDisplay.Select(AppMessages.GetPanicAlert).ToArray();
                var numberAlerts = messages.Length;

                // With nothing showing and zero alerts nothing opens; with three alerts, one
                // window per screen opens holding all three, and later updates are merged into
                // those windows.
                if (_alertsShowing)
                    MergeMessages(messages);
                else if (numberAlerts > 0)
                {
                    // Goes through ShowAsync, so the enabled check applies again when the UI call
                    // runs.
                    await ShowAsync(MessageBoxOption.Normal, messages);
                    _alertsShowing = true;
                }
            });
        }

        private void MergeMessages(IMessageBoxParameters[] messages)
        {
            // Every window gets the same messages, so the stacks keep the same order; the list
            // kept is the one returned for the last window.
            foreach (var overlay in _overlays.ToArray())
                _cancelledMessages = overlay.ViewModel.MessageStack.Update(messages).ToList();
        }

        private void CloseOverlayWindows()
        {
            // Reset at once, even with no windows, so the next alert update opens new windows
            // instead of merging.
            _alertsShowing = false;
            if (_overlays.Count == 0) return;
            UiContext.Instance.Call(() =>
            {
                // Copied because DisposeOfOverlay removes each window from _overlays.
                _overlays.ToArray().ForEach(DisposeOfOverlay);
            });
        }

        private void CloseIndividualMessage(IMessageBoxParameters message)
        {
            // Dropping it here stops OnTicker from counting it down again.
            if (_cancelledMessages.IndexOf(message) >= 0)
                _cancelledMessages.Remove(message);

            var found = FindMessage(message);
            // FindMessage never returns null; an index below zero means no window holds the
            // message.
            if (found is { Item2: < 0 }) return;

            UiContext.Instance.Call(() =>
            {
                foreach (var overlay in _overlays.ToArray())
                {
                    var stack = overlay.ViewModel.MessageStack;
                    // The index found in the first window holding the message is removed from
                    // every stack, which relies on all stacks holding the same messages in the
                    // same order.
                    stack.Remove(found.Value.Item2);
                    if (stack.Messages.Count == 0)
                        DisposeOfOverlay(overlay);
                }

                // Once every window has gone, the next alert update opens new windows instead of
                // merging.
                if (_overlays.Count == 0)
                    _alertsShowing = false;
            });
        }

        private void DisposeOfOverlay(OverlayWindow? overlayWindow)
        {
            if (overlayWindow == null)
                return;
            try
            {
                var vm = overlayWindow.ViewModel;
                vm.AllowClose = true;
                vm.ButtonPressed -= OverlayWindowOnButtonPressed;
                overlayWindow.Close();
                _overlays.Remove(overlayWindow);
            }
            catch (Exception e)
            {
                LoggerSource.Default.ExceptionCallerLog(e, "Exception attempting to close Overlay");
            }
        }

        private (OverlayWindow, int)? FindMessage(IMessageBoxParameters message)
        {
            for (var i = 0; i < _overlays.Count; i++)
            {
                var overlay = _overlays[i];
                var index   = overlay.ViewModel.MessageStack.IndexOf(message);
                if (index >= 0) return (overlay, index);
            }
            // (null, -1) marks not found; callers test the index, not the tuple.
            return (null, -1);
        }

        private async Task ShowUserMessageAsync(MessageBoxOption displayOption, params MessageBoxParameters[] msg)
        {
            CloseOverlayWindows();      //Windows are created here so we just need to close them if it's time for updated alerts

            // A screen whose overlay could not be created gets none.
            foreach (var s in ScreenSetup.Instance.AllScreens)
                if (await CreateOverlayAndHookAsync(displayOption, s, msg) is { } overlay)
                    _overlays.Add(overlay);
        }

        private async Task<OverlayWindow?> CreateOverlayAndHookAsync(MessageBoxOption displayOption, ScreenDetails s, params IMessageBoxParameters[] messages)
        {
            try
            {
                var vm = new OverlayWindowViewModel(s);
                vm.MessageStack.Update(messages);
                // The view model is filled and initialised before the window is built, and the
                // click handler is hooked last, so a failure on the way leaves no subscription and
                // that screen gets no window.
                await vm.InitialiseAsync(displayOption);
                var window = new OverlayWindow(vm);
                vm.ButtonPressed += OverlayWindowOnButtonPressed;
                return window;
            }
            catch (Exception e)
            {
                LoggerSource.Default.ExceptionCallerLog(e, "Exception Creating OverlayWindow");
            }

            return null;
        }

        private void OverlayWindowOnButtonPressed(object? sender, OverlayWindowButtonClickedEventArgs e)
        {
            OverlayWindowButtonClicked.TryFire(this, e);
            // The click is forwarded to listeners before the message is removed, so handlers still
            // see it while it is on screen; it is removed only when a handler asks for it.
            if (e.ClickAction == OverlayWindowClickAction.CloseMessage)
                CloseIndividualMessage(e.Message);
        }

        private void OnTicker(object? sender, EventArgs e)
        {
            // Copied first because CloseIndividualMessage removes entries from _cancelledMessages
            // during the loop. A message not yet counting down has its buttons set to DismissNow
            // only; when MoveToNextCountdownValue returns false the countdown has ended and the
            // message is closed on that tick.
            foreach (var m in _cancelledMessages.ToArray())
            {
                //If not counting down, will initialise the countdown
                if (!m.InCountdown)
                    m.SetButtons(MessageButton.DismissNow, MessageButton.None);

                //If it's come to the end of the countdown - close it, else just ignore until next click
                if (!m.MoveToNextCountdownValue("This panic alert has been cancelled and will dismiss in {0} second{1}."))
                    CloseIndividualMessage(m);
            }
        }
        
        public void Dispose()
        {
            // Removes the same handlers the constructor added, then closes any windows still open.
            _alertsManager.AlertsUpdated -= _alertsUpdated;
            UiContext.Instance.Ticker -= OnTicker;
            CloseOverlayWindows();
        }
    }
}
