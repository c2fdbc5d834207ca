using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Common.Interfaces.Utility;
using Com.Galnobex.Common.Pattern;
using System;
using System.Threading;

namespace Com.Galnobex.Common.Utility
{
	/// <summary>
	/// A reentrancy guard that will use a sempahore-type pattern to only allow logic to move forward when it thinks it can.
	/// </summary>
	public sealed class ReentrancyGuard : IReentrancyGuard
	{
		volatile int _guard;
		string _name;

		sealed class RgCleanup : IDisposable
		{
			ReentrancyGuard _rg;
			public RgCleanup(ReentrancyGuard rg)
			{
				_rg = rg;
			}

			public void Dispose()
			{
				// Releasing resets the guard to 0; disposing twice is harmless.
				Interlocked.Exchange(ref _rg._guard, 0);
			}
		}
		
		/// <summary>
		/// The constructor for a ReentrancyGuard.
		/// </summary>
		/// <param name="name">An option name for the guard which will be used in logging.</param>
		public ReentrancyGuard(string name = null)
		{
			_name = name;
		}

		/// <summary>
		/// Attempt to enter the guarded block.
		/// </summary>
		/// <returns>An <see cref="IDisposable"/> that represents a successful lock, null if unsucessful.</returns>
		public IDisposable Enter()
		{
			// Sets the guard to 1 only if it was 0 and returns the prior value; a prior 1 means
			// another holder is inside.
			int interlockedValue = Interlocked.CompareExchange(ref _guard, 1, 0);

			if (interlockedValue == 1)
			{
				if (_name.HasValue())
					GenericLogger.Logger.WarningCallerLog($"Enter attempt dismissed on guard: {_name}");
				// Callers must check for null; no IDisposable means they did not enter.
				return null;
			}
			else
				return new RgCleanup(this);
		}
	}
}
