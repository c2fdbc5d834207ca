using System.Windows.Controls;
using Com.Galnobex.LoIntegration.Pattern;
using Com.Galnobex.LoIntegration.ViewModel;

namespace Com.Galnobex.LoIntegration.Controls
{
	/// <summary>
	/// The browser with its address, script and page controls, as shown with -f.
	/// </summary>
	public partial class FullUiControl : UserControl
	{
		public FullUiControl()
		{
			InitializeComponent();
			DataContext = new WebTestViewModel(LoggerSource.Default, _browser, App.Arguments);
		}
	}
}
