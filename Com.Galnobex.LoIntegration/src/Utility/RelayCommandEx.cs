using Com.Galnobex.Common.Interfaces.Pattern;
using Com.Galnobex.Common.Pattern;
using System;
using System.Windows.Input;

namespace Com.Galnobex.LoIntegration.Utility
{
	/// <summary>
	/// An extended ICommand implementation, allowing for simple commanding from things like buttons and menu items.
	/// </summary>
	public class RelayCommandEx : IRelayCommandEx
	{
		readonly WeakAction _execute;
		readonly WeakFunc<bool> _canExecute;

		/// <summary>
		/// Constructor for the command.
		/// </summary>
		/// <param name="execute">The Action to perform on command invocation.</param>
		public RelayCommandEx(Action execute)
			: this(execute, null)
		{
		}

		/// <summary>
		/// Constructor for the command
		/// </summary>
		/// <param name="execute">The Action to call on command invocation.</param>
		/// <param name="canExecute">The Func to call to determine if the command is able to be executed because the command invocation mechanism might make certain queries of the state of the command. This is a Function and returns true or false.</param>
		public RelayCommandEx(Action execute, Func<bool> canExecute)
		{
			if (execute == null)
				throw new ArgumentNullException("execute");

			// Wrapped weakly, so a command alone does not keep the delegate's target alive.
			_execute = new WeakAction(execute);

			if (canExecute != null)
				_canExecute = new WeakFunc<bool>(canExecute);
		}

		/// <summary>
		/// Standard invocation hook.
		/// </summary>
		public event EventHandler CanExecuteChanged;

		/// <summary>
		/// Standard invocation testing.
		/// </summary>
		/// <param name="parameter">Not used - need to conform to ICommand but not used.</param>
		/// <returns>True if can execute, false if cannot.</returns>
		public bool CanExecute(object parameter)
		{
			if (_canExecute == null)
				return true;
			else
				return (_canExecute.IsStatic || _canExecute.IsAlive) && _canExecute.Execute();
		}

		/// <summary>
		/// Invokes the Command Action.
		/// </summary>
		/// <param name="parameter">Not used but required by ICommand interface.</param>
		public virtual void Execute(object parameter)
		{
			// There is no CanExecute check here; callers may execute regardless.
			_execute.Execute();
		}

		/// <summary>
		/// A flag to indicate if this command was supplied with a means of determining if it can execute or not.
		/// </summary>
		public bool HasCanExecute => _canExecute != null;
	}
}
