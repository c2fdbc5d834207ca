using System;
using Com.Galnobex.Common.Pattern;

namespace Com.Galnobex.LoIntegration.Extensions
{
	/// <summary>
	/// Calls that must not let an exception escape.
	/// </summary>
	public static class ActionExtensions
	{
		/// <summary>
		/// Run an action, catching what it throws.
		/// </summary>
		/// <param name="action">The action to run.</param>
		/// <param name="logException">Log a caught exception through <see cref="GenericLogger"/>.</param>
		/// <param name="rethrow">Throw a caught exception on to the caller once logged.</param>
		/// <returns>True if the action ran to its end.</returns>
		public static bool SafeCall(Action action, bool logException = true, bool rethrow = false)
		{
			try
			{
				action();
				return true;
			}
			catch (Exception x)
			{
				if (logException)
					GenericLogger.Logger.ExceptionCallerLog(x, "Exception in safe call");

				if (rethrow)
					throw;
			}

			return false;
		}
	}
}
