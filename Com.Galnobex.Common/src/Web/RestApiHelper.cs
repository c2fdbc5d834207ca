using System.Net;
using System.Text.Json.Serialization;
using Com.Galnobex.Common.Definitions;

namespace Com.Galnobex.Common.Web
{
	/// <summary>
	/// Contains helper functions for constructing, validating or otherwise using/handling REST API requests and responses.
	/// Not all of these methods convert responses into object models.
	/// </summary>
	public static class RestApiHelper
	{
		/// <summary>
		/// Converts raw response text into a generic response object.
		/// </summary>
		/// <param name="traceType">Tracing level of the call.</param>
		/// <param name="status">Status code from call.</param>
		/// <param name="rawJsonOrDesc">Raw JSON from response or error description from served response content.</param>
		/// <param name="maxDumpLength">Maximum length of JSON to dump in traces.</param>
		/// <returns>The raw response wrapped in the generic container class.</returns>
		public static Interfaces.Web.IRestApiResponse ConvertToObjectResponse(
			TraceType traceType,
			HttpStatusCode status,
			string rawJsonOrDesc,
			int maxDumpLength,
			JsonConverter[] converters = null)
		{
			string converted = null;
			// ReturnCode is the status name, for example "OK" or "NotFound". Value is the status
			// name on success and the error description from the body on failure.
			var hdr = new ResponseHeader() { ReturnCode = status.ToString(), StatusCode = status, Value = status.ToString() };
			if (hdr.Success)
			{
				// Body text is kept only on success. For a failed status, RawJson is null, so
				// IsDataAvailable is false.
				converted = rawJsonOrDesc;
			}
			else
			{
				hdr.Value = rawJsonOrDesc;
			}

			return new RestObjectResponse(hdr, converted, converters);
		}

		/// <summary>
		/// Gets a message that is most telling of why the header/response indicates a failure.
		/// The return value shouldn't be <code>null</code>.
		/// </summary>
		/// <param name="self">Hook.</param>
		/// <returns>Message/description of why the response had the value or status that it does.</returns>
		public static string ExtractFullMessage(this ResponseHeader self)
		{
			// This never returns null. Both a missing header and a missing Value fall back to
			// fixed text.
			if (self == null)
			{
				return "No response available";
			}

			// Value is the message the exception path in the client fills in, so for exceptions
			// this gives the cascading or timeout text.
			return self.Value ?? "No further information available";
		}
	}
}
