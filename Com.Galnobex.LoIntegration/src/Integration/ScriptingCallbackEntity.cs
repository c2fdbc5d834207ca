using System;
using System.Runtime.InteropServices;

namespace Com.Galnobex.LoIntegration.Integration
{
	/// <summary>
	/// The page's window.external: an injected script calls window.external.Callback(value) to
	/// report back and window.external.Close() to end the browser.
	/// </summary>
	[ComVisible(true)]
	public class ScriptingCallbackEntity
	{
		private readonly Action<string> _callback;
		private readonly Action _close;

		/// <param name="callback">Called with the script's value.</param>
		/// <param name="close">Called when the script asks to close.</param>
		public ScriptingCallbackEntity(Action<string> callback, Action close)
		{
			_callback = callback;
			_close = close;
		}

		public void Callback(string value) => _callback?.Invoke(value);

		public void Close() => _close?.Invoke();
	}
}
