/*
 * A user control whose code only loads the layout defined in its XAML.
 */
using System.Windows.Controls;

public partial class ShellView : UserControl
{
    public ShellView()
    {
        this.InitializeComponent();
    }
}
