using Com.Galnobex.LoIntegration.Interfaces.Pattern;

namespace Com.Galnobex.LoIntegration.Pattern
{
	/// <summary>
	/// The class that holds the default logger for the application.
	/// </summary>
	public static class LoggerSource
	{
		private static IGalnobexLogger _defaultLogger;

		/// <summary>
		/// Using <see cref="GalnobexLogger"/>, build the default logger on first use.
		/// </summary>
		public static IGalnobexLogger Default => _defaultLogger ?? (_defaultLogger = new GalnobexLogger());
	}
}
