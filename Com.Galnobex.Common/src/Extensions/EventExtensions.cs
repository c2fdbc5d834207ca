using System;
using System.Diagnostics.CodeAnalysis;

namespace Com.Galnobex.Common.Extensions;

#pragma warning disable CS8618
public static class EventExtensions
{
    /// <summary>
    /// Try and fire an event - return false if there are no subscribers
    /// </summary>
    public static bool TryFire<T>(this EventHandler<T>? th, [AllowNull] object source, [AllowNull] T args) where T : EventArgs
    {
         // The null-forgiving operator passes a null args through to subscribers as is.
         th?.Invoke(source, args!);
         return th != null;
    }

    /// <summary>
    /// Fire an event with no args
    /// </summary>
    public static bool TryFire(this EventHandler? th, object? source, EventArgs? args = null)
    {
        // Null args are replaced by EventArgs.Empty so handlers always get a non-null value.
        th?.Invoke(source, args ?? EventArgs.Empty);
        return th != null;
    }
}
#pragma warning restore CS8618
