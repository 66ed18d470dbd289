/*
 * A WPF window with no behaviour beyond loading its XAML layout.
 */
using System.Windows;

public partial class MainWindow4 : Window
{
	public MainWindow4()
	{
		// Named XAML elements stay null until this call runs.
		InitializeComponent();
	}
}
