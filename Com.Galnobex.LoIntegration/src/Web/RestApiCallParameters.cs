using Com.Galnobex.Common.Definitions;
using Com.Galnobex.Common.Interfaces.Web;
using System;
using System.Collections.Generic;

namespace Com.Galnobex.LoIntegration.Web
{
	/// <summary>
	/// Class that holds instructions to <see cref="RestApiClientBase"/> for executing an API call
	/// </summary>
	public class RestApiCallParameters : IRestApiCallParameters
	{
		/// <summary>
		/// Provides a instance that can be used to bypass trace logging for an API call
		/// </summary>
		public static readonly IRestApiCallParameters NoTrace = new RestApiCallParameters { Trace = false };

		/// <summary>
		/// Provides a instance that can be used to only log errors for an API call
		/// </summary>
		public static readonly IRestApiCallParameters ErrorOnlyTrace = new RestApiCallParameters { TraceErrorsOnly = true };

		/// <summary>
		/// Provides a instance that can be used to break into the debugger when an API call fails
		/// </summary>
		public static readonly IRestApiCallParameters WithBreakOnError = new RestApiCallParameters { BreakOnError = true };

		/// <summary>
		/// Provides a instance that can be used to for default operation of an API call with no tracing
		/// </summary>
		public static readonly IRestApiCallParameters Default = new RestApiCallParameters();

		/// <summary>
		/// Typically using the above <see cref="NoTrace"/> property as the basis for constructing <see cref="IRestApiCallParameters"/>
		/// </summary>
		/// <param name="contentPairsGetter">A <see cref="Func{TResult}"/> which signature requires to be <c>IReadOnlyList{(string, string)}</c></param>
		/// <param name="resultAction">Action to take when a call returns successfully from a remote call or null.
		/// However, the method will return a value of true if the call succeeded (as determined by the called remote service).</param>
		/// <param name="retryTimeout">Retry timeout in seconds or 0 or less. A value greater than 1 will cause the API call to be repeated until it succeeds.</param>
		/// <param name="trace">If true, trace the call - enabled by default</param>
		/// <returns>A constructed new instance of <see cref="RestApiCallParameters"/> representing your information</returns>
		public static IRestApiCallParameters CreateWithProcessing(Func<IReadOnlyList<(string, string)>> contentPairsGetter, Func<IRestApiResponse, bool> resultAction = null,
			int retryTimeout = 0, bool trace = true)
		{
			// A retry timeout above 1 second means unlimited attempts (int.MaxValue) until
			// success; 0 or 1 means a single attempt.
			return new RestApiCallParameters { ContentPairsGetter = contentPairsGetter, ResultAction = resultAction, RetryTimeout = retryTimeout, MaxTryCount = retryTimeout > 1 ? int.MaxValue : 1, Trace = trace };
		}

		/// <summary>
		/// Typically using the above <see cref="NoTrace"/> property as the basis for constructing <see cref="IRestApiCallParameters"/>
		/// </summary>
		/// <param name="maxAttempts">Maximum number of attempts of the API call to the remote service - at least 1 is used</param>
		/// <param name="retryDelay">Retry delay in seconds or 0 or less if none required.</param>
		/// <returns>A constructed new instance of <see cref="RestApiCallParameters"/> representing your information</returns>
		public static IRestApiCallParameters CreateForFixedRetryCount(int maxAttempts, int retryDelay)
		{
			// maxAttempts of zero or less is raised to 1, so the call is always made at least
			// once.
			return new RestApiCallParameters { RetryTimeout = retryDelay, MaxTryCount = Math.Max(1, maxAttempts) };
		}

		/// <summary>
		/// Typically using the above <see cref="NoTrace"/> property as the basis for constructing <see cref="IRestApiCallParameters"/>
		/// </summary>
		/// <param name="msecsDelay">Debug delay in milliseconds</param>
		/// <param name="throwEx">throw an artificial exception after delay - false by default</param>
		/// <returns>A constructed new instance of <see cref="RestApiCallParameters"/> representing your information</returns>
		public static IRestApiCallParameters CreateForArtificialDelay(int msecsDelay, bool throwEx = false)
		{
			// The other properties keep their defaults: one attempt, no trace, alternate client
			// enabled.
			return new RestApiCallParameters
			{
				ArtificialDebugDelay = msecsDelay,
				ThrowArtificialException = throwEx
			};
		}

		#region IRestApiCallParameters members

		/// <summary>
		/// A <see cref="Func{TResult}"/> which returns a list of 2-tuples (KeyValuePair) of "string" that match parameter
		/// names and values for URLs that expect a broken out set of parameters relative to the API
		/// </summary>
		public Func<IReadOnlyList<(string, string)>> ContentPairsGetter { get; set; }

		/// <summary>
		/// Retry timeout in seconds
		/// </summary>
		public int RetryTimeout { get; set; }

		/// <summary>
		/// Action to take when a call returns successfully from a remote call or null.
		/// However, the method will return a value of true if the call succeeded (as determined by the called remote service).
		/// </summary>
		public Func<IRestApiResponse, bool> ResultAction { get; set; }

		/// <summary>
		/// Maximum number of attempts to retry the API call to the remote service
		/// </summary>
		public int MaxTryCount { get; set; } = 1;

		/// <summary>
		/// Artificial debug delay - must not be released with this set to a positive value - assumed 0 if not provided
		/// </summary>
		public int ArtificialDebugDelay { get; set; }

		/// <summary>
		/// Used with <see cref="ArtificialDebugDelay"/> - if true, throw an artificial exception after delay 
		/// </summary>
		public bool ThrowArtificialException { get; set; }

		/// <summary>
		/// If true, full protocol, name and machine are provided in the URI
		/// </summary>
		public bool UriIsFull { get; set; }

		/// <summary>
		/// If true, log calls to the RESTful service - VS Output window, console or other common loggers
		/// </summary>
		public bool Trace { get; set; }

		/// <summary>
		/// If true, only log errors (if Trace is True) - VS Output window, console or other common loggers
		/// </summary>
		public bool TraceErrorsOnly { get; set; }

		/// <summary>
		/// If true, place a break into the code when an API exception occurs
		/// </summary>
		public bool BreakOnError { get; set; }

		/// <summary>
		/// Direct payload - not used for Get operations
		/// </summary>
		public string Payload { get; set; }

		/// <summary>
		/// Payload type - not used for for Get operations
		/// </summary>
		public ContentType? PayloadType { get; set; }

		/// <summary>
		/// Headers. If any exist, has a Length greater than Zero.
		/// </summary>
		public HeaderPair[] Headers { get; set; }

		/// <summary>
		/// Delay in msecs after the RESTful call returns but before the observable completes - zero unless explicitly set
		/// </summary>
		public int PostReturnDelay { get; set; }

		/// <summary>
		/// By default, use the alternate client in the case that the first one fails
		/// </summary>
		public bool UseAltClient { get; set; } = true;

		#endregion
	}
}
