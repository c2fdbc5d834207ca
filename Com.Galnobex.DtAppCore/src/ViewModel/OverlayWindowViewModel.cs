/*
 * Drives one overlay window on a given screen, holding a message stack and an optional screenshot
 * background. InitialiseAsync reads a MessageBoxOption from its state. A full-screen warning
 * captures the screen as background and fills the screen's physical bounds; other options size the
 * window around its message border. Each border size change is pushed onto a stack and applied
 * through a dispatcher-bound ResettableExec. ApplySize pops the newest size, centres it on the
 * screen, scales it to DPI and activates the window. Clicks come back out as ButtonPressed events.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Com.Galnobex.Common.Definitions;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Common.Interfaces.Pattern;
using Com.Galnobex.Common.Pattern;
using Com.Galnobex.Common.Screen;
using Com.Galnobex.Common.Utility;
using Com.Galnobex.DtAppCore.Args;
using Com.Galnobex.DtAppCore.Controls;
using Com.Galnobex.DtAppCore.Interfaces.ViewModel;
using Com.Galnobex.Logging.Pattern;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Com.Galnobex.DtAppCore.ViewModel;

[ExcludeFromCodeCoverage(Justification = "UI Related")]
public sealed class OverlayWindowViewModel : ViewModelBase, IOverlayWindowViewModel
{
   private BitmapSource? _backgroundImage;
   private readonly ResettableExec _sizeTrigger = ResettableExec.CreateForDispatcher();
   /// <summary>
   /// Each size change pushes one entry and each ApplySize run pops one, so the most recent push is
   /// the one applied.
   /// </summary>
   private readonly Stack<Size> _sizeStack = new();
   private OverlayWindow? _windowReference;
   /// <summary>
   /// Set only by InitialiseAsync; until then it holds the enum's default value.
   /// </summary>
   private MessageBoxOption _mbOption;

   public OverlayWindowViewModel(ScreenDetails screen)
   {
      Screen       = screen;
      MessageStack = new MessageBoxStack();
   }

   public ScreenDetails Screen { get; }
   public MessageBoxStack MessageStack { get; }

   public BitmapSource? BackgroundImage
   {
      get => _backgroundImage;
      set => ChangeAndNotify(ref _backgroundImage, value);
   }

   public OverlayWindow? WindowReference
   {
      get => _windowReference;
      set
      {
         _windowReference = value;

         // Assigning a window hooks its message border's SizeChanged and sizes the overlay at once
         // from the border's current size.
         if (_windowReference != null)
         {
            _windowReference.MessageBorder.SizeChanged += BorderOnSizeChanged;
            ProcessSizeChange();
         }
      }
   }

   private void BorderOnSizeChanged(object sender, SizeChangedEventArgs e) => ProcessSizeChange();

   public bool AllowClose { get; set; }

   public bool Activate()
   {
      try
      {
         if (WindowReference is {} wr)
         {
            // Activate returns false if the window is already visible or activation throws. It
            // returns true after activating, or when there is no window at all.
            if (WindowReference.Visible)
               return false;
            
            // The presenter is made non-resizable before each activation.
            if (wr.GetOverlappedPresenter() is {} op) op.IsResizable = false;
            wr.Activate();
         }

         return true;
      }
      catch (Exception ex)
      {
         LoggerSource.Default.ExceptionCallerLog(ex, "Exception trying to activate OverlayWindow");
      }

      return false;
   }
   
   public bool OnClose() => AllowClose;

   public void SetContentDimensions(Size sz)
   {
      LoggerSource.Default.InfoCallerLog($"New content size is {sz}");
      
      // A full-screen warning ignores the content size and stretches the window over the screen's
      // whole physical bounds.
      if (_mbOption == MessageBoxOption.FullScreenWarning)
      {
         WindowReference?.Ready();
         WindowReference?.AppWindow.MoveAndResize(Screen.PhysicalBounds);
         Activate();
         return;
      }
      
      _sizeStack.Push(sz);
      _sizeTrigger.Trigger(ApplySize);
   }

   public void OnButtonPressed(MessageBoxParameters message, MessageButton btn) => 
      ButtonPressed.TryFire(this, new OverlayWindowButtonClickedEventArgs(message, btn));

   public event EventHandler<OverlayWindowButtonClickedEventArgs>? ButtonPressed;

   public override Task InitialiseAsync(object state = null!)
   {
      // State must be a boxed MessageBoxOption; the direct cast throws for null or any other type.
      _mbOption = (MessageBoxOption)state;

      return _mbOption switch
      {
         MessageBoxOption.FullScreenWarning => GenerateBackgroundAsync(),
         _                        => base.InitialiseAsync(state)
      };
   }

   private void ProcessSizeChange()
   {
      if (_windowReference is { } wr)
      {
         SetContentDimensions(new Size(wr.MessageBorder.ActualWidth, wr.MessageBorder.ActualHeight));
      }
   }

   private async Task GenerateBackgroundAsync() => BackgroundImage = await Screen.Capture();

   public void Dispose() => BackgroundImage = null;

   private void ApplySize()
   {
      try
      {
         var sz = _sizeStack.Pop();

         // Sizes are truncated first, so a width of 0.6 becomes 0. The window is then only
         // activated and not resized.
         if ((int)sz.Width == 0 || (int)sz.Height == 0)
         {
            Activate();
            return;
         }

         if (WindowReference is { } wr)
         {
            // The content size is centred within the screen's physical bounds, and the rectangle
            // is then scaled to the window's DPI before moving.
            var newXRect = wr.ScaleRectToDpi(Screen.PhysicalBounds.CenterWithin((IntSize)sz));
            wr.AppWindow.MoveAndResize(newXRect);
            wr.Ready();
            Activate();
         }
      }
      catch (Exception ex)
      {
         LoggerSource.Default.ExceptionCallerLog(ex, "Exception while attempting to size Overlay");
      }
   }
}
