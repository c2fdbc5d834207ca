using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Com.Galnobex.Common.Utility
{
	/// <summary>
	/// Makes an object one capable of firing off property change notifications, e.g. in an MVVM infrastructure.
	/// </summary>
	public class NotifiableBase : INotifyPropertyChanged
	{
		/// <summary>
		/// If the <paramref name="newValue"/> changes <paramref name="toChange"/> AND inform the port that they have changed. This is your code effeciency friend.
		/// </summary>
		/// <typeparam name="T">The 'hidden' type</typeparam>
		/// <param name="toChange">The item to change</param>
		/// <param name="newValue">The new value to assign (if different)</param>
		/// <param name="propertyName">The calling item's name (resolved automatically as you are not passing it in!). When using from something that implements INotify  on field level, put this call there.</param>
		/// <param name="additionalNames">Additional names to notify change</param>
		/// <returns>True if we needed to notify, false if no change occured</returns>
		public bool ChangeAndNotify<T>(ref T toChange, T newValue, [CallerMemberName] string propertyName = null, params string[] additionalNames)
			=> ChangeAndNotifyInternal(false, ref toChange, newValue, propertyName, additionalNames);

		/// <summary>
		/// If the <paramref name="newValue"/> changes <paramref name="toChange"/> AND inform the port that they have changed. This is your code effeciency friend.
		/// </summary>
		/// <typeparam name="T">The 'hidden' type</typeparam>
		/// <param name="toChange">The item to change</param>
		/// <param name="newValue">The new value to assign (if different)</param>
		/// <param name="action">Perform an Action after performing a change and notify</param>
		/// <param name="propertyName">The calling item's name (resolved automatically as you are not passing it in!). When using from something that implements INotify  on field level, put this call there.</param>
		/// <param name="additionalNames">Additional names to notify change</param>
		/// <returns>True if we needed to notify, false if no change occured</returns>
		public bool ChangeAndNotifyWithAction<T>(ref T toChange, T newValue, Action action, [CallerMemberName] string propertyName = null, params string[] additionalNames)
		{
			// Reference types are compared by reference here, so an equal but distinct string
			// still counts as a change.
			bool changeNotify = ChangeAndNotifyInternal(false, ref toChange, newValue, propertyName, additionalNames);
			// Runs unconditionally, whether or not the value changed.
			action.Invoke();

			return changeNotify;
		}
		
		/// <summary>
		/// Notify that a property change has out of band invoked upon you (and did not flow through a common setter which means ChangeAndNotify() would not be used).
		/// </summary>
		/// <param name="propertyName">Property name to notify on, resolved automatically from the caller.</param>
		/// <param name="additionalNames">Typically KeyType for indexed (or Item if the KeyType cannot be )</param>
		public void Notify([CallerMemberName]string propertyName = null, params string[] additionalNames)
		{
			// Raises the caller's name first, then each additional name in order.
			OnPropertyChanged(propertyName);
			NotifyExplicit(false, additionalNames);
		}

		/// <summary>
		/// Notify that a property change has out of band invoked upon you (and did not flow through a common setter which means ChangeAndNotify() would not be used). Version with explicit naming (for naming anonymously accessed items).
		/// </summary>
		/// <param name="propNames">Property name(s) to notify</param>
		/// <param name="crossThread">Not used.</param>
		public void NotifyExplicit(bool crossThread, params string[] propNames)
		{
			foreach (var pn in propNames)
				OnPropertyChanged(pn);
		}

		/// <summary>
		/// Notify that a property change has out of band invoked upon you (and did not flow through a common setter which means ChangeAndNotify() would not be used).
		/// </summary>
		public void NotifyAllChanged() => OnPropertyChanged(string.Empty);
		
		/// <summary>
		/// The event invoked when anything is changed.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// This will be invoked when a notify should occur and is invoked for you automatically when you use <see cref="ChangeAndNotify{T}"/>
		/// or you can call <see cref="Notify"/> manually for any out of band change. The <see cref="CallerMemberNameAttribute"/> will mean
		/// that you don't have to pass in the calling member name.
		/// </summary>
		/// <param name="propertyName">The name of the changed property.</param>
		protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

		private bool ChangeAndNotifyInternal<T>(bool crossThread, ref T toChange, T newValue, [CallerMemberName] string propertyName = null, params string[] additionalNames)
		{
			bool isNotEqual = false;

			// Reference types compare by identity, not Equals; e.g. two separate strings "a"
			// notify as a change. Value types use the default comparer.
			if (!typeof(T).IsValueType)
				isNotEqual = (object) toChange != (object) newValue;
			else
				isNotEqual = !EqualityComparer<T>.Default.Equals(toChange, newValue);

			if (isNotEqual)
			{
				// Assigned before notification so handlers read the new value.
				toChange = newValue;
				OnPropertyChanged(propertyName);

				foreach (var name in additionalNames)
					OnPropertyChanged(name);

				return true;
			}

			return false;
		}
	}
}
