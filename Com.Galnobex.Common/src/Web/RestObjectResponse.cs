using Com.Galnobex.Common.Definitions;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Common.Interfaces.Web;
using System.Text.Json.Serialization;

namespace Com.Galnobex.Common.Web
{
	/// <summary>
	/// Contains the container details for a REST API response.
	/// </summary>
	public class RestObjectResponse : IRestApiResponse
	{
		private readonly string _rawJson;
		private readonly JsonConverter[] _converters;

		/// <summary>
		/// Constructs an instance of the response container class.
		/// </summary>
		/// <param name="hdr">Embedded <see cref="ResponseHeader"/>.</param>
		/// <param name="rawJsonOrDesc">The raw JSON received on response, or the description of why
		/// the request failed.</param>
		/// <param name="converters">Converters that <see cref="Get{T}"/> reads the JSON with.</param>
		public RestObjectResponse(ResponseHeader hdr, string rawJsonOrDesc, JsonConverter[] converters = null)
		{
			_converters = converters ?? [];
			Header = hdr;
			// Error and Message both start as the return code, so a successful response still has
			// a non-null Error such as "OK". ForStringError then overwrites Error only.
			Error = Message = Header.ReturnCode;
			_rawJson = rawJsonOrDesc;
		}

		/// <summary>
		/// Constructs an instance of the response container for the indicated error because of circumstances beyond the
		/// underlying call in question.
		/// </summary>
		/// <param name="err">Error text.</param>
		/// <returns>Error container response object.</returns>
		public static IRestApiResponse ForStringError(string err) => new RestObjectResponse(new ResponseHeader(), null) { Error = err };

		/// <summary>
		/// Gets the response header object, if possible.
		/// </summary>
		public ResponseHeader Header { get; }

		/// <summary>
		/// Gets a message indicating the general result of a server call overall(success/fail). 
		/// </summary>
		public string Message { get; }
		/// <summary>
		/// Gets the raw JSON result (<code>null</code> if parsing was not possible).
		/// </summary>
		public string RawJson => _rawJson;

		/// <summary>
		/// Reads the raw JSON as <typeparamref name="T"/>, with the given converters in place of the
		/// response's own. Null when there is no JSON or it does not read.
		/// </summary>
		public T Get<T>(JsonConverter[] overrideConverters = null) where T : class
			=> _rawJson.FromJson<T>(overrideConverters ?? _converters);

		/// <summary>
		/// Reads the raw JSON as a list of <typeparamref name="T"/>.
		/// </summary>
		public List<T> GetList<T>(JsonConverter[] overrideConverters = null) where T : class
			=> Get<List<T>>(overrideConverters);

		/// <summary>
		/// Reads the raw JSON as <typeparamref name="T"/> and extracts a part of it; a new, empty
		/// part when the JSON does not read.
		/// </summary>
		public TE GetAndExtract<T, TE>(Func<T, TE> extractor, JsonConverter[] overrideConverters = null)
			where T : class
			where TE : class, new()
			=> Get<T>(overrideConverters) is { } graph ? extractor(graph) : new TE();

		/// <summary>
		/// Yields whether the remote API operation succeeded.
		/// </summary>
		public bool Success => Header?.Success ?? false;
		/// <summary>
		/// Indicates whether there is actually any raw data available to the consumer through the
		/// <see cref="RawJson"/> method, regardless of its validity or possibility.
		/// </summary>
		public bool IsDataAvailable => _rawJson.HasValue(true);
		/// <summary>
		/// Gets a description of the error that occurred, if possible.
		/// </summary>
		public override string ToString() => Success ? nameof(Success) : "Fail: " + Error;

		// Note: Also set from ForStringError after construction, so it needs a private setter
		/// <summary>
		/// Gets a description of an error if one was encountered.
		/// </summary>
		public string Error { get; private set; }
    }
}
