using Com.Galnobex.Common.Definitions;
using Com.Galnobex.Common.Extensions;
using System.Net.Http.Headers;

namespace Com.Galnobex.Common.Interfaces.Web
{
    /// <summary>
    /// Settings for a single REST call, covering retries, delays, tracing and payload.
    /// </summary>
    public interface IRestApiCallParameters
    {
          /// <summary>
          /// A debug-only delay in milliseconds; zero adds no wait.
          /// </summary>
          int ArtificialDebugDelay { get; }                                  // The Task.Delay milliseconds delay for debugging to emulate delays in a remote source
        int PostReturnDelay { get; }                                       // after result is returned - how many milliseconds wait before sending the next Async REST API call
        /// <summary>
        /// A getter is used rather than a fixed list so that fresh content pairs can be built for
        /// each retry attempt.
        /// </summary>
        Func<IReadOnlyList<(string Key, string Value)>> ContentPairsGetter { get; } // A function to get content pairs - which are required in multiple retries
        /// <summary>
        /// Counts every attempt, the first one included, made while waiting for a 200 response.
        /// </summary>
        int MaxTryCount { get; }                                           // How many times we will try for a 200 response
        /// <summary>
        /// A true return tells the caller that the result was handled and a refresh is needed.
        /// </summary>
        Func<IRestApiResponse, bool> ResultAction { get; }                 // If set, this function is called when a successul response is received - and return true if the result is processed and a refresh But required. 
        /// <summary>
        /// The wait between one failed attempt and the next.
        /// </summary>
        int RetryTimeout { get; }                                          // How long to wait between retries
        bool ThrowArtificialException { get; set; }                        // If true then a debug exception is artificially triggered when called by IRestApiClient
        /// <summary>
        /// When true, the Uri is used exactly as given and the configured host and port are
        /// ignored.
        /// </summary>
        bool UriIsFull { get; }                                            // If true then the Uri contains the full address ( thus overriding any remote IP or port number )
        bool BreakOnError { get; set; }                                    // when debugging break on observed API Errors
        bool Trace { get; }                                                // if true then rest API tracing is emitted
        /// <summary>
        /// Only matters when Trace is on; successful calls are then left out of the trace.
        /// </summary>
        bool TraceErrorsOnly { get;  }                                     // if true - then only errors are emitted if tracing is on.  

        string                                    Payload     { get; set; }          // The content payload ( default, nothing )
        /// <summary>
        /// Stays null whenever Payload is empty, so no content type is sent.
        /// </summary>
        ContentType?                              PayloadType { get; set; }          // The content payload type ( default; null, when there is no content payload )
        HeaderPair[]                              Headers     { get; set; }          // Any special headers? ( default, nothing )
    }
}
