using System;
using Com.Galnobex.LoIntegration.Definitions;

namespace Com.Galnobex.LoIntegration.Args
{
	/// <summary>
	/// A page load or a script callback: the script's value, the page and its frames.
	/// </summary>
	public class UrlEventArgs : EventArgs
	{
		/// <param name="parameter">The value the script called back with, encoded; null for a load.</param>
		/// <param name="main">The page.</param>
		/// <param name="frames">The page's frames.</param>
		public UrlEventArgs(string parameter, WebBrowserPageDetails main, params WebBrowserPageDetails[] frames)
		{
			Parameter = parameter;
			Main = main;
			Frames = frames;
		}

		public string Parameter { get; }

		public WebBrowserPageDetails Main { get; }

		public WebBrowserPageDetails[] Frames { get; }
	}
}
