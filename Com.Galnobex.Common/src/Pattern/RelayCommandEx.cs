using Com.Galnobex.Common.Interfaces.Pattern;
using System.Windows.Input;

namespace Com.Galnobex.Common.Pattern;

/// <summary>
/// Implements the <see cref="ICommand"/> interface,
/// and is generic with a conversion function to return another return type.
/// </summary>
/// <typeparam name="T">Command parameter type.</typeparam>
/// <typeparam name="TR">Command return value type.</typeparam>
public class RelayCommandFunc<T, TR> : IRelayCommandEx
{
    /// <summary>
    /// The delegates are held weakly, so a command does not keep the target of an instance delegate
    /// alive. Once that target is collected, the command silently does nothing.
    /// </summary>
    private readonly WeakFunc<T, TR>? _execute;
    private readonly WeakFunc<TR>? _executeAlt;
    private readonly WeakFunc<T, bool>? _canExecute;

    /// <summary>
    /// Initializes a new instance of the RelayCommand class that
    ///             will always execute.
    /// </summary>
    /// <param name="execute">Delegate to execute when Execute is called on the command.</param>
    public RelayCommandFunc(Func<T, TR> execute) : this(execute, null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the RelayCommandEx class.
    /// </summary>
    /// <param name="execute">Delegate to execute when Execute is called on the command. This can be set to null to be ignored.</param>
    /// <param name="canExecute">ExecuteEx is only called when this Func return true or if this is null.</param>
    public RelayCommandFunc(Func<T, TR> execute, Func<T, bool>? canExecute)
    {
        if (execute == null)
            throw new ArgumentNullException(nameof(execute));

        _execute = new WeakFunc<T, TR>(execute);
        if (canExecute != null)
            _canExecute = new WeakFunc<T, bool>(canExecute);
    }

    /// <summary>
    /// Initializes a new instance of the RelayCommand class.
    /// </summary>
    /// <param name="execute">Delegate to execute when Execute is called on the command. This can be set to null to be ignored.</param>
    /// <param name="canExecute">ExecuteEx is only called when this Func return true or if this is null.</param>
    public RelayCommandFunc(Func<TR> execute, Func<T, bool>? canExecute)
    {
        if (execute == null)
            throw new ArgumentNullException(nameof(execute));

        _executeAlt = new WeakFunc<TR>(execute);
        if (canExecute != null)
            _canExecute = new WeakFunc<T, bool>(canExecute);
    }

    /// <summary>
    /// Occurs when changes occur that affect whether or not the command should execute.
    /// </summary>
    public event EventHandler? CanExecuteChanged;

    /// <summary>
    /// Determines whether this command can execute in its current state.
    /// </summary>
    /// <param name="parameter">
    /// Data used by the command. If the command does not require data to be passed,
    /// this object can be set to null.
    /// </param>
    /// <returns>
    /// True if this command can be executed; otherwise, false.
    /// </returns>
    public bool CanExecute(object? parameter)
    {
        if (_canExecute == null) return true;
        // When the target of the can-execute delegate has been collected, the command reports it
        // cannot execute instead of throwing.
        if (_canExecute.IsStatic == false && _canExecute.IsAlive == false) return false;
        // A null parameter for a value-type T is passed as default(T), since casting null to a
        // value type would throw.
        if (parameter == null && typeof(T).IsValueType)
            return _canExecute.Execute(default);
        // A parameter of the wrong type makes CanExecute return false rather than throw.
        return parameter == null || parameter is T ? _canExecute.Execute((T)parameter!) : false;
    }

    /// <summary>
    /// Executes this command and passes the given parameter to the command
    /// if it is NOT null AND differs by TYPE from the one the command was first executed with.
    /// </summary>
    /// <param name="parameter">
    /// Data used by the command. If the command does not require data to be passed,
    /// this object can be set to null.
    /// </param>
    public virtual void Execute(object? parameter)
    {
        // The parameterless form ignores both the parameter and CanExecute, and its result is
        // discarded.
        if (_executeAlt != null)
        {
            _executeAlt.Execute();
            return;
        }

        var converted = parameter;
        // IConvertible values are converted first, for example the string "5" to int 5 for binding
        // parameters. A failed conversion throws from Convert.ChangeType.
        if (parameter != null && parameter.GetType() != typeof(T)
                              && parameter is IConvertible)
            converted = Convert.ChangeType(parameter, typeof(T), null);

        // CanExecute is checked against the converted value, so the predicate sees the same value
        // that execute receives.
        if (CanExecute(converted) && _execute != null &&
            (_execute.IsStatic || _execute.IsAlive))
        {
            if (converted == null)
            {
                if (typeof(T).IsValueType)
                    _execute.Execute(default);
                else
                    _execute.Execute((T)converted!);
            }
            else _execute.Execute((T)converted);
        }
    }

    /// <summary>
    /// True if this command has something to check whether execution can happen or not.
    /// </summary>
    public bool HasCanExecute => _canExecute is not null;
}

/// <summary>
/// Implements the <see cref="ICommand"/> interface which can be used as a command
/// that has no conversion to a given return type.
/// </summary>
/// <typeparam name="T">Command parameter type.</typeparam>
public class RelayCommandEx<T> : IRelayCommandEx
{
    private readonly WeakAction<T>? _execute;
    private readonly WeakFunc<T, bool>? _canExecute;

