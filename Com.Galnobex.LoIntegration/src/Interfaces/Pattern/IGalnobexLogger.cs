using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Com.Galnobex.Common.Interfaces.Pattern;
using Com.Galnobex.Common.Interfaces.Utility;

namespace Com.Galnobex.LoIntegration.Interfaces.Pattern
{
	/// <summary>
	/// The program's logger: the generic log calls, plus the entries kept for display and their filter.
	/// </summary>
	public interface IGalnobexLogger : IGenericLogger, IScrollFunctions, INotifyPropertyChanged
	{
		bool DisplayLogsEnabled { get; set; }
		IReadOnlyList<IGalnobexLog> DisplayLogs { get; }
		string DisplayLogsCount { get; }
		/// <summary>
		/// Only entries whose level or message holds this text, in any case, are displayed.
		/// </summary>
		string DisplayLogsFilter { get; set; }
		string CurrentDocumentId { get; set; }
		int DisplayLogThreshold { get; set; }
		string Version { get; }
		void Init(string logRoot);
		void StartLogTester();
		string GetLogsAsString();
		void ClearDisplayLogs();
		event EventHandler LogsChanged;
		ICommand ClearLogsCommand { get; }
	}
}
