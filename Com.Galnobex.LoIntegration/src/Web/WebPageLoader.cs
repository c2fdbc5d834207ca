using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Com.Galnobex.LoIntegration.Args;
using Com.Galnobex.LoIntegration.Definitions;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.LoIntegration.Extensions;
using Com.Galnobex.LoIntegration.Integration;
using Com.Galnobex.LoIntegration.Interfaces.Pattern;
using Com.Galnobex.LoIntegration.Interfaces.Web;
using Com.Galnobex.Common.Utility;
using mshtml;

namespace Com.Galnobex.LoIntegration.Web
{
	/// <summary>
	/// Loader of web pages that also can interact with them.
	/// </summary>
	public class WebPageLoader : NotifiableBase, IWebPageLoader
	{
		private readonly WebBrowser _browser;
		private string _currentHtml;
		private UrlEventArgs _lastArgs;
		private readonly IGalnobexLogger _logger;
		
		/// <summary>
		/// Captures the name after "function " when "()" follows it; for
		/// "function testFunction() {" the match is "testFunction". A function declared with
		/// parameters matches nothing.
		/// </summary>
		private static readonly Regex ExtractFnNameRegex = new Regex(@"(?<=function )[^(]+(?=\(\))");


		/// <summary>
		/// Create a web loader and interaction handler.
		/// </summary>
		/// <param name="browserControl">The browser control to use.</param>
		/// <param name="logger">The logging object for any errors.</param>
		public WebPageLoader(WebBrowser browserControl, IGalnobexLogger logger)
		{
			_logger = logger;
			_browser = browserControl;
			_browser.ScriptErrorsSuppressed = true;
			// DocumentCompleted fires once per frame and once for the top document, so ReadyState
			// is used to tell a frame finishing (Interactive) from the whole page finishing
			// (Complete).
			_browser.DocumentCompleted += (sender, args) =>
			{
				switch (_browser.ReadyState)
				{
					case WebBrowserReadyState.Interactive:
						// Frame loads carry no frame list, and the HTML is that frame's body only;
						// it is null when no direct child frame has this exact URL.
						FrameLoaded.TryFire(this, new UrlEventArgs(null, new WebBrowserPageDetails(args.Url.ToString(), HtmlFromFrameUrl(args.Url, _browser.Document?.Window))));
						break;

					case WebBrowserReadyState.Complete:
						// Cleared first so a Complete with no window URL leaves no details from
						// the previous page behind.
						_lastArgs = null;
						HtmlWindow w = _browser.Document?.Window;
						if (w?.Url != null)
						{
							CurrentHtml = _browser.DocumentText;
							WebBrowserPageDetails main = new WebBrowserPageDetails(w.Url?.AbsoluteUri, GetDocHtml(w));
							WebBrowserPageDetails[] frames = w.Frames?.Cast<HtmlWindow>()
								.Select(w => new WebBrowserPageDetails(w.Url?.AbsoluteUri, GetDocHtml(w))).ToArray();
							// Kept so later script callbacks can report the page they ran against.
							_lastArgs = new UrlEventArgs(null, main, frames);
							PageLoadComplete.TryFire(this, _lastArgs);
						}
						break;
				}
			};
		}

		/// <summary>
		/// Load a web page.
		/// </summary>
		/// <param name="url">The URL of the page to load.</param>
		public void Load(string url)
		{
			try
			{
				if (!string.IsNullOrWhiteSpace(url))
					_browser?.Navigate(url);
			}
			catch (Exception x)
			{
				_logger?.ExceptionCallerLog(x, "Exception while loading URL");
			}
		}
		
		/// <summary>
		/// Load some raw HTML.
		/// </summary>
		/// <param name="html">The HTML to load.</param>
		public void LoadRaw(string html)
		{
			try
			{
				if (_browser != null && !string.IsNullOrWhiteSpace(html))
					_browser.DocumentText = html;
			}
			catch (Exception x)
			{
				_logger?.ExceptionCallerLog(x, "Exception while loading raw HTML");
			}
		}

		/// <summary>
		/// Inject a script into the currently loaded page, within a new script element, and invoke its function.
		/// </summary>
		/// <param name="script">The script to inject.</param>
		/// <remarks>
		/// Criteria
		/// 1) The script must declare a parameterless function whose name is used for the invocation.
		/// 2) When multiple scripts are injected, they must have a distinct function name.
		/// </remarks>
		public void InjectScript(string script)
		{
			// Does nothing while no document is loaded.
			HtmlDocument doc = _browser?.Document;

			if (doc != null)
			{
				// An empty name means the script is never appended or invoked, though the
				// scripting object below is still replaced.
				string fnName = ExtractFnNameRegex.Match(script).Value;
				// Set on every injection so window.external in the page routes Callback to
				// ScriptCallback and close to CloseRequest. The callback reads _lastArgs when it
				// fires, so a callback before any completed page load reports no page.
				_browser.ObjectForScripting =
					new ScriptingCallbackEntity(s => ScriptCallback.TryFire(this, new UrlEventArgs(s.Encode64(), _lastArgs?.Main, _lastArgs?.Frames)), 
						() => CloseRequest.TryFire(this));
				// Assumes the document has a head element; indexing an empty collection throws.
				HtmlElement head = doc.GetElementsByTagName("head")[0];
				HtmlElement scriptEl = doc.CreateElement("script");

				if (scriptEl != null && !string.IsNullOrWhiteSpace(fnName))
				{
					IHTMLScriptElement scriptEli = (IHTMLScriptElement)scriptEl.DomElement;
					scriptEli.text = script;
					// The script must be in the document before InvokeScript, or the function name
					// does not resolve. Repeated injections each add another element, hence the
					// rule that function names stay distinct.
					head.AppendChild(scriptEl);
					doc.InvokeScript(fnName);
				}
			}
		}

		/// <summary>
		/// Get the current page's HTML, on load completion.
		/// </summary>
		public string CurrentHtml
		{
			get => _currentHtml;
			private set => ChangeAndNotify(ref _currentHtml, value);
		}

		/// <summary>
		/// Fired when a frame has loaded.
		/// </summary>
		public event EventHandler<UrlEventArgs> FrameLoaded;

		/// <summary>
		/// Fired when a page has loaded and the event arguments give you details about the load.
		/// </summary>
		public event EventHandler<UrlEventArgs> PageLoadComplete;

		/// <summary>
		/// Fired when the WebBrowser control invokes a script callback.
		/// </summary>
		public event EventHandler<UrlEventArgs> ScriptCallback;

		/// <summary>
		/// Fired when the script callback wants a close/dispose.
		/// </summary>
		public event EventHandler CloseRequest;

		/// <summary>
		/// Depth-first search of the window tree for a window whose absolute URL equals the given
		/// string; returns null when none does.
		/// </summary>
		private HtmlWindow FindFromUrl(string url, HtmlWindow root)
		{
			if (root.Url?.AbsoluteUri == url)
				return root;

			HtmlWindowCollection frames = root.Frames;
			
			// A null frame collection makes the comparison false, so the loop does not run.
			for (int i = 0; i < frames?.Count; ++i)
			{
				HtmlWindow f = FindFromUrl(url, frames[i]);

				if (f != null)
					return f;
			}

			return null;
		}

		private string HtmlFromFrameUrl(Uri url, HtmlWindow root)
			=> root.Frames?.Cast<HtmlWindow>().FirstOrDefault(w => w.Url == url)?.Document?.Body?.OuterHtml;
		
		private string GetDocHtml(HtmlWindow win)
			=> win.Document?.GetElementsByTagName("html")[0].OuterHtml;
	}

}
