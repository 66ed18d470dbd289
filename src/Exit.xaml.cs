using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;

/// <summary>
/// Interaction logic for Exit.xaml
/// </summary>
public partial class ComponentWindow : Window
{
    /// <summary>
    /// Window type for Exit.xaml; adds no behaviour beyond its markup.
    /// </summary>
    public ComponentWindow()
    {
        // Loads Exit.xaml; must run before any element is touched.
        InitializeComponent();
    }
}
