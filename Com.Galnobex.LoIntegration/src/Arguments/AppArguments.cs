using Com.Galnobex.LoIntegration.Interfaces.Arguments;

namespace Com.Galnobex.LoIntegration.Arguments
{
	/// <summary>
	/// Reads the command line: -u url -c callbackUrl [-f] [-t title]. A switch missing its value,
	/// or one not known, is passed over.
	/// </summary>
	public class AppArguments : IAppArguments
	{
		/// <summary>
		/// Read the arguments as the process received them.
		/// </summary>
		/// <param name="args">The arguments, already split.</param>
		public AppArguments(string[] args)
		{
			for (int i = 0; i < args.Length; ++i)
			{
				// Each value switch takes the argument after it, so a value that starts with a
				// dash is still a value.
				bool hasValue = i + 1 < args.Length;

				switch (args[i])
				{
					case "-u" when hasValue:
						Url = args[++i];
						break;
					case "-c" when hasValue:
						CallbackUrl = args[++i];
						break;
					case "-t" when hasValue:
						WindowTitle = args[++i];
						break;
					case "-f":
						IsFullUi = true;
						break;
				}
			}
		}

		public string Url { get; }

		public string CallbackUrl { get; }

		public string WindowTitle { get; }

		public bool IsFullUi { get; }
	}
}
