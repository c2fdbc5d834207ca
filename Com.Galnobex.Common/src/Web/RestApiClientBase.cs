using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json.Serialization;
using Com.Galnobex.Common.Definitions;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Common.Utility;

namespace Com.Galnobex.Common.Web
{
	/// <summary>
	/// Contains the base implementation for a resilent REST API interaction layer which can handle physical network availability issues also.
	/// </summary>
	[SuppressMessage("ReSharper", "AnnotateMethodParameter")]
	public abstract class RestApiClientBase :
		NotifiableBase,
		Interfaces.Web.IRestApiClient
	{
		private bool _started;
		private readonly bool _handleSoftFailureAsError;
		private Lazy<HttpClient> _client = new Lazy<HttpClient>();
		private string _macAddress;
		private GenericStatusIndicator _connectionStatus = GenericStatusIndicator.Undefined;
		private bool _simulatedNetworkAvailability = true;
		private readonly Interfaces.Pattern.IGenericLogger _logger;
		/// <summary>
		/// Message to show when a request times out.
		/// </summary>
		/// <remarks>This is substituted with the address attempted when used.</remarks>
		protected abstract string TimeoutMessage { get; }
		private readonly HeaderPair[] _headers;
		private int _maxJsonDumpLength = -1;
		private string _userAgent;

		/// <summary>
		/// Constructs an instance of the client class with the given parameters.
		/// </summary>
		/// <param name="handleSoftFailureAsError">Whether soft failures from the back-end API should be treated in the same way as HTTP error responses.</param>
		/// <param name="logger">Logger to use. If this is null, it's a quiet library.</param>
		/// <param name="headers">Common headers for all calls (non-<code>GET</code> requests).</param>
		// ReSharper disable once TooManyDependencies
		protected RestApiClientBase(
			bool handleSoftFailureAsError,
			Interfaces.Pattern.IGenericLogger logger = null,
			params HeaderPair[] headers)
		{
			_logger = logger;
			_headers = headers;
			_handleSoftFailureAsError = handleSoftFailureAsError;
			EstablishConnectionStatus();
		}

		/// <summary>
		/// Initialises the client with the given username and password, disposing of any previously configured clients.
		/// </summary>
		/// <param name="username">New username to use.</param>
		/// <param name="password">New password to use.</param>
		protected void ClientInit(string username = null, string password = null)
		{
			// Only a client that was actually created is disposed. A Lazy that was never used
			// holds nothing to release.
			if (_client.IsValueCreated)
			{
				_client.Value.Dispose();
			}

			// The client is built on first use. Changing credentials therefore takes effect on the
			// next call, and a call already using the old client may see it disposed.
			_client = new Lazy<HttpClient>(() => CreateClient(username, password));
		}

		/// <summary>
		/// Initialises the REST API and call dispatch mechanism.
		/// </summary>
		protected void Initialise(
			
			string username = null,
			string password = null,
			int maxJsonDumpLength = -1,
			bool start = true,
			string userAgent = null)
		{
			// These fields must be set before ClientInit, because CreateClient reads _userAgent
			// when the lazy client is first built.
			_maxJsonDumpLength = maxJsonDumpLength;
			_userAgent = userAgent;
			ClientInit(username, password);
			if (start)
			{
				Start();
			}
		}

		/// <summary>
		/// Fires when changes to the connection status property has an actual change in value.
		/// </summary>
		public event EventHandler ConnectionStatusChanged;

		/// <summary>
		/// Starts any ongoing network monitoring services that the REST API requires.
		/// </summary>
		public void Start()
		{
			// The guard keeps repeated Start calls from subscribing the network handler more than
			// once. The handler is never removed.
			if (!_started)
			{
				_started = true;
				NetworkHelper.Instance.IsConnectedChanged += (s, args) => ActOnNetworkConnectionChange();
				ActOnNetworkConnectionChange();
			}
		}

		/// <summary>
		/// Calls the given method name on the internal HTTP client dynamically and asynchronously.
		/// Also checks physical network availability and handles responses with soft errors.
		/// </summary>
		/// <param name="referenceName">Name of the API fragment being called, for logging reference.</param>
		/// <param name="uriFragment">URI fragment after base path to select API endpoint.</param>
		/// <param name="method">Method to call on the client.</param>
		/// <param name="ct">The <see cref="CancellationToken"/> which controls the operation.</param>
		/// <param name="prms">Additional calling parameters if applicable.</param>
		/// <returns>The call can run asynchronously, and the result is the standard REST API response object.</returns>
		public Task<Interfaces.Web.IRestApiResponse> CallMethodAsync(
			string referenceName,
			string uriFragment,
			HttpMethod method,
			CancellationToken ct,
			Interfaces.Web.IRestApiCallParameters prms = null)
		{
			return RetrieveRemoteObjectGraph(
				referenceName,
				ConnectionStatus,
				uriFragment,
				method,
				ct,
				prms);
		}

		/// <summary>
		/// Calls the given method name on the internal HTTP client dynamically and asynchronously.
		/// Also has the instance make a direct call, where the full URL must be supplied, alongside
		/// the payload to send.
		/// </summary>
		/// <param name="referenceName">Name of the API fragment being called, for logging reference.</param>
		/// <param name="uriFragment">URI fragment after base path to select API endpoint.</param>
		/// <param name="method">Method to call on the client.</param>
		/// <param name="ct">The <see cref="CancellationToken"/> which controls the operation.</param>
		/// <param name="contentType"><see cref="ContentType"/> of the payload being sent.</param>
		/// <param name="jsonBody">The payload to send.</param>
		/// <param name="headers">Header pairs to send on the call.</param>
		/// <returns>The call can run asynchronously, and the result is the standard REST API response object.</returns>
		public Task<Interfaces.Web.IRestApiResponse> CallMethodDirectAsync(
			string referenceName,
			string uriFragment,
			HttpMethod method,
			CancellationToken ct = default,
			string jsonBody = null,
			ContentType? contentType = default,
			params HeaderPair[] headers)
		{
			var prms = new RestApiCallParameters()
			{
				UriIsFull = true,
				Payload = jsonBody,
				PayloadType = contentType.GetValueOrDefault(),
				Headers = headers
			};
			return RetrieveRemoteObjectGraph(
				referenceName,
				ConnectionStatus,
				uriFragment,
				method,
				ct,
				prms);
		}

		/// <summary>
		/// Gets the network availability status.
		/// This is reflective of whether the physical network is reported as existing or not.
		/// </summary>
		public bool PhysicalNetworkAvailability => 
			SimulatedNetworkAvailability && NetworkHelper.Instance.IsConnected;

		/// <summary>
		/// Gets or sets the state of the artificial network simulation.
		/// </summary>
		public bool SimulatedNetworkAvailability
		{
			get => _simulatedNetworkAvailability;
			set => this.ChangeAndNotifyWithAction(
				ref _simulatedNetworkAvailability,
				value,
				ActOnNetworkConnectionChange);
		}

		/// <summary>
		/// Gets or sets the MAC address of the underlying device.
		/// This is determined at runtime.
		/// </summary>
		public string MacAddress
		{
			get => _macAddress;
			set => this.ChangeAndNotify(ref _macAddress, value);
		}

		/// <summary>
		/// Provides a getter for the underlying connection status of the REST API interface.
		/// </summary>
		/// <remarks>
		/// This is a GenericStatusIndicator rather then ConnectedStatus to support possible future
		/// use cases.
		/// </remarks>
		public GenericStatusIndicator ConnectionStatus
		{
			get => _connectionStatus;
			set => this.ChangeAndNotify(ref _connectionStatus, value);
		}

		/// <summary>
		/// Checks and sets the connection status of the API interface based on the physical network availability
		/// status.
		/// </summary>
		protected void EstablishConnectionStatus()
		{
			var original = ConnectionStatus;
			// The setter raises property notification. The separate event below fires only on a
			// real change between Ok and Error.
			ConnectionStatus = PhysicalNetworkAvailability ? GenericStatusIndicator.Ok : GenericStatusIndicator.Error;
			if (original != ConnectionStatus)
			{
				OnConnectionStatusChanged();
			}
		}

		/// <summary>
		/// Called when connection status changes: Fires the ConnectionStatusChanged event.
		/// </summary>
		protected virtual void OnConnectionStatusChanged()
		{
			ConnectionStatusChanged.TryFire(this, null);
		}

		/// <summary>
		/// Creates a full URL for an API method call on the given server root.
		/// </summary>
		/// <param name="methodName">Portion after the base server path.</param>
		/// <param name="serverRoot">Base server path.</param>
		/// <returns>The complete API endpoint URL.</returns>
		protected Uri MakeFullUrl(string methodName, string serverRoot)
		{
			// ReSharper disable once AssignNullToNotNullAttribute
			serverRoot = serverRoot.Trim();
			if (!serverRoot.EndsWith("/"))
			{
				serverRoot += "/";
			}

			var protocol = string.Empty;
			// Any root starting with "http" in any case, including "https", is used as given. All
			// other roots get https.
			if (!serverRoot.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
			{
				// Protocol must be specified. Proxying is not allowed.
				protocol = "https://";
			}

			// Parse failure is not thrown here. It yields a null Uri for the caller to deal with.
			Uri.TryCreate(protocol + serverRoot + methodName, UriKind.Absolute, out var url);
			return url;
		}

		/// <summary>
		/// Helper method to create a null result if the supplied 'current status' value is negative and the
		/// should-be-executing status is affirmative(positive).
		/// </summary>
		/// <param name="currentStatus">Actual current status.</param>
		/// <param name="returnOn">Status value that would return null if matching the current status.</param>
		/// <returns>'null', wrapped as a typed task if the two status values match, otherwise 'null'.</returns>
		protected static Task<T> CreateNullResult<T>(
			GenericStatusIndicator currentStatus,
			GenericStatusIndicator returnOn)
		{
			// This returns a null Task, not a completed one, when the statuses differ. Callers
			// must test the Task itself for null before awaiting it.
			return currentStatus == returnOn
			       	? Task.FromResult(default(T))
			       	: null;
		}

		/// <summary>
		/// Very simplified /diagnostics call which works in place of full authentication in background.
		/// No object gets returned - just the raw response.
		/// </summary>
		/// <param name="referenceName">Name of the API fragment being called, for logging reference.</param>
		/// <param name="currentStatus">Current interface status.</param>
		/// <param name="uriFragment">URI fragment after base path to select API endpoint.</param>
		/// <param name="method">Method to call on the client.</param>
		/// <param name="contentPairsGetter">Pull-based content to form a post-body, if necessary.When not used, <code>null</code></param>
		/// <param name="ct">Cancellation Token to optionally cancel the call.</param>
		/// <param name="artificialDebugDelay">Optional artificial delay to add to call (for debugging).</param>
		/// <returns>Awaitable task with a <see cref="Interfaces.Web.IRestApiResponse"/>.</returns>
		protected Task<Interfaces.Web.IRestApiResponse> DoNoObjectCall(
			string referenceName,
			GenericStatusIndicator currentStatus,
			string uriFragment,
			HttpMethod method,
			Func<IReadOnlyList<(string, string)>> contentPairsGetter,
			CancellationToken ct,
			int artificialDebugDelay = 0)
		{
			return DoApiCall(
				referenceName,
				currentStatus,
				uriFragment,
				method,
				contentPairsGetter,
				ct,
				artificialDebugDelay: artificialDebugDelay);
		}

		/// <summary>
		/// Uses the contained HTTP client instances to perform an API call, where no object graph coming back is
		/// expected.
		/// </summary>
		/// <param name="referenceName">Name of the API fragment being called, for logging reference.</param>
		/// <param name="currentStatus">Current interface status.</param>
		/// <param name="uriFragment">URI fragment after base path to select API endpoint.</param>
		/// <param name="method">Method to call on the client.</param>
		/// <param name="contentPairsGetter">Pull-based content to form a post-body, if necessary.When not used, <code>null</code></param>
		/// <param name="ct">Cancellation Token to optionally cancel the call.</param>
		/// <param name="retryTimeout">Timeout/interval between attempts to accomplish successful call.</param>
		/// <param name="resultAction">Optional additional action to perform on the response received - returns success
		/// <code>Boolean</code>. If false, retry is aborted.</param>
		/// <param name="artificialDebugDelay">Optional artificial delay to add to call (for debugging).</param>
		/// <param name="throwArtificialException">For debugging failure reliance/recovery.</param>
		/// <param name="uriIsFull">For diagnostic pings (gets/heatbeats etc) where a full address is already specified.</param>
		/// <param name="trace">Whether to trace the call or not.</param>
		/// <returns>The call can run asynchronously, and the result is the standard REST API response object.</returns>
		protected virtual Task<Interfaces.Web.IRestApiResponse> DoApiCall(
			string referenceName,
			GenericStatusIndicator currentStatus,
			string uriFragment,
			HttpMethod method,
			Func<IReadOnlyList<(string, string)>> contentPairsGetter,
			CancellationToken ct,
			int retryTimeout = 0,
			Func<Interfaces.Web.IRestApiResponse, bool> resultAction = null,
			int artificialDebugDelay = 0,
			bool throwArtificialException = false,
			bool uriIsFull = false,
			bool trace = true)
		{
			var prms = new RestApiCallParameters()
			{
				UseAltClient = false,
				ContentPairsGetter = contentPairsGetter,
				RetryTimeout = retryTimeout,
				MaxTryCount = retryTimeout > 0 ? int.MaxValue : 1,
				ResultAction = resultAction,
				ArtificialDebugDelay = artificialDebugDelay,
				ThrowArtificialException = throwArtificialException,
				UriIsFull = uriIsFull,
				Trace = trace
			};
			return RetrieveRemoteObjectGraph(
				referenceName,
				currentStatus,
				uriFragment,
				method,
				ct,
				prms);
		}

		/// <summary>
		/// Handles fetching an object model from the API in a background task.
		/// </summary>
		/// <param name="referenceName">Name of the API fragment being called, for logging reference.</param>
		/// <param name="ct">The <see cref="CancellationToken"/> which controls the operation.</param>
		/// <param name="currentStatus">Current status on the interface - used to prevent interactions when errored.</param>
		/// <param name="uriFragment">URI fragment after base path to select API endpoint.</param>
		/// <param name="method">Method to call on the client.</param>
		/// <param name="prms">Additional parameters for the call operation. For additional overrides and information.</param>
		/// <param name="ignoreCurrentStatus">By default, a call won't invoke if the current status of the interface is errored.
		/// This can be overridden by setting this parameter to 'true'.</param>
		/// <param name="headers">Additional header pairs to send along with the <code>POST</code> request, where applicable.</param>
		/// <returns>The call can run asynchronously, and the result is the API response which was deserialised
		/// from the response stream retrieved from the Internet.</returns>
		/// <remarks>Typically this is used for update operations where the server will return the updated object
		/// or for retrieval - the generally more usual scenario. Updates typically use <code>HttpMethod.Post</code> or other aliases.</remarks>
		protected virtual Task<Interfaces.Web.IRestApiResponse> RetrieveRemoteObjectGraph(
			string referenceName,
			GenericStatusIndicator currentStatus,
			string uriFragment,
			HttpMethod method,
			CancellationToken ct,
			Interfaces.Web.IRestApiCallParameters prms = null,
			bool ignoreCurrentStatus = false,
			IReadOnlyCollection<(string Item1, string Item2)> headers = null)
		{
			if (prms == null)
			{
				prms = RestApiCallParameters.Default;
			}

			var idRef = referenceName ?? "";
			_logger?.ConditionalDebugCallerLog(
				prms is {Trace: true, TraceErrorsOnly: false},
				$"Beginning {idRef} call.");

			// Calls are refused only when the given status is exactly Error. Undefined and Ok both
			// proceed.
			var nullResult = ignoreCurrentStatus
				                 ? null
				                 : CreateNullResult<Interfaces.Web.IRestApiResponse>(
					                 currentStatus,
					                 GenericStatusIndicator.Error);
			if (nullResult != null)
			{
				_logger?.WarningCallerLog(
					$"Call {idRef} abandoned - current status is {currentStatus}.");
				return nullResult;
			}

			var traceType = TraceType.None;
			if (prms.Trace)
			{
				traceType = TraceType.All;
			}

			// TraceErrorsOnly overrides Trace because it is checked last.
			if (prms.TraceErrorsOnly)
			{
				traceType = TraceType.Errors;
			}

			// The token given to Task.Run stops the work only if it is cancelled before the task
			// starts. After that, RetrieveObjectFunc checks it between steps.
			return Task.Run(() => RetrieveObjectFunc(traceType, idRef, uriFragment, method, prms, ct, headers), ct);
		}

		// ReSharper disable once TooManyDependencies
		/// <summary>
		/// Performs the actual call operation through the client, including error/retry/result actioning.
		/// Called within task.
		/// </summary>
		/// <param name="traceType">Tracing level.</param>
		/// <param name="idRef">Reference name for the underlying REST API call.</param>
		/// <param name="uriFragment">URI fragment after base path to select API endpoint.</param>
		/// <param name="method">Method to call on client.</param>
		/// <param name="prms">Call parameters which aren't concerned with the actual HTTP implementation.</param>
		/// <param name="ct">The <see cref="CancellationToken"/> which controls the operation.</param>
		/// <param name="headers">Headers to send, if applicable.</param>
		/// <returns>Result object from <see cref="RestApiHelper.ConvertToObjectResponse"/>.</returns>
		// ReSharper disable once FunctionComplexityOverflow - isn't too bad
		// ReSharper disable once CyclomaticComplexity
		private Interfaces.Web.IRestApiResponse RetrieveObjectFunc(
			TraceType traceType,
			string idRef,
			string uriFragment,
			HttpMethod method,
			Interfaces.Web.IRestApiCallParameters prms,
			CancellationToken ct,
			IReadOnlyCollection<(string Item1, string Item2)> headers = null)
		{
			// MaxTryCount is the total number of attempts, not retries. DoApiCall sets it to 1
			// when retryTimeout is 0, so such a call makes exactly one try with no sleep; with a
			// positive timeout it becomes int.MaxValue, so only success, a false ResultAction or
			// cancellation ends the loop.
			var loops = prms.MaxTryCount;
			var attempt = 1;
			Interfaces.Web.IRestApiResponse errResult = null;

			(string result, HttpStatusCode code, string fullUri) CallWrap()
			{
				var t = CallWithResponse(
					traceType,
					idRef,
					uriFragment,
					method,
					prms.ContentPairsGetter,
					prms.UriIsFull,
					headers,
					prms.BreakOnError,
					prms.Payload,
					prms.PayloadType,
					prms.Headers);
				// The async call is blocked on here because this method already runs inside
				// Task.Run. Failures come back wrapped in an AggregateException, which the catch
				// below unwraps.
				Task.WaitAll(t);
				return t.Result;
			}

			// This is pre-set so the exception log can read fullUri even when the first attempt
			// throws before any call completes. In that case the logged URI is null.
			var callResult = (result: default(string), code: HttpStatusCode.OK, fullUri: default(string));
			while (loops > 0)
			{
				try
				{
					// Artificial exception for debugging failure recovery
					if (prms.ThrowArtificialException)
					{
						// This is deliberately a cancellation-type exception. The catch treats it
						// like a timeout, so the debug path ends all retries after one attempt.
						throw new TaskCanceledException(idRef + " - Debug failure");
					}

					if (ct.IsCancellationRequested)
					{
						ct.ThrowIfCancellationRequested();
					}

					var start = DateTime.Now;
					var elapsed = new Stopwatch();
					elapsed.Start();
					callResult = CallWrap();
					elapsed.Stop();

					if (ct.IsCancellationRequested)
					{
						ct.ThrowIfCancellationRequested();
					}

					var result = RestApiHelper.ConvertToObjectResponse(
						traceType,
						callResult.code,
						callResult.result,
						_maxJsonDumpLength,
						Converters);

					if (ct.IsCancellationRequested)
					{
						ct.ThrowIfCancellationRequested();
					}

					// Test if the supplied call action wishes to abort further attempts
					var success = result.Header.Success;
					if (success && prms.PostReturnDelay > 0)
					{
						Thread.Sleep(prms.PostReturnDelay);
					}

					// A null ResultAction counts as true. A false result stops further attempts,
					// but a successful result is still returned below.
					if (!(prms.ResultAction?.Invoke(result) ?? true))
					{
						// Manipulate the abort-retries availability hook
						loops = 0;
					}

					if (!success)
					{
						var reasonCode = result.Header.ReturnCode;
						_logger?.ErrorCallerLog(
							$"{idRef} bad status returned: {result.Header.Value}\n" +
							$"Server-code: {reasonCode}\n" +
							$"Original call: '{callResult.fullUri}'\n" +
							$"Original call time: {start:G} (Duration: {elapsed.ElapsedMilliseconds}ms)");
						// Only the latest failed result is kept. The caller receives the error
						// from the final attempt.
						errResult = result;
					}
					else
					{
						return result;
					}
				}
				catch (Exception caught)
				{
					// The base exception is taken so that a cancellation raised inside the awaited
					// HTTP call is recognised as one.
					var exc = caught is AggregateException aggregate ? aggregate.GetBaseException() : caught;
					var message = exc.GetCascadingMessage();
					// HttpClient reports its own Timeout as TaskCanceledException, so timeouts and
					// token cancellation are handled the same way. No retry follows, and the
					// message becomes TimeoutMessage with the URI fragment substituted for {0}.
					if (exc is TaskCanceledException or OperationCanceledException)
					{
						loops = 0;
						message = string.Format(TimeoutMessage, uriFragment);
					}

					_logger?.ExceptionCallerLog(
						exc,
						$"{idRef}: Exception occurred.\n" +
						$"Original call: '{callResult.fullUri}'");

					errResult = new RestObjectResponse(
						new ResponseHeader
						{
							Value = message,
							ReturnCode = "ERROR",
						},
						string.Empty);
				}

				// This decrement also runs after a catch or abort has set loops to 0. The value
				// goes negative, the sleep is skipped and the loop exits.
				loops--;
				if (loops > 0)
				{
					_logger?.ConditionalInfoCallerLog(
						traceType == TraceType.All,
						$"{idRef} retrying in {prms.RetryTimeout}ms. Attempt {attempt} of {prms.MaxTryCount}");
					Thread.Sleep(prms.RetryTimeout);
					attempt++;
				}
			}

			return errResult;
		}

		// ReSharper disable once TooManyDependencies
		/// <summary>
		/// Calls the presumed Web API service using the given method.
		/// </summary>
		/// <param name="traceType">Trace level.</param>
		/// <param name="logPrefix">Prefix/referencing name for the call.</param>
		/// <param name="uriFragment">URI fragment after base path to select API endpoint.</param>
		/// <param name="method">Method to call on client.</param>
		/// <param name="contentPairsGetter">A function which produces the pair values for the post body.</param>
		/// <param name="uriIsFull">Flags that the URI given is already formatted into a full <see cref="Uri"/> path.</param>
		/// <param name="headers">Additional header pairs to send along with the <code>POST</code> request.</param>
		/// <param name="breakOnError">For debugging - causes a debugger break to occur if the return code from
		/// the back-end server is something that indicates there is a problem with the call.</param>
		/// <param name="stringContent">Additional per-call content to be used as content instead of the call to
		/// the form post content feature - which would take precedence.</param>
		/// <param name="payloadType">Enum indicating the type of the supplied content, if applicable.</param>
		/// <returns>The call can run asynchronously, and the result is the result of the remote call, unconverted.</returns>
		private async Task<(string result, HttpStatusCode code, string fullUri)> CallWithResponse(
			TraceType traceType,
			string logPrefix,
			string uriFragment,
			HttpMethod method,
			Func<IReadOnlyList<(string Key, string Value)>> contentPairsGetter,
			bool uriIsFull = false,
			IReadOnlyCollection<(string Item1, string Item2)> headers = null,
			bool breakOnError = false,
			string stringContent = null,
			ContentType? payloadType = null,
			HeaderPair[] expHeaders = null)
		{
			// Form content is built only for non-GET methods when a getter is supplied. In that
			// case any raw stringContent is ignored, so form pairs take precedence over the
			// payload.
			HttpContent content = method != HttpMethod.Get && contentPairsGetter != null
				              ? new FormUrlEncodedContent(
					              contentPairsGetter()
						              .Select(pair => new KeyValuePair<string, string>(pair.Item1, pair.Item2)))
				              : null;
			HttpResponseMessage resp = null;
			if (content == null && stringContent != null)
			{
				var sc = new StringContent(stringContent);
				// With no payloadType given, the description of the enum's default value becomes
				// the media type.
				sc.Headers.ContentType =
					new System.Net.Http.Headers.MediaTypeHeaderValue(
						payloadType.GetValueOrDefault()
						           .GetAttachedDescription());
				content = sc;
				_logger?.InfoCallerLog(
					$"{uriFragment}: will send {payloadType.GetValueOrDefault().GetAttachedDescription()} content of:\n{stringContent}");
			}

			try
			{
				if (breakOnError)
				{
					Debugger.Break();
				}

				// A full URI is parsed with new Uri and throws on bad input. A fragment goes
				// through MakeFullUrl, which returns null on bad input and then fails in the send.
				var fullUri = uriIsFull
					              ? new Uri(uriFragment)
					              : MakeFullUrl(uriFragment, ServerRoot);
				var fullUriString = fullUri?.ToString();
				_logger?.ConditionalInfoCallerLog(
					traceType == TraceType.All,
					$"{logPrefix} - Calling: METHOD: {method}, URL: {fullUriString}");
				// Per-call headers are applied only as content headers. They are dropped when
				// there is no body, for example on GET.
				if (headers != null && content != null)
				{
					var contentHeaders = content.Headers;
					foreach (var header in headers)
					{
						contentHeaders.Remove(header.Item1);
						contentHeaders.Add(header.Item1, header.Item2);
					}
				}

				// These headers go onto the shared client's DefaultRequestHeaders. They persist
				// for every later request on that client, not just this one.
				if ((expHeaders?.SafeCount() ?? 0) > 0)
				{
					var clientHeaders = _client.Value.DefaultRequestHeaders;
					expHeaders.ForEach(
						p =>
						{
							clientHeaders.Remove(p.Key);
							clientHeaders.Add(p.Key, p.Value);
						});
				}

				// Do the call
				var stopwatch = Stopwatch.StartNew();
				if (method == HttpMethod.Put)
				{
					resp = await _client.Value.PutAsync(fullUri, content)
					                     .ConfigureAwait(false);
				}
				else
				{
					if (method == HttpMethod.Post)
					{
						resp = await _client.Value.PostAsync(
								          fullUri,
								          content)
						                     .ConfigureAwait(false);
					}
					else
					{
						if (method == HttpMethod.Get)
						{
							try
							{
								resp = await _client.Value.GetAsync(fullUri)
								                     .ConfigureAwait(false);
							}
							catch (Exception exc)
							{
								Console.WriteLine(exc);
								throw;
							}
						}
						else if(method == HttpMethod.Delete)
						{
							resp = await _client.Value.DeleteAsync(fullUri)
							                     .ConfigureAwait(false);
						}
						else
						{
							throw new ArgumentException(logPrefix + " - Http Method supplied not supported");
						}
					}
				}

				var responseCode = resp.StatusCode;
				// A 400 is counted as a readable reply so the API's error body reaches the caller.
				// Other error codes return only the reason phrase.
				var allOk = responseCode is HttpStatusCode.OK or HttpStatusCode.BadRequest;
				var handled = false;
				switch (responseCode)
				{
					case HttpStatusCode.BadRequest:
					case HttpStatusCode.Unauthorized:
					case HttpStatusCode.PaymentRequired:
					case HttpStatusCode.Forbidden:
					case HttpStatusCode.NotFound:
					case HttpStatusCode.InternalServerError:
						_logger?.WarningCallerLog($"Unexpected status code {responseCode} - original call was: {fullUri}");
						if (breakOnError)
						{
							Debugger.Break();
						}
						break;
				}

				if (allOk || handled)
				{
					// Success or bad-request response from the API - unpack the body as normal
					var result = await resp.Content.ReadAsStringAsync()
					                       .ConfigureAwait(false);
					_logger?.ConditionalTraceCallerLog(
						traceType == TraceType.All,
						$"{logPrefix} - HTTP result has been read - elapsed={stopwatch.ElapsedMilliseconds} msecs");
					// Non-success codes (i.e. bad request) are tramsferred back as a success result code,
					// allowing them to be examined and stay consistent with the API. Is kept optional, in case
					// some circumstances need a real HTTP error code returned (Terminal errors).
					var code = _handleSoftFailureAsError
						           ? responseCode == HttpStatusCode.OK
							             ? HttpStatusCode.OK
							             : responseCode
						           : HttpStatusCode.OK;
					// An empty body falls back to the reason phrase and the real status. A 200
					// with no body therefore still reports OK.
					return result.HasValue(true)
						       ? (result, code, fullUriString)
						       : (resp.ReasonPhrase, resp.StatusCode, fullUriString);
				}

				// Error handling
				_logger?.ConditionalTraceCallerLog(
					traceType == TraceType.All,
					$"{logPrefix} - HTTP method has returned errored - elapsed={stopwatch.ElapsedMilliseconds} msecs");

				return (resp.ReasonPhrase, resp.StatusCode, fullUriString);
			}
			finally
			{
				// The response is disposed here, so its body must already be read into a string
				// before returning.
				content?.Dispose();
				resp?.Dispose();
			}
		}

		/// <summary>
		/// Monitors the network status and updates attributes and raises events relevant to the back-end API
		/// status as established by the network availability.
		/// </summary>
		protected void ActOnNetworkConnectionChange()
		{
			if (PhysicalNetworkAvailability)
			{
				MacAddress = NetworkHelper.GetLiveMacAddress();
				_logger?.InfoCallerLog("Network connected - MAC is " + MacAddress);
				OnNetworkConnected();
			}
			else
			{
				MacAddress = null;
				_logger?.InfoCallerLog("Network disconnected");
				OnNetworkDisconnected();
			}
		}

		/// <summary>
		/// Called when the network connection is established.
		/// </summary>
		protected abstract void OnNetworkConnected();

		/// <summary>
		/// Called when the network connection is lost.
		/// </summary>
		protected abstract void OnNetworkDisconnected();

		/// <summary>
		/// Creates an HTTP client on the supplied credentials
		/// </summary>
		/// <param name="username">Username to use for basic authentication.</param>
		/// <param name="password">Password to use for basic authentication.</param>
		private HttpClient CreateClient(string username = null, string password = null)
		{
			var handler = new HttpClientHandler
			{
				ServerCertificateCustomValidationCallback = (sender, cert, chain, sslPolicyErrors) =>
				{
					var message = new StringBuilder();
					message.AppendLine("Certificate Information follows:");
					message.AppendLine($"Sender: {sender}");
					message.AppendLine($"Certificate: {cert}");
					message.AppendLine($"Chain: {chain}");
					message.AppendLine($"SSL Policy Errors: {sslPolicyErrors}");
					_logger?.WarningCallerLog(
						message.ToString());
					// Every certificate check is logged as a warning, even when it passes. A
					// certificate is accepted only when there are no policy errors.
					return sslPolicyErrors == SslPolicyErrors.None;
				}
			};

			// ReSharper disable once TooManyChainedReferences - no way around it here, unfortunately
			var cl = new HttpClient(handler)
			{
				Timeout = ConnectionTimeout
			};
			
			var headers = cl.DefaultRequestHeaders;
			headers.ConnectionClose = false;
			if (_userAgent.HasValue(true))
			{
				headers.Add(
					"User-Agent",
					_userAgent);
			}

			headers
						.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue
						{
							Private = true,
							MustRevalidate = true,
							MaxAge = TimeSpan.FromMinutes(1),
						};
			// Basic authentication is added only when both the username and password have values.
			// Otherwise requests go out without an Authorization header.
			if (username.HasValue(true) && password.HasValue(true))
			{
				var authParams = Encoding.ASCII.GetBytes(username + ":" + password);

				headers
					.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(
					"Basic",
					Convert.ToBase64String(authParams));
			}

			// Constructor headers replace any defaults set above with the same name, such as
			// User-Agent. A null headers array would throw here.
			foreach (var pair in _headers)
			{
				headers.Remove(pair.Key);
				headers.Add(
					pair.Key,
					pair.Value);
			}

			_logger?.InfoCallerLog($"HttpClient request headers now: {string.Join(", ", headers.Select(h => h.Key))}");
			return cl;
		}

		/// <summary>
		/// Simple getter for a user-friendly server root location, reflective of the current
		/// host in use. Overridden in code for the derived client.
		/// </summary>
		/// <remarks>May be recalculated at runtime.</remarks>
		public abstract string ServerRoot { get; }

		/// <summary>
		/// Converters that the responses use to read JSON, such as interface types into their
		/// classes. None by default.
		/// </summary>
		protected virtual JsonConverter[] Converters => null;

		/// <summary>
		/// Default timeout for connections on newly created connections.
		/// </summary>
		protected abstract TimeSpan ConnectionTimeout { get; }
	}
}
