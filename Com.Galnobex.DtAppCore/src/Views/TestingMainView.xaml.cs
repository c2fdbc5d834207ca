namespace Com.Galnobex.DtAppCore.Views
{
    /// <summary>
    /// TestingMainView
    /// </summary>
    public sealed partial class TestingMainView : global::Microsoft.UI.Xaml.Controls.Page
    {
        public TestingMainView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Set before the page loads; x:Bind won't see later replacement.
        /// </summary>
        public global::Com.Galnobex.DtAppCore.Interfaces.ViewModel.IDesktopAppViewModel ViewModel { get; set; }
    }
}
