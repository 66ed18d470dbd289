/*
 * A window whose content and behavior come entirely from its XAML.
 */
using System.Windows;

public partial class LoginWindow : Window
{
    public LoginWindow()
    {
        this.InitializeComponent();
    }
}
