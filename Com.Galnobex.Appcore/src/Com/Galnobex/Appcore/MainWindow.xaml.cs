/*
 * Plain window that loads its XAML markup; the application base creates it at launch and sets its
 * content.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Com.Galnobex.Appcore;

public sealed partial class MainWindow : Window
{
    public MainWindow()
    {
        this.InitializeComponent();
    }
}
