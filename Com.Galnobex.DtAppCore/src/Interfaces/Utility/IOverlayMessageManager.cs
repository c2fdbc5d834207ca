/*
 * Declares a disposable manager that asynchronously shows one or more message boxes, closes all of
 * them, has an on/off flag and raises an event on button clicks.
 */
namespace Com.Galnobex.DtAppCore.Interfaces.Utility;
using System;
using System.Threading.Tasks;
using Com.Galnobex.Common.Definitions;
using Com.Galnobex.DtAppCore.Args;

public interface IOverlayMessageManager : IDisposable
{
    event EventHandler<OverlayWindowButtonClickedEventArgs>? OverlayWindowButtonClicked;

    Task ShowAsync( MessageBoxOption displayOption, params MessageBoxParameters[] mbp );
    void CloseAll();

    bool IsEnabled { get; set; }
}
