/*
 * Declares an overlay window's view model: a background image, target screen and message-box
 * stack, a settable window reference and an AllowClose flag. It has activation and close hooks
 * that return bool and content sizing, and takes button presses per message and raises them as an
 * event.
 */
namespace Com.Galnobex.DtAppCore.Interfaces.ViewModel;
using System;

using Microsoft.UI.Xaml.Media.Imaging;

using Windows.Foundation;

using Com.Galnobex.Common.Definitions;
using Com.Galnobex.Common.Interfaces.Pattern;
using Com.Galnobex.Common.Screen;

using Com.Galnobex.DtAppCore.Args;
using Com.Galnobex.DtAppCore.Controls;


public interface IOverlayWindowViewModel : IViewModelBase
{
    event EventHandler<OverlayWindowButtonClickedEventArgs>? ButtonPressed;
 
    BitmapSource? BackgroundImage       { get; }
    OverlayWindow? WindowReference      { get; set; }
    bool AllowClose                     { get; set; }

    ScreenDetails Screen                { get; }
    MessageBoxStack MessageStack        { get; }


    bool Activate();
    bool OnClose();
    
    void SetContentDimensions( Size sz );
    void OnButtonPressed( MessageBoxParameters message, MessageButton btn );
}
