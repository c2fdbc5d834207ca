using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Com.Galnobex.Common.Threading;

/// <summary>
/// Various timer helper methods 
/// </summary>
public static class TimerHelpers
{
    /// <summary>
    /// Static and shared by all threads, hence the concurrent map; CallAfter entries are removed
    /// and disposed on firing.
    /// </summary>
    static readonly ConcurrentDictionary<string, IDisposable> SingleCallTimers = new();

    /// <summary>
    /// Helper method to make it easier to work with timers 
    /// </summary>
    /// <param name="timeoutMSecs">Timeout, in milliseconds</param>
    /// <param name="action">Action callback for each time slice</param>
    /// <param name="callNow">true if 'action' should be called immediately, in a separate thread</param>
    /// <returns>A IDisposable to allow you terminate the timer by disposing it</returns>
    public static IDisposable CreateRepeatTimer(int timeoutMSecs, Action action, bool callNow = false)
    {
        // Elapsed runs on thread-pool threads and is not serialised, so a slow action can overlap
        // with the next tick.
        var t = new Timer(timeoutMSecs) { AutoReset = true };
        t.Elapsed += (sender, args) => action();
        t.Start();
        // The immediate call is skipped for intervals of 50 ms or less, since the first tick comes
        // almost at once anyway.
        if (callNow && timeoutMSecs > 50)
        {
            // Runs in parallel with the timer, so it can overlap the first tick.
            ThreadPool.QueueUserWorkItem((s) => action()); //call in thread pool
        }

        return t;
    }

    /// <summary>
    /// Help method to invoke an action after a delay
    /// </summary>
    /// <param name="timeoutMSecs">Timeout in milliseonds</param>
    /// <param name="action">Action to invoke</param>
    public static void CallAfter(int timeoutMSecs, Action action)
    {
        //destroyed on timeout
        var t = new Timer(timeoutMSecs) { AutoReset = false };
        var timerId = Guid.NewGuid().ToString();
        // Keeps a reference to the timer so it is not collected before firing.
        TimerHelpers.SingleCallTimers[timerId] = t;
        t.Elapsed += (_, _) =>
        {
            // Dispose runs before the action, so an exception in the action still leaves the timer
            // disposed.
            TimerHelpers.SingleCallTimers.TryRemove(timerId, out var timer);
            timer?.Dispose();
            action();
        };
        t.Start();
    }
}
