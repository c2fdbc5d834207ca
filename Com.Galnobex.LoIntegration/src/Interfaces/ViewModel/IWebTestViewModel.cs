using System.Threading.Tasks;

namespace Com.Galnobex.LoIntegration.Interfaces.ViewModel
{
	/// <summary>
	/// The view model behind the browser controls.
	/// </summary>
	public interface IWebTestViewModel
	{
		/// <summary>
		/// Report the close to the callback URL, then close the main window.
		/// </summary>
		Task CloseRequestAsync();
	}
}
