/*
 * WinUI page that loads its XAML markup on construction and holds an assignable desktop app view
 * model.
 */
namespace Com.Galnobex.DtAppCore.Views
{
    /// <summary>
    /// TestingMainView
    /// </summary>
    public sealed partial class TestingMainView : Microsoft.UI.Xaml.Controls.Page
    {
        public TestingMainView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Stays null until a caller assigns it, because the constructor never sets it.
        /// </summary>
        public Com.Galnobex.DtAppCore.Interfaces.ViewModel.IDesktopAppViewModel ViewModel { get; set; }
    }
}
