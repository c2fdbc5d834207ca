/*
 * Builds a DispatcherTimer with the given interval and tick handler inside the UI context, then
 * hands it to a callback.
 */
using System.Diagnostics.CodeAnalysis;
using Com.Galnobex.Common.Interfaces.Utility;
using Microsoft.UI.Xaml;

namespace Com.Galnobex.Common.Extensions
{
    [ExcludeFromCodeCoverage(Justification = "UI related")]
    public static class UiContextExtensions
    {
        public static void SafeCreateTimer(this IUiContext self, int msecTimeout, EventHandler<object> timerTick, Action<DispatcherTimer> onCreate)
        {
            // Construction happens inside the action given to Call, so onCreate runs whenever Call
            // invokes it.
            self.Call(() =>
            {
                DispatcherTimer t = new()
                {
                    Interval = TimeSpan.FromMilliseconds(msecTimeout)
                };
                t.Tick += timerTick;
                // The timer is not started here; onCreate must call Start for Tick to fire.
                onCreate(t);
            });
        }
    }
}
