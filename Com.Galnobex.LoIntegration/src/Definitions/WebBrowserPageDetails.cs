using System.Text.Json.Serialization;

namespace Com.Galnobex.LoIntegration.Definitions
{
	/// <summary>
	/// A page or frame as the browser loaded it: its address and its HTML.
	/// </summary>
	public class WebBrowserPageDetails
	{
		public WebBrowserPageDetails(string url, string html)
		{
			Url = url;
			Html = html;
		}

		[JsonPropertyName("url")]
		public string Url { get; }

		[JsonPropertyName("html")]
		public string Html { get; }

		public override string ToString() => Url;
	}
}
