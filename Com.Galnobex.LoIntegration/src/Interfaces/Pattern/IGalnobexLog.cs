using System;
using System.Windows.Media;

namespace Com.Galnobex.LoIntegration.Interfaces.Pattern
{
	/// <summary>
	/// One log entry as shown in a viewer row; LevelBrush fills the level stripe.
	/// </summary>
	public interface IGalnobexLog
	{
		DateTime Time { get; }
		string TimeString { get; }
		int ThreadId { get; }
		string Level { get; }
		Color LevelColor { get; }
		Brush LevelBrush { get; }
		string Message { get; }
	}
}
