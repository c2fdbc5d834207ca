namespace Com.Galnobex.LoIntegration.Definitions
{
	/// <summary>
	/// The level of a log entry; each level has its own colour.
	/// </summary>
	public enum LoggerLevel
	{
		Trace,
		Info,
		Warning,
		Error,
		Exception,
		Fatal,
		Custom1
	}
}
