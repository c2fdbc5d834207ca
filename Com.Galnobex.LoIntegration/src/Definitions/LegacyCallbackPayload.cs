using System.Text.Json.Serialization;

namespace Com.Galnobex.LoIntegration.Definitions
{
	/// <summary>
	/// What is posted to the callback URL when a page has loaded or its script has called back.
	/// </summary>
	public class LegacyCallbackPayload
	{
		/// <param name="callbackParameter">The script's value, base64 encoded; null for a page load.</param>
		/// <param name="mainPage">The loaded page.</param>
		/// <param name="frames">The page's frames.</param>
		public LegacyCallbackPayload(string callbackParameter, WebBrowserPageDetails mainPage, WebBrowserPageDetails[] frames)
		{
			CallbackParameter = callbackParameter;
			MainPage = mainPage;
			Frames = frames;
		}

		[JsonPropertyName("callbackParameter")]
		public string CallbackParameter { get; }

		[JsonPropertyName("mainPage")]
		public WebBrowserPageDetails MainPage { get; }

		[JsonPropertyName("frames")]
		public WebBrowserPageDetails[] Frames { get; }
	}
}
