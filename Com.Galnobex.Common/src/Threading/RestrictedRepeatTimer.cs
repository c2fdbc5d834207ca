using System;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

using Com.Galnobex.Common.Pattern;

using Timer = System.Timers.Timer;

namespace Com.Galnobex.Common.Threading;

/// <summary />
public sealed class RestrictedRepeatTimer : IDisposable
{
    /// <summary>
    /// 1 while a callback is running, 0 otherwise; guards against overlapping ticks.
    /// </summary>
    int _monitor;
    readonly Action _callback;
    readonly Func<Task> _taskCallback;

    Timer _timer;
    int _timeoutToApply;

    /// <summary />
    public RestrictedRepeatTimer(int msecsTimeout, Action callback, bool callImmediately = false)
        : this(msecsTimeout, callImmediately)
    {
        _callback = callback;
        // Started only after the callback is set, so the first tick never sees both callbacks
        // null.
        _timer?.Start();
    }

    /// <summary />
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
            // Fires almost at once with a 1 ms interval, then OnElapsed restores the real interval
            // on that first tick.
            _timeoutToApply = msecsTimeout;
            msecsTimeout = 1;
        }

        _timer = new Timer(msecsTimeout) { AutoReset = true };
        _timer.Elapsed += OnElapsed;
    }

    /// <summary />
    public bool IsEnabled
    {
        get => _timer?.Enabled ?? false;
        set
        {
            if (_timer != null)
            {
                _timer.Enabled = value;
            }
        }
    }

    /// <summary>
    /// async void: an exception from either callback is caught and logged here, so it neither ends
    /// the process nor leaves _monitor at 1.
    /// </summary>
    private async void OnElapsed(object sender, ElapsedEventArgs e)
    {
        //make sure only one thread is executing this code
        if (Interlocked.CompareExchange(ref _monitor, 1, 0) == 1)
            return; //another thread got here before this one, bail out of this location (we are done).

        // Applied once, on the first tick after an immediate start.
        if (_timeoutToApply > 0)
        {
            _timer?.Interval = _timeoutToApply;
            _timeoutToApply = 0;
        }

        try
        {
            if (_callback != null)
            {
                _callback();
            }
            else if (_taskCallback != null)
            {
                await _taskCallback();
            }
        }
        catch (Exception x)
        {
            GenericLogger.Logger.ExceptionCallerLog(x, "Exception in timer callback");
        }

        Interlocked.Exchange(ref _monitor, 0);
    }

    /// <summary />
    public void Dispose()
    {
        // Disposing stops further ticks, but a callback already running still finishes.
        _timer?.Dispose();
        _timer = null;
    }
}
