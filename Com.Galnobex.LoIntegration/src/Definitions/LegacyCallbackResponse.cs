namespace Com.Galnobex.LoIntegration.Definitions
{
	/// <summary>
	/// The callback URL's answer to a page load, a script callback or a close.
	/// </summary>
	public class LegacyCallbackResponse : ApiPostResult
	{
	}
}
