using Com.Galnobex.LoIntegration.Pattern;
using System;
using System.Threading;
using System.Timers;
using System.Threading.Tasks;

namespace Com.Galnobex.LoIntegration.Threading
{
	/// <summary>
	/// A re-entrant-wrapped <see cref="System.Timers.Timer"/> that will not allow subsequent ticks to evaluate until the first has exited.
	/// </summary>
	public sealed class RestrictedRepeatTimer : IDisposable
	{
		System.Timers.Timer _timer;
		int _monitor;
		readonly Action _callback;
		readonly Func<Task> _taskCallback;
		/// <summary>
		/// Holds the real interval while the first tick is brought forward; zero means no change
		/// pending.
		/// </summary>
		int _timeoutToApply;
		
		/// <summary>
		/// Constructor for the restricted timer.
		/// </summary>
		/// <param name="msecsTimeout">The timer timeout to use.</param>
		/// <param name="callback">The action to call when the tick event occurs.</param>
		/// <param name="callImmediately">Call the function immediately if checked and then go back to standard timing following the first tick.</param>
		public RestrictedRepeatTimer(int msecsTimeout, Action callback, bool callImmediately = false)
			: this(msecsTimeout, callImmediately)
		{
			_callback = callback;
			_timer?.Start();
		}

		/// <summary>
		/// Constructor for the restricted timer.
		/// </summary>
		/// <param name="msecsTimeout">The timer timeout to use.</param>
		/// <param name="callback">The <see cref="Task"/> to call when the tick event occurs.</param>
		/// <param name="callImmediately">Call the function immediately if checked and then go back to standard timing following the first tick.</param>
		public RestrictedRepeatTimer(int msecsTimeout, Func<Task> callback, bool callImmediately = false)
			: this(msecsTimeout, callImmediately)
		{
			_taskCallback = callback;
			_timer?.Start();
		}
		
		private RestrictedRepeatTimer(int msecsTimeout, bool callImmediately)
		{
			if (callImmediately)
			{
				_timeoutToApply = msecsTimeout;
				// With callImmediately, the first tick comes after 1 ms, then OnElapsed switches
				// to the real interval.
				msecsTimeout = 1;
			}
			_timer = new System.Timers.Timer(msecsTimeout) { AutoReset = true };
			_timer.Elapsed += OnElapsed;
		}

		private async void OnElapsed(object sender, ElapsedEventArgs e)
		{
			// Ticks arriving while a callback is still running are dropped, not queued.
			int interlockedValue = Interlocked.CompareExchange(ref _monitor, 1, 0);

			if (interlockedValue == 1)
				return;

			if (_timeoutToApply > 0)
			{
				_timer?.Interval = _timeoutToApply;
				_timeoutToApply = 0;
			}

			// The synchronous callback wins when set; only one of the two is ever assigned by the
			// public constructors.
			try
			{
				if (_callback != null)
					_callback();
				else if (_taskCallback != null)
					await _taskCallback();
			}
			catch (Exception x)
			{
				// Caught so that later ticks still run and async void does not rethrow it on the pool.
				GenericLogger.Logger.ExceptionCallerLog(x, "Exception in timer callback");
			}

			Interlocked.Exchange(ref _monitor, 0);
		}

		/// <summary>
		/// Dispose the timer when done with it.
		/// </summary>
		public void Dispose()
		{
			// Disposing stops further ticks but does not wait for a running callback.
			_timer?.Dispose();
			_timer = null;
		}
	}
}
