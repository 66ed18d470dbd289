/*
 * A user control with no code logic beyond loading its XAML.
 */
using System.Windows.Controls;

public partial class PlaceholderView : UserControl
{
    public PlaceholderView()
    {
        this.InitializeComponent();
    }
}
