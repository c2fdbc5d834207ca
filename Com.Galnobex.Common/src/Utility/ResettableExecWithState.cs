using Com.Galnobex.Common.Pattern;
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.UI.Xaml;

namespace Com.Galnobex.Common.Utility
{
	/// <summary>
	/// Make a "resettable" timer that will do something after a block of 'activity' that doesn't continually
	/// reset the timer when we are trying to action something after a break in that activity. This version
	/// emits the 'state' to the action invocation as the state of the resettable timer. This is useful to trigger it
	/// from different sources so you can guide the action (as the state).
	/// </summary>
	public class ResettableExecWithState<T> : IDisposable
	{
		private DispatcherTimer _timer;
		private System.Timers.Timer _systemTimer;
		private readonly int _timeout;
		private Action<T> _action;
		private T _lastState;
		private int _attemptedTripCount;
		private bool _disposed;

		/// <summary>
		/// For internal usage, create instances through <see cref="Create"/> and <see cref="CreateForDispatcher"/>.
		/// </summary>
		/// <param name="msecTimeout">The number of milliseconds between timer ticks.</param>
		/// <param name="useDispatcher">Whether to use a dispatcher or not.</param>
		protected ResettableExecWithState(int msecTimeout, bool useDispatcher)
		{
			if (useDispatcher)
			{
				// The DispatcherTimer belongs to the creating (UI) thread, so the action runs there.
				_timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(msecTimeout) };
				_timer.Tick += TimerTick;
			}
			
			_timeout = msecTimeout;
		}

		/// <summary>
		/// Create a resettable exec timer for the main thread, side stepping the dispatcher.
		/// </summary>
		/// <param name="msecTimeout">The number of milliseconds to wait until firing the 'timer'.</param>
		/// <returns>An instance of <see cref="ResettableExecWithState{T}"/>.</returns>
		public static ResettableExecWithState<T> Create(int msecTimeout)
		{
			return new ResettableExecWithState<T>(msecTimeout, false);
		}
		
		/// <summary>
		/// Create a resettable exec timer for the dispatcher thread.
		/// </summary>
		/// <param name="msecTimeout">The number of milliseconds to wait until firing the 'timer'.</param>
		/// <returns>An instance of <see cref="ResettableExecWithState{T}"/>.</returns>
		public static ResettableExecWithState<T> CreateForDispatcher(int msecTimeout)
		{
			return new ResettableExecWithState<T>(msecTimeout, true);
		}

		/// <summary>
		/// Trigger the timer to have 'reset' activity (and implicit wait), or to execute the action if appropriate.
		/// </summary>
		/// <param name="action">The <see cref="Action"/> to call when the timer expires.</param>
		/// <param name="state">The state that will distinguish the cause of the action (as the state) - needed as multiple parties can invoke the ResettableExec and we need to know the caller/source</param>
		public void Trigger(Action<T> action, T state)
		{
			// Without a dispatcher timer, a zero timeout makes every trigger a no-op.
			if (_timeout == 0 && _timer == null)
				return;
			
			// The latest action replaces any earlier one; only it runs when the timer elapses.
			_action = action;
			// Equal consecutive states neither stop nor restart the timer, so a repeat does not
			// extend the wait.
			bool stateChanged = !EqualityComparer<T>.Default.Equals(state, _lastState);
			bool dispatchTimer = _timer != null;
			Interlocked.Increment(ref _attemptedTripCount);

			// 'Ding' the timer off whilst the state has changed for a reset effect
			if (stateChanged)
			{
				// Ding the dispatcher timer
				if (dispatchTimer)
					_timer?.Stop();
				else
					KillTimer();
			}

			_lastState = state;
			
			// The whole idea was to give a little pause until all the state/evaluation silliness was done...
			if (stateChanged && state != null)
			{
				// Fire it back up - it was killed on each...
				if (dispatchTimer)
					_timer?.Start();
				else
					RecreateTimer();
			}
		}
		
		/// <summary>
		/// Resets the internal count of how many times <see cref="Trigger"/> was called.
		///	This will reset automatically upon release of the 'hold' and there is no need to call this. However, perhaps a known reset event is desired.
		/// </summary>
		public void ResetTripCount()
		{
			Interlocked.Exchange(ref _attemptedTripCount, 0);
		}

		/// <summary>
		/// Provides a count of the recent activity to call <see cref="Trigger"/>.
		/// </summary>
		public int TripCount => _attemptedTripCount;
		
		
		protected virtual void Dispose(bool disposing)
		{
			// Only the first explicit dispose releases timers.
			if (_disposed || !disposing)
				return;

			_disposed = true;
			_timer?.Stop();
			_timer = null;
			_systemTimer?.Dispose();
			_systemTimer = null;
		}

		/// <summary>
		/// IDisposable
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void TimerTick(object sender, object e)
		{
			Interlocked.Exchange(ref _attemptedTripCount, 0);
			// The action runs on a thread-pool thread from System.Timers, not the UI thread.
			if (_action != null && _lastState != null)
				_action(_lastState);

			_timer?.Stop();
		}
		
		private void SystemTimerOnElapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			Interlocked.Exchange(ref _attemptedTripCount, 0);
			// One-shot timer (AutoReset false): released before the action so a trigger inside the
			// action starts a fresh timer.
			KillTimer();
			if (_action != null && _lastState != null)
				_action(_lastState);
		}

		private void RecreateTimer()
		{
			KillTimer();
			// Each restart builds a new timer, so the wait is measured from the last state change.
			_systemTimer = new System.Timers.Timer(_timeout) {AutoReset = false};
			_systemTimer.Elapsed += SystemTimerOnElapsed;
			_systemTimer.Start();
		}

		private void KillTimer()
		{
			if (_systemTimer != null)
			{
				_systemTimer.Elapsed -= SystemTimerOnElapsed;
				_systemTimer.Dispose();
				_systemTimer = null;
			}
		}
	}
}
