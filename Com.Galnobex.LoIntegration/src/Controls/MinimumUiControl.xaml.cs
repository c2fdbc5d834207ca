using System.Windows.Controls;
using Com.Galnobex.LoIntegration.Pattern;
using Com.Galnobex.LoIntegration.ViewModel;

namespace Com.Galnobex.LoIntegration.Controls
{
	/// <summary>
	/// The browser alone, as shown without -f.
	/// </summary>
	public partial class MinimumUiControl : UserControl
	{
		public MinimumUiControl()
		{
			InitializeComponent();
			DataContext = new WebTestViewModel(LoggerSource.Default, _browser, App.Arguments);
		}
	}
}
