/*
 * Code-behind for a log viewer that binds itself to the shared LoggerSource.Default logger,
 * scrolls to the newest entry on a button click and copies a double-tapped entry's message to the
 * clipboard.
 */
using System.Linq;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Logging.Definitions;
using Com.Galnobex.Logging.Interfaces.Pattern;
using Com.Galnobex.Logging.Pattern;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;

namespace Com.Galnobex.Logging.Controls
{
  public sealed partial class LoggerControl
  {
    public LoggerControl()
    {
      InitializeComponent ();
      ViewModel = LoggerSource.Default;
      DataContext = ViewModel;
    }

    public IGalnobexLogger ViewModel { get; set; }

    private void ButtonBase_OnClick ( object sender , RoutedEventArgs e )
    {
      // A null or empty DisplayLogs yields null here, so nothing is scrolled.
      var lastLog = ViewModel.DisplayLogs?.LastOrDefault ();
      if ( lastLog != null )
        _itemsControl.ScrollIntoView ( lastLog );
    }

    private void Grid_OnDoubleTapped ( object sender , DoubleTappedRoutedEventArgs e )
    {
      if ( e.OriginalSource is not FrameworkElement f )
        return;

      if ( f.DataContext is not IGalnobexLog log )
        return;
      
      log.Message.SendToClipboard ();
    }
  }
}