    /// <summary>
    /// Initializes a new instance of the RelayCommandEx class that
    ///             will always execute.
    /// </summary>
    /// <param name="execute">Delegate to execute when Execute is called on the command.</param>
    public RelayCommandEx(Action<T> execute) : this(execute, null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the RelayCommandEx class.
    /// </summary>
    /// <param name="execute">Delegate to execute when Execute is called on the command.</param>
    /// <param name="canExecute">Execute is only called when this Func return true or if this is null.</param>
    public RelayCommandEx(Action<T> execute, Func<T, bool>? canExecute)
    {
        if (execute == null)
            throw new ArgumentNullException(nameof(execute));

        _execute = new WeakAction<T>(execute);
        if (canExecute != null)
            _canExecute = new WeakFunc<T, bool>(canExecute);
    }

    /// <summary>
    /// Occurs when changes occur that affect whether or not the command should execute.
    /// </summary>
    public event EventHandler? CanExecuteChanged;

    /// <summary>
    /// Determines whether this command can execute in its current state.
    /// </summary>
    /// <param name="parameter">
    /// Data used by the command. If the command does not require data to be passed,
    /// this object can be set to null.
    /// </param>
    /// <returns>
    /// True if this command can be executed; otherwise, false.
    /// </returns>
    public bool CanExecute(object? parameter)
    {
        if (_canExecute == null) return true;
        // When the target of the predicate has been collected, the command reports it cannot
        // execute.
        if (_canExecute.IsStatic == false && _canExecute.IsAlive == false) return false;
        if (parameter == null && typeof(T).IsValueType)
            return _canExecute.Execute(default);
        // Null for a reference-type T is passed through, while an unrelated type yields false.
        return parameter == null || parameter is T ? _canExecute.Execute((T)parameter!) : false;
    }

    /// <summary>
    /// Executes this command and passes the given parameter to the command
    /// if it is NOT null AND differs by TYPE from the one the command was first executed with.
    /// </summary>
    /// <param name="parameter">
    /// Data used by the command. If the command does not require data to be passed,
    /// this object can be set to null.
    /// </param>
    public virtual void Execute(object? parameter)
    {
        var converted = parameter;
        // Conversion only runs when the runtime type differs from T. Subclasses of T also get here
        // and are converted only if they are IConvertible.
        if (parameter != null && parameter.GetType() != typeof(T)
                              && parameter is IConvertible)
            converted = Convert.ChangeType(parameter, typeof(T), null);

        // A dead non-static delegate target makes Execute a silent no-op.
        if (CanExecute(converted) && _execute != null &&
            (_execute.IsStatic || _execute.IsAlive))
        {
            if (converted == null)
            {
                if (typeof(T).IsValueType)
                    _execute.Execute(default);
                else
                    _execute.Execute((T)converted!);
            }
            else _execute.Execute((T)converted);
        }
    }

    /// <summary>
    /// True if this command has something to check whether execution can happen or not.
    /// </summary>
    public bool HasCanExecute => _canExecute is not null;
}
