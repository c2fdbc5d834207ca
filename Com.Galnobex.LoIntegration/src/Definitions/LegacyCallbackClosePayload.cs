using System.Text.Json.Serialization;

namespace Com.Galnobex.LoIntegration.Definitions
{
	/// <summary>
	/// What is posted to the callback URL when the browser closes.
	/// </summary>
	public class LegacyCallbackClosePayload
	{
		public LegacyCallbackClosePayload(string url)
		{
			Url = url;
		}

		[JsonPropertyName("url")]
		public string Url { get; }

		[JsonPropertyName("state")]
		public string State => "closed";
	}
}
