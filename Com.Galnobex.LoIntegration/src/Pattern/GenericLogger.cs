using Com.Galnobex.Common.Interfaces.Pattern;

namespace Com.Galnobex.LoIntegration.Pattern
{
	/// <summary>
	/// This will be the default global logger object.
	/// <see cref="Logger"/> holds a no-op logger prior to overriding with logger of choice.
	/// </summary>
	public static class GenericLogger
	{
		/// <summary>
		/// Property that holds the current logger for the application.
		/// </summary>
		public static IGenericLogger Logger { get; set; } = new NullLogger();
	}
}
