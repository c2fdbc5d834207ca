using System;

namespace Com.Galnobex.Common.Utility
{
	/// <summary>
	/// Make a "resettable" timer that will do something after a block of 'activity' that doesn't continually
	/// reset the timer when we are trying to action something after a break in that activity.
	/// </summary>
	public sealed class ResettableExec : ResettableExecWithState<int>
	{
		private int _count;

		/// <summary>
		/// Passing true runs the action on a DispatcherTimer of the creating thread.
		/// </summary>
		private ResettableExec(int msecTimeout, bool useDispatcher) : base(msecTimeout, useDispatcher)
		{}

		/// <summary>
		/// Create a resettable exec timer for the main thread, side stepping the dispatcher.
		/// </summary>
		/// <param name="msecTimeout">The number of milliseconds to wait until firing the 'timer'.</param>
		/// <returns>An instance of <see cref="ResettableExec"/>.</returns>
		public static ResettableExec Create(int msecTimeout)
		{
			return new ResettableExec(msecTimeout, false);
		}
		
		/// <summary>
		/// Create a resettable exec timer for the dispatcher thread.
		/// </summary>
		/// <param name="msecTimeout">The number of milliseconds to wait until firing the 'timer'; 0 fires on the dispatcher's next pass.</param>
		/// <returns>An instance of <see cref="ResettableExec"/>.</returns>
		public static ResettableExec CreateForDispatcher(int msecTimeout = 0)
		{
			return new ResettableExec(msecTimeout, true);
		}

		/// <summary>
		/// Trigger the timer to have 'reset' activity (and implicit wait), or to execute the action if appropriate.
		/// </summary>
		/// <param name="action">The <see cref="Action"/> to call when the timer expires.</param>
		public void Trigger(Action action)
		{
			Action<int> stateAction = i =>
			{
				action();
			};

			// Keeps the state nonzero and different each call; on overflow wrapping to a repeated
			// value only matters if it equals the previous state.
			++_count;
			Trigger(stateAction, _count);
		}
		
		/// <summary>
		/// Trigger the timer where the action has a return value that is discarded.
		/// </summary>
		/// <param name="action">The function to call when the timer expires.</param>
		/// <typeparam name="T">The discarded return type of <paramref name="action"/>.</typeparam>
		public void Trigger<T>(Func<T> action)
		{
			Action<int> stateAction = i =>
			{
				action();
			};

			++_count;
			Trigger(stateAction, _count);
		}
	}
}
