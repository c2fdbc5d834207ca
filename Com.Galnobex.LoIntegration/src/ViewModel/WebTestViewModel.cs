using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
using Com.Galnobex.LoIntegration.Args;
using Com.Galnobex.Common.Collection;
using Com.Galnobex.LoIntegration.Definitions;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.LoIntegration.Interfaces.Arguments;
using Com.Galnobex.LoIntegration.Interfaces.Pattern;
using Com.Galnobex.Common.Interfaces.Utility;
using Com.Galnobex.LoIntegration.Interfaces.ViewModel;
using Com.Galnobex.LoIntegration.Interfaces.Web;
using Com.Galnobex.LoIntegration.Pattern;
using Com.Galnobex.Common.Utility;
using Com.Galnobex.LoIntegration.Utility;
using Com.Galnobex.LoIntegration.Web;
using Application = System.Windows.Application;

namespace Com.Galnobex.LoIntegration.ViewModel
{
	/// <summary>
	/// This is the view model for the test Web Page interaction page.
	/// </summary>
	[ComVisible(true)]
	public class WebTestViewModel : NotifiableBase, IWebTestViewModel
	{
		private string _url;
		private readonly string _callbackUrl;
		private string _javascript;
		private string _testResults;
		private string _pageHtml;
		private string _extractedFunctionName;
		private readonly IWebPageLoader _pageLoader;
		private readonly IGalnobexRemoteApiService _api;
		private readonly IGalnobexLogger _logger;
		private WebBrowserPageDetails _currentPage;
		private readonly List<WebBrowserPageDetails> _frames = new List<WebBrowserPageDetails>();
		private readonly ObservableCollectionEx<WebBrowserPageDetails> _allPages = new ObservableCollectionEx<WebBrowserPageDetails>();
		private readonly Queue<PageLoadData> _processQueue = new Queue<PageLoadData>();
		private readonly DispatcherTimer _timer;
		/// <summary>
		/// Same pattern as the loader uses, so ExtractedFunctionName shows the name InjectScript
		/// will invoke.
		/// </summary>
		private static readonly Regex ExtractFnNameRegex = new Regex(@"(?<=function )[^(]+(?=\(\))");

		/// <summary>
		/// Snapshot of one queued event: the encoded callback value (null for plain page loads),
		/// the main page and its frames.
		/// </summary>
		private sealed class PageLoadData
		{
			public PageLoadData(string callbackParameter, WebBrowserPageDetails mainPage, WebBrowserPageDetails[] frames)
			{
				CallbackParameter = callbackParameter;
				MainPage = mainPage;
				Frames = frames;
			}

			public WebBrowserPageDetails MainPage { get; }
			public WebBrowserPageDetails[] Frames { get; }
			public string CallbackParameter { get; }
		}

		/// <summary>
		/// Create the <see cref="WebTestViewModel"/> instance.
		/// </summary>
		/// <param name="logger">A <see cref="IGalnobexLogger"/> instance for error logging.</param>
		/// <param name="wb">The <see cref="WebBrowser"/> instance to use for loading pages.</param>
		/// <param name="appArguments">The command-line application arguments.</param>
		public WebTestViewModel(IGalnobexLogger logger, WebBrowser wb, IAppArguments appArguments)
		{
			try
			{
				_logger = logger;

				// Can be null when no main window is set yet, in which case the title is left
				// unchanged.
				Window w = Application.Current.MainWindow;

				if (appArguments.WindowTitle.HasValue() && w != null)
					w.Title = appArguments.WindowTitle;

				_url = appArguments.Url;
				_callbackUrl = appArguments.CallbackUrl;

				// Falls back to a default page when no URL is passed on the command line.
				if (!Url.HasValue())
					Url = "https://legacy-tests.example/legacy-web-app-tests/";

				_api = new GalnobexRemoteApiService(LoggerSource.Default);
				_pageLoader = new WebPageLoader(wb, logger);
				_pageLoader.ScriptCallback += ProcessScriptCallback;
				// The returned task is discarded; the close callback and exit happen on a
				// continuation.
				_pageLoader.CloseRequest += (_, _) => ProcessCloseRequest();
				_pageLoader.PageLoadComplete += PageLoaderOnPageLoadComplete;
				// Sample script in the form InjectScript requires: one parameterless function that
				// calls back through window.external.
				Javascript = "function testFunction() \r\n{ \r\n\twindow.external.Callback('Called from injected script') \r\n}";
				GoCommand = new RelayCommandEx(() =>
				{
					// Clears the page lists before navigating so they only hold pages from the new
					// load.
					_frames.Clear();
					_allPages.Clear();
					_pageLoader.Load(Url);
				});
				InjectTestCommand = new RelayCommandEx(() =>
				{
					_pageLoader.InjectScript(Javascript);
				});
				// Navigates the control directly, so this first load does not clear the page
				// lists.
				wb.Navigate(Url);
				_timer = new DispatcherTimer(){Interval = TimeSpan.FromMilliseconds(100)};
				// A 100 ms DispatcherTimer runs on the UI thread, so the queue is drained one item
				// per tick there. A tick can start while an earlier awaited callback is still in
				// flight.
				_timer.Tick += async (_, _) => await ProcessQueue();
				_timer.Start();
			}
			catch (Exception x)
			{
				// Any exception during setup is logged here instead of propagating, which can
				// leave commands, loader or timer unset.
				_logger?.ExceptionCallerLog(x, "Caught exception on startup");
				ShowDebugMessage(x.Message, "Caught exception on startup");
			}
		}

		/// <summary>
		/// The URL of a page to display in the WebBrowser control.
		/// </summary>
		public string Url
		{
			get => _url;
			set => ChangeAndNotify(ref _url, value);
		}

