namespace Com.Galnobex.LoIntegration.Interfaces.Arguments
{
	/// <summary>
	/// The command line the program was started with: -u url -c callbackUrl [-f] [-t title].
	/// </summary>
	public interface IAppArguments
	{
		/// <summary>
		/// The page to load first (-u).
		/// </summary>
		string Url { get; }

		/// <summary>
		/// Where page loads, script callbacks and the close are reported (-c).
		/// </summary>
		string CallbackUrl { get; }

		/// <summary>
		/// The window's title (-t), or null.
		/// </summary>
		string WindowTitle { get; }

		/// <summary>
		/// Show the full user interface with its controls (-f) rather than the browser alone.
		/// </summary>
		bool IsFullUi { get; }
	}
}
