/*
 * Declares a view model with selectable messages and an active one, a pause flag with its button
 * text and a CanPause gate. It also offers commands such as showing the message, closing,
 * resetting local data and sending a test report.
 */
namespace Com.Galnobex.DtAppCore.Interfaces.ViewModel;

using Com.Galnobex.Appcore.Interfaces;
using Com.Galnobex.Common.Definitions;

public interface IDesktopAppViewModel : IGalnobexViewModelBase, IDisposable
{
    MessageBoxParameters[] AvailableMessages { get; }

    MessageBoxParameters ActiveMessage { get; set; }

    bool IsPaused { get; set; }

    string PausedButtonText { get; }

    bool CanPause { get; }


    System.Windows.Input.ICommand ShowCurrentMessageCommand { get; }
    System.Windows.Input.ICommand CloseApplicationCommand { get; }
    System.Windows.Input.ICommand ResetLocalDataCommand { get; }
    System.Windows.Input.ICommand ComErrorCommand { get; }
    System.Windows.Input.ICommand BrowserCommand { get; }
    System.Windows.Input.ICommand SendTestReportCommand { get; }
}
