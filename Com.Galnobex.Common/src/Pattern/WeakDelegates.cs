using System.Reflection;

namespace Com.Galnobex.Common.Pattern;

/// <summary>
/// Holds a delegate without keeping its target alive. A static delegate is held as it is.
/// </summary>
/// <typeparam name="TDelegate">The delegate type.</typeparam>
public abstract class WeakDelegate<TDelegate> where TDelegate : Delegate
{
    private readonly TDelegate? _static;
    private readonly WeakReference? _target;
    private readonly MethodInfo _method;

    protected WeakDelegate(TDelegate action)
    {
        _method = action.Method;
        if (action.Target == null)
            _static = action;
        else
            _target = new WeakReference(action.Target);
    }

    /// <summary>True when the delegate has no target object.</summary>
    public bool IsStatic => _static != null;

    /// <summary>True while the target object has not been collected.</summary>
    public bool IsAlive => IsStatic || _target!.IsAlive;

    /// <summary>The delegate bound to its live target, or null once the target is collected.</summary>
    protected TDelegate? Resolve()
        => _static ?? (_target!.Target is { } target ? (TDelegate)_method.CreateDelegate(typeof(TDelegate), target) : null);
}

/// <summary>A weakly held <see cref="Action"/>.</summary>
public class WeakAction(Action action) : WeakDelegate<Action>(action)
{
    /// <summary>Runs the action if its target is alive.</summary>
    public void Execute() => Resolve()?.Invoke();
}

/// <summary>A weakly held <see cref="Action{T}"/>.</summary>
public class WeakAction<T>(Action<T> action) : WeakDelegate<Action<T>>(action)
{
    /// <summary>Runs the action if its target is alive.</summary>
    public void Execute(T parameter) => Resolve()?.Invoke(parameter);
}

/// <summary>A weakly held <see cref="Func{TResult}"/>.</summary>
public class WeakFunc<TResult>(Func<TResult> func) : WeakDelegate<Func<TResult>>(func)
{
    /// <summary>Runs the function if its target is alive, else gives the default value.</summary>
    public TResult Execute() => Resolve() is { } f ? f() : default!;
}

/// <summary>A weakly held <see cref="Func{T, TResult}"/>.</summary>
public class WeakFunc<T, TResult>(Func<T, TResult> func) : WeakDelegate<Func<T, TResult>>(func)
{
    /// <summary>Runs the function if its target is alive, else gives the default value.</summary>
    public TResult Execute(T parameter) => Resolve() is { } f ? f(parameter) : default!;
}
