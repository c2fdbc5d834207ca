using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace word_to_pdf_converter;

public sealed partial class MainWindow : Window
{
    public MainWindow()
    {
        // The XAML declares no content; the application base assigns the page later.
        this.InitializeComponent();
    }
}
