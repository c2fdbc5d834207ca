/*
 * Supplies the desktop app's hooks to the shared application base. It creates one
 * DesktopAppViewModel and keeps it in _localVm. It returns a testing view only when a "-d" launch
 * parameter is present. It pauses or resumes that view model on lock, unlock, disconnect and
 * connect events that belong to the session the process started in.
 */
using System.Linq;

using Com.Galnobex.Appcore;
using Com.Galnobex.Appcore.Definitions;
using Com.Galnobex.Appcore.Interfaces;
using Com.Galnobex.Common.Definitions;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Common.Interop;
using Com.Galnobex.Common.Utility;
using Com.Galnobex.DtAppCore.Interfaces.ViewModel;
using Com.Galnobex.DtAppCore.ViewModel;
using Com.Galnobex.DtAppCore.Views;
using Com.Galnobex.Logging.Pattern;

using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Com.Galnobex.DtApp
{
    /// <summary>
    /// Provides application-specific behavior to supplement the default Application class.
    /// </summary>
    public sealed partial class App : GalnobexApplicationBase
    {
        /// <summary>
        /// Holds the view model created by OnRequestMainViewModel; OnSessionChange sets its
        /// IsPaused flag through this field.
        /// </summary>
        IDesktopAppViewModel? _localVm;
        /// <summary>
        /// Session id read once in the constructor; every session event is compared against it so
        /// that only this session's events change the pause state.
        /// </summary>
        private readonly uint _sessionId;

        /// <summary>
        /// Initializes the singleton application object.
        /// </summary>
        public App()
        {
            this.InitializeComponent();
            _sessionId = WndProcInterop.GetCurrentSessionId();
        }

        /// <summary>
        /// Returns a TestingMainView bound to vm when any launch parameter matches "-d" through
        /// SafeCompare, otherwise null. The cast requires vm to be a DesktopAppViewModel.
        /// </summary>
        protected override Page? OnRequestWindowContent(IGalnobexViewModelBase vm)
        {
            if (Parameters.Any(s => s.SafeCompare("-d",true)))
            {
                return new TestingMainView { ViewModel = (DesktopAppViewModel)vm };
            }
            return null;
        }

        protected override IDesktopAppViewModel OnRequestMainViewModel()
        {
            // Assigns and returns in one expression, so OnSessionChange later reaches the same
            // instance the base class received.
            return _localVm = new DesktopAppViewModel(this, LoggerSource.Default);
        }

        protected override void OnSessionChange(WindowsSessionState state, int sessionId)
        {
            switch (state)
            {
                case WindowsSessionState.Lock:
                case WindowsSessionState.ConsoleDisconnect:
                    // A lock or disconnect of this session pauses work; other sessions' events are
                    // ignored.
                    if (sessionId == _sessionId)
                    {
                        _localVm.IsPaused = true;
                    }
                    break;
                case WindowsSessionState.Unlock:
                case WindowsSessionState.ConsoleConnect:
                    // An unlock or reconnect of this session clears the pause after 500 ms.
                    if (sessionId == _sessionId)
                    {
                        UiContext.Instance.CallAfter(500, () => _localVm.IsPaused = false);
                    }
                    break;
                // Remote control leaves the pause state as it is.
                case WindowsSessionState.RemoteControl:
                    break;
            }
            // The base handler runs for every state, after the local pause handling, including
            // states this switch ignores.
            base.OnSessionChange(state, sessionId);
        }

        protected override string ApplicationTitle => "Galnobex Desktop";

        public override string ApplicationName => "GalnobexDt";

        protected override string CompanyName => "Galnobex";

        /// <summary>
        /// The three feature flags are combined with bitwise OR into a single value.
        /// </summary>
        protected override ApplicationFeatures Features => ApplicationFeatures.TraySupport
                                                   | ApplicationFeatures.SingleUsePerSession
                                                   | ApplicationFeatures.MessageHook;

        protected override string IconAssetPath => "Com.Galnobex.DtApp.Assets.Icons.galnobex.ico";
    }
}