		/// <summary>
		/// Js for injection
		/// </summary>
		public string Javascript
		{
			get => _javascript;
			// The action runs even when the value did not change, so the extracted name is always
			// recomputed; a script with no match gives an empty name.
			set => ChangeAndNotifyWithAction(ref _javascript, value, () =>
			{
				Match m = ExtractFnNameRegex.Match(_javascript);
				ExtractedFunctionName = m.Value;
			});
		}

		/// <summary>
		/// Test results
		/// </summary>
		public string TestResults
		{
			get => _testResults;
			set => ChangeAndNotify(ref _testResults, value);
		}

		/// <summary>
		/// This will be the page html.
		/// </summary>
		public string PageHtml
		{
			get => _pageHtml;
			set => ChangeAndNotify(ref _pageHtml, value);
		}

		/// <summary>
		/// A <see cref="IReadOnlyList{T}"/> of all pages visisted (by <see cref="IWebPageLoader.PageLoadComplete"/> - this doesn't fire multiple times for the same url).
		/// </summary>
		public IReadOnlyList<WebBrowserPageDetails> AllPages => _allPages;

		/// <summary>
		/// A <see cref="WebBrowserPageDetails"/> instance that represents the chosen page from <see cref="AllPages"/> property.
		/// </summary>
		public WebBrowserPageDetails CurrentPage
		{
			get => _currentPage;
			set => ChangeAndNotify(ref _currentPage, value);
		}

		/// <summary>
		/// The command to inject some JS into the page and invoke it.
		/// </summary>
		public ICommand InjectTestCommand { get; }

		/// <summary>
		/// The command to go to the URL in the <see cref="Url"/> property.
		/// </summary>
		public ICommand GoCommand { get; }

		/// <summary>
		/// Go back to the calling app if there is an <see cref="IAppArguments.CallbackUrl"/> supplied.
		/// </summary>
		/// <returns>A <see cref="Task"/> that represents the call.</returns>
		public Task CloseRequestAsync()
		{
			// With no callback URL there is nothing to report and the window stays open.
			if (!_callbackUrl.HasValue())
				return Task.CompletedTask;

			_logger?.InfoCallerLog($"Calling back to: {_callbackUrl} with Closed state");
			return _api.CallbackWithCloseAsync(_callbackUrl).ContinueWith(t =>
			{
				// Runs on the calling (UI) thread's context, which owns the window. The
				// continuation also runs if the callback call failed.
				Application.Current?.MainWindow?.Close();
			}, TaskScheduler.FromCurrentSynchronizationContext());
		}
		
		/// <summary>
		/// Get the name of the function within <see cref="Javascript"/>
		/// </summary>
		public string ExtractedFunctionName
		{
			get => _extractedFunctionName;
			private set => ChangeAndNotify(ref _extractedFunctionName, value);
		}

		/// <summary>
		/// Ugly but needed to dispose the control down the track
		/// </summary>
		public WebBrowser Browser { get; set; }

		/// <summary>
		/// Called while the page's script is blocked in window.external.Callback, so it only
		/// enqueues and returns.
		/// </summary>
		private void ProcessScriptCallback(object sender, UrlEventArgs a)
		{
			_logger?.InfoCallerLog($"For page {a.Main?.Url} the script has called back with {a.Parameter}");
			_processQueue.Enqueue(new PageLoadData(a.Parameter, a.Main, a.Frames));
		}
		
		private void PageLoaderOnPageLoadComplete(object sender, UrlEventArgs a)
		{
			_logger?.InfoCallerLog($"Page {a.Main.Url} has loaded");
			_processQueue.Enqueue(new PageLoadData(a.Parameter,a.Main, a.Frames));
		}

		private void ShowDebugMessage(string message, string title)
		{
		}

		// Calls are queued and processed on a timer because they are heavy (multiple per page load)
		// and window.external.Callback calls hold the calling thread.
		private async Task ProcessQueue()
		{
			if (_processQueue.Count > 0)
			{
				PageLoadData pld = _processQueue.Dequeue();

				try
				{
					_allPages.Add(pld.MainPage);
					// Always selects the first page recorded, not the one just added.
					CurrentPage = AllPages.FirstOrDefault();

					if (_callbackUrl.HasValue())
					{
						_logger?.InfoCallerLog($"Calling back to: {_callbackUrl} with\nMainPage: {pld.MainPage}\nFrames: {pld.Frames?.Length ?? 0}");
						// Frames can be null when the window had no frame collection.
						ApiPostResult result = await _api.CallbackFromLegacyRequestAsync(_callbackUrl, pld.CallbackParameter, pld.MainPage, pld.Frames);
						string js = result?.GetDecodedJavascript();

						if (js != null)
						{
							_logger?.InfoCallerLog($"Injecting and running script:\n{js}");
							_pageLoader.InjectScript(js);
							// Shows the injected script in the editor, which also updates
							// ExtractedFunctionName.
							Javascript = js;
						}
						else
							_logger?.WarningCallerLog("No returned javascript - or call failed");
					}
				}
				catch (Exception x)
				{
					_logger?.ExceptionCallerLog(x, "Caught exception after page load");
					ShowDebugMessage(x.Message, "Caught exception after page load");
				}
			}
		}

		private Task ProcessCloseRequest()
		{
			_logger?.InfoCallerLog($"Calling back to: {_callbackUrl} with Closed state");
			// Calls back even when _callbackUrl is empty, then ends the process whatever the
			// call's outcome.
			return _api.CallbackWithCloseAsync(_callbackUrl).ContinueWith(t =>
			{
				Environment.Exit(0);
			});
		}
	}
}
