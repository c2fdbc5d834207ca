using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Common.Interfaces.Utility;

using Microsoft.UI.Xaml;

using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Com.Galnobex.Common.Utility;

/// <summary>
/// The <see cref="IUiContext"/> implementation
/// </summary>
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "Hard to test due to UI elements")]
public sealed class UiContext : IUiContext
{
    /// <summary>
    /// Created eagerly when the type loads; the public constructor still allows extra instances,
    /// each with its own UI context and timers.
    /// </summary>
    private static readonly UiContext Inst = new UiContext();

    /// <summary>
    /// Gets the singleton instance of the context
    /// </summary>
    public static IUiContext Instance => UiContext.Inst;

    /// <summary>
    /// Holds one-shot CallAfter timers by id so they stay referenced until they fire; written from
    /// a continuation thread and read on the UI thread, hence the concurrent map.
    /// </summary>
    private readonly ConcurrentDictionary<string, DispatcherTimer> _callTimers = new ConcurrentDictionary<string, DispatcherTimer>();

    /// <summary>
    /// Stays null until Init runs; while null, every Call variant runs the work directly on the
    /// caller's thread.
    /// </summary>
    private SynchronizationContext _ui;
    private Window _mainWindow;

    /// <summary/>
    public UiContext()
    {
    }

    /// <summary>
    /// Event fired when the UI context is shutdown
    /// </summary>
    public event EventHandler OnShutdown;

    /// <summary>
    /// Event fired every second
    /// </summary>
    public event EventHandler Ticker;

    /// <summary>
    /// Signals that shutting down code should be executed (e.g. on the main window being closed)
    /// </summary>
    public void Shutdown()
    {
        // Handlers run synchronously on the calling thread, which after Init is the thread raising
        // Window.Closed.
        OnShutdown?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Indicates whether the current thread is running on the UI thread or not
    /// </summary>
    public bool IsUi => SynchronizationContext.Current == _ui;

    /// <summary>
    /// Calls the action on the UI context (directly when there is none)
    /// </summary>
    /// <param name="act"></param>
    public void Call(Action act)
    {
        // No UI context captured yet, so there is nowhere to post to.
        if (_ui == null)
        {
            act();
            return;
        }

        // Running inline on the UI thread avoids a round trip and keeps the call synchronous for
        // the caller.
        if (IsUi)
        {
            act();
        }
        else
        {
            // Post is fire-and-forget: the caller returns before the action runs, and an exception
            // surfaces on the UI thread rather than here.
            _ui.Post((_) =>
            {
                act();
            }, null);
        }
    }

    /// <summary>
    /// Calls the action on the UI context after the given delay
    /// </summary>
    public void CallAfter(int msecs, Action act)
    {
        // A fresh id per call, so concurrent delays never share or overwrite a timer entry.
        var timerId = Guid.NewGuid().ToString();
        CreateTimerAsync(msecs, (_, _) =>
        {
            // The entry is added by the continuation below, which runs synchronously once the timer
            // is created (on the UI thread, or at once on the caller's), so before the first tick;
            // a missing entry stops the debugger but the action still runs.
            _callTimers.TryRemove(timerId, out var timer);
            if (timer == null)
            {
                Debugger.Break();
            }

            // Stopping makes this one-shot; otherwise the DispatcherTimer would repeat every
            // msecs.
            timer?.Stop();
            act();
        })
            .ContinueWith((t) =>
            {
                // Reading Result blocks no one here since the continuation only runs once the task
                // has finished.
                _callTimers.TryAdd(timerId, t.Result);
            }, TaskContinuationOptions.ExecuteSynchronously);
    }

    /// <summary>
    /// Calls the function on the UI context (directly when there is none)
    /// </summary>
    public Task<T> CallAsync<T>(Func<T> func)
    {
        // Without a UI context the function runs synchronously on the caller's thread and its
        // result is wrapped in a completed task.
        if (_ui == null)
        {
            // Default implementation
            return Task<T>.FromResult(func());
        }

        if (IsUi)
        {
            return Task<T>.FromResult(func());
        }
        else
        {
            // Bridges the posted callback back to the awaiting caller; the task completes only
            // when the UI thread has run func.
            var tcs = new TaskCompletionSource<T>();
            _ui.Post((_) =>
            {
                try
                {
                    var result = func();
                    tcs.SetResult(result);
                }
                catch (Exception ex)
                {
                    // A throwing func faults the returned task rather than leaving it pending.
                    tcs.SetException(ex);
                }
            }, null);
            return tcs.Task;
        }
    }

    /// <summary>
    /// Calls the action with its state on the UI context (directly when there is none)
    /// </summary>
    public void CallWithState<T>(Action<T> act, T state)
    {
        // Same dispatch rules as Call; passing state explicitly lets callers avoid capturing it in
        // a closure.
        if (_ui == null)
        {
            act(state);
            return;
        }

        if (IsUi)
        {
            act(state);
        }
        else
        {
            _ui.Post((_) =>
            {
                act(state);
            }, null);
        }
    }

    /// <summary>
    /// Start the 1 sec ticker
    /// </summary>
    public void StartTickerTimer()
    {
        // Each call creates another timer, so calling this twice doubles the Ticker rate.
        CreateTimerAsync(1000, (_, _) =>
        {
            Ticker.TryFire(this, null);
        });
    }

    /// <summary>
    /// Gets the compositor to use for visual effects
    /// </summary>
    public object Compositor => _mainWindow?.Compositor;

    /// <summary>
    /// Init worker for XAML compositor etc
    /// </summary>
    /// <param name="mainWindow"></param>
    public void Init(object mainWindow)
    {
        // Any object that is not a Window leaves _mainWindow null, so Compositor returns null and
        // no Closed hook is attached.
        _mainWindow = mainWindow as Window;
        if (_mainWindow != null)
        {
            _mainWindow.Closed += (s, a) =>
            {
                Shutdown();
            };
        }

        // Must be called on the UI thread; whatever context is current here becomes the one all
        // later calls post to.
        _ui = SynchronizationContext.Current;
    }

    /// <summary>
    /// Creates a simple timer with a tick event
    /// </summary>
    /// <param name="msecTimeout"></param>
    /// <param name="timerTick"></param>
    /// <param name="startNow">Should the timer start rigth away</param>
    /// <param name="callImmediately">Call timer event immediately (when created)</param>
    /// <returns>A timer (that can be stopped / restarted etc.)</returns>
    public Task<DispatcherTimer> CreateTimerAsync(int msecTimeout, EventHandler<object> timerTick, bool startNow = true, bool callImmediately = false)
    {
        // Routed through CallAsync because a DispatcherTimer must be created on the thread owning
        // the dispatcher.
        return CallAsync(() =>
        {
            var timer = new DispatcherTimer()
            {
                Interval = TimeSpan.FromMilliseconds(msecTimeout)
            };
            // The immediate call happens before Tick is attached, so the handler runs once now and
            // then again only at each interval.
            if (callImmediately)
            {
                timerTick(timer, timer);
            }

            timer.Tick += timerTick;

            if (startNow)
            {
                timer.Start();
            }

            return timer;
        });
    }
}
