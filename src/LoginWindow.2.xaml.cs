using System.Windows;
using System.Windows.Controls;

/// <summary>
///     Interaction logic for LoginWindow.xaml
/// </summary>
public partial class MainWindow3 : Window
{
    /// <summary>
    /// Creates the window declared in LoginWindow.xaml with its three buttons.
    /// </summary>
    public MainWindow3()
    {
        this.InitializeComponent();
    }
}
