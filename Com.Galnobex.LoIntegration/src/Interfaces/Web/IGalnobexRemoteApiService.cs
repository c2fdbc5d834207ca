using System.Threading.Tasks;
using Com.Galnobex.LoIntegration.Definitions;

namespace Com.Galnobex.LoIntegration.Interfaces.Web
{
	/// <summary>
	/// The calls to the callback URL the program was started with.
	/// </summary>
	public interface IGalnobexRemoteApiService
	{
		/// <summary>
		/// Report a page load (no callback parameter) or a script callback; the answer may hold
		/// JavaScript to inject. Null when there is no URL or no network.
		/// </summary>
		Task<LegacyCallbackResponse> CallbackFromLegacyRequestAsync(string url, string callbackParameter, WebBrowserPageDetails mainPage, params WebBrowserPageDetails[] frames);

		/// <summary>
		/// Report that the browser is closing.
		/// </summary>
		Task CallbackWithCloseAsync(string url);
	}
}
