/*
 * Contract for the bindable logger behind the log viewer, exposing a display list with its enable
 * switch, count, filter text and threshold. It raises property and LogsChanged notifications, and
 * offers setup at a log root, text export, clearing and a test generator.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Com.Galnobex.Common.Interfaces.Pattern;
using Com.Galnobex.Common.Interfaces.Utility;
using Microsoft.UI.Xaml.Media;

namespace Com.Galnobex.Logging.Interfaces.Pattern
{
  public interface IGalnobexLogger : IGenericLogger, IScrollFunctions, INotifyPropertyChanged
  {
    bool DisplayLogsEnabled { get; set; }
    IReadOnlyList<IGalnobexLog> DisplayLogs { get; }
    string DisplayLogsCount { get; }
    string DisplayLogsFilter { get; set; }
    string CurrentDocumentId { get; set; }
    int DisplayLogThreshold { get; set; }
    string Version { get; }
    void Init ( string logRoot );
    void StartLogTester ();
    string GetLogsAsString ();
    void ClearDisplayLogs ();
    event EventHandler? LogsChanged;
    ICommand ClearLogsCommand { get; }
  }
}
