/*
 * Sends legacy callback requests as JSON POSTs to URLs supplied by the caller, and tracks a live
 * flag driven by the base client's network connect and disconnect notifications. Each call first
 * checks that a URL was given and that the base reports physical network availability. It then
 * serializes its payload, posts it through CallMethodDirectAsync, and parses the reply into a
 * LegacyCallbackResponse while logging the header and raw body.
 */
using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Com.Galnobex.Common.Definitions;
using Com.Galnobex.LoIntegration.Definitions;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Common.Interfaces.Pattern;
using Com.Galnobex.Common.Interfaces.Web;
using Com.Galnobex.LoIntegration.Interfaces.Web;
using Com.Galnobex.Common.Utility;
using Com.Galnobex.Common.Web;

namespace Com.Galnobex.LoIntegration.Web
{
	public sealed class GalnobexRemoteApiService : RestApiClientBase, IGalnobexRemoteApiService
	{
		private readonly IGenericLogger _logger;

		/// <summary>
		/// Null until the first network notification, so that first change is always logged and
		/// raised, even to false, although the getter already reports false.
		/// </summary>
		private bool? _isLive = null;

		protected override string TimeoutMessage => null;

		public override string ServerRoot => null;

		protected override TimeSpan ConnectionTimeout => TimeSpan.FromSeconds(30);

		protected override void OnNetworkConnected()
		{
			EstablishConnectionStatus();
			IsLive = true;
		}

		protected override void OnNetworkDisconnected()
		{
			EstablishConnectionStatus();
			IsLive = false;
		}

		public bool IsLive
		{
			get => _isLive ?? false;
			private set
			{
				if (_isLive != value)
				{
					_isLive = value;
					_logger?.WarningCallerLog($"{nameof(GalnobexRemoteApiService)}: IsLive is now {value}");
					IsLiveChanged.TryFire(this);
				}
			}
		}

		public event EventHandler IsLiveChanged = null;

		/// <summary>
		/// Every request carries the current Windows user name in the Galnobex-Windows-Username
		/// header.
		/// </summary>
		public GalnobexRemoteApiService(IGenericLogger logger = null) : base(false, logger, new HeaderPair("Galnobex-Windows-Username", Environment.UserName))
		{
			_logger = logger;

			ClientInit(null, null);
			Start();
		}

		public Task<LegacyCallbackResponse> CallbackFromLegacyRequestAsync(string url, string callbackParameter, WebBrowserPageDetails mainPage, params WebBrowserPageDetails[] frames)
		{
			if (!CanProceed(url)) return Task.FromResult<LegacyCallbackResponse>(null);

			var content = new LegacyCallbackPayload(callbackParameter, mainPage, frames).ToJson();

			// If the call faults, t.Result rethrows inside the continuation, so the returned task
			// faults as well.
			return CallMethodDirectAsync(nameof(CallbackFromLegacyRequestAsync), url, HttpMethod.Post, jsonBody: content, contentType: ContentType.Json).ContinueWith(t => ReportResponse(t.Result));
		}

		public Task CallbackWithCloseAsync(string url)
		{
			// A Task<LegacyCallbackResponse> with a null result serves here as a plain completed
			// Task.
			if (!CanProceed(url)) return Task.FromResult<LegacyCallbackResponse>(null);

			var content = new LegacyCallbackClosePayload(url).ToJson();

			return CallMethodDirectAsync(nameof(CallbackWithCloseAsync), url, HttpMethod.Post, jsonBody: content, contentType: ContentType.Json).ContinueWith(t => ReportResponse(t.Result));
		}

		/// <summary>
		/// CallerMemberName fills call with the calling public method's name for the log message.
		/// </summary>
		private bool CanProceed(string url, [CallerMemberName] string call = null)
		{
			if (url == null)
			{
				_logger?.ErrorCallerLog($"{nameof(GalnobexRemoteApiService)}: URL is unavailable for {call}");
				return false;
			}

			if (!PhysicalNetworkAvailability)
			{
				_logger?.ErrorCallerLog($"{nameof(GalnobexRemoteApiService)}: Network not connected - cannot make call {call}");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Inside the continuation lambda, caller still receives the enclosing method's name, so
		/// each log line names the request that produced it.
		/// </summary>
		private LegacyCallbackResponse ReportResponse(IRestApiResponse response, [CallerMemberName] string caller = null)
		{
			var header = response?.Header;
			var rawJson = response?.RawJson;

			_logger?.InfoCallerLog($"{caller} result: {header}\n{rawJson}");

			return rawJson.FromJson<LegacyCallbackResponse>();
		}
	}
}
