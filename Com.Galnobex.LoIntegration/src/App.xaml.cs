/*
 * Parses the command line once at startup into a static Arguments object, set before
 * base.OnStartup runs.
 */
using Com.Galnobex.LoIntegration.Arguments;
using Com.Galnobex.LoIntegration.Interfaces.Arguments;
using System.Windows;

namespace Com.Galnobex.LoIntegration
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
		public static IAppArguments Arguments { get; private set; }

		protected override void OnStartup(StartupEventArgs e)
		{
			Arguments = new AppArguments(e.Args);
            base.OnStartup(e);
		}
	}
}
