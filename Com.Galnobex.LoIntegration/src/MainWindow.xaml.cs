/*
 * Sizes the main window to 85 percent of the primary screen and fills it with the full or minimal
 * control chosen by the startup arguments. It also passes window closing on to that control's view
 * model.
 */
using System.Windows;
using System.Windows.Controls;
using Com.Galnobex.LoIntegration.Controls;
using Com.Galnobex.LoIntegration.Extensions;
using Com.Galnobex.LoIntegration.Interfaces.ViewModel;

namespace Com.Galnobex.LoIntegration
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            Height = SystemParameters.PrimaryScreenHeight * 0.85;
            Width = SystemParameters.PrimaryScreenWidth * 0.85;

            this.ForceToForeground();

            if (App.Arguments.IsFullUi) _cc.Content = new FullUiControl();
            else _cc.Content = new MinimumUiControl();

            Closing += async (_,_) =>
            {
				// Only a view model implementing IWebTestViewModel gets the close request; any
				// other view model closes without it.
				if (((UserControl)_cc.Content).DataContext is IWebTestViewModel vm)
                    await vm.CloseRequestAsync();
            };
		}
	}
}
