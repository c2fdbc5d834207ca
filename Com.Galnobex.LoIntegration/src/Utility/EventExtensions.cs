using System;

namespace Com.Galnobex.LoIntegration.Utility
{
	/// <summary>
	/// Extensions to event objects, allowing for invocation of the events.
	/// </summary>
	public static class EventExtensions
	{
		/// <summary>
		/// Try to fire a generically-typed event.
		/// </summary>
		/// <typeparam name="T">The <see cref="EventArgs"/> generic type.</typeparam>
		/// <param name="th">The <see cref="EventHandler{TEventArgs}"/> instance.</param>
		/// <param name="source">The event source, e.g. 'this'.</param>
		/// <param name="args">The <see cref="EventArgs"/> to propagate.</param>
		public static bool TryFire<T>(this EventHandler<T> th, object source, T args) where T : EventArgs
		{
			// Reads the delegate passed in, so a handler removed after the call starts still runs.
			if (th != null)
				th(source, args);

			// Reports whether any handler was attached.
			return th != null;
		}

		/// <summary>
		/// Try to fire an event.
		/// </summary>
		/// <param name="th">The <see cref="EventHandler"/> instance.</param>
		/// <param name="source">The event source, e.g. 'this'.</param>
		/// <param name="args">The <see cref="EventArgs"/> to propagate.</param>
		public static bool TryFire(this EventHandler th, object source, EventArgs args = null)
		{
			if (th != null)
				th(source, args ?? EventArgs.Empty);

			return th != null;
		}
	}
}
