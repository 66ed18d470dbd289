/*
 * Window whose close is cancelled unless a boolean property on its ObservableBase data context,
 * named by a string from Module.ds, reads true.
 */
using System.ComponentModel;
using System.Windows;

public partial class LoginWindow2 : Window
{
	public LoginWindow2()
	{
		InitializeComponent();
	}

	private void Window_Closing(object sender, CancelEventArgs e)
	{
		SetCancel(e, !((ObservableBase)GetDataContext(this)).GetPropertyValue<bool>(Module.ds<string>(3556800409u)));
	}

	internal static object GetDataContext(FrameworkElement element)
	{
		return element.DataContext;
	}

	internal static void SetCancel(CancelEventArgs e, bool value)
	{
		e.Cancel = value;
	}
}
