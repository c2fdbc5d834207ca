/*
 * Wraps access to the UI thread: Init takes the main window as an object, and Call variants run
 * work directly, with typed state, after a delay in milliseconds, or with a Task result. It also
 * creates DispatcherTimers and raises Ticker and OnShutdown events.
 */
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;

namespace Com.Galnobex.Common.Interfaces.Utility
{
    public interface IUiContext
    {
        void Init(object mainWindow);
        void Shutdown();
        void Call(Action act);
        void CallWithState<T>(Action<T> act, T state);
        void CallAfter(int msecs, Action act);
        Task<T> CallAsync<T>(Func<T> func);
        Task<DispatcherTimer> CreateTimerAsync(int msecTimeout, EventHandler<object> timerTick, bool startNow = true, bool callImmediately = false);
        void StartTickerTimer();

        event EventHandler OnShutdown;
        event EventHandler Ticker;

        bool IsUi { get; }
        object Compositor { get; }
    }
}
