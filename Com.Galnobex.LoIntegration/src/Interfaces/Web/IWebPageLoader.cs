using System;
using Com.Galnobex.LoIntegration.Args;

namespace Com.Galnobex.LoIntegration.Interfaces.Web
{
	/// <summary>
	/// Loads pages into a browser, reports their loads and runs scripts in them.
	/// </summary>
	public interface IWebPageLoader
	{
		void Load(string url);
		void InjectScript(string script);
		event EventHandler<UrlEventArgs> PageLoadComplete;
		event EventHandler<UrlEventArgs> ScriptCallback;
		event EventHandler CloseRequest;
	}
}
