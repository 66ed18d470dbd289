/*
 * Spinner window that, once loaded, clears WS_SYSMENU (bit 0x80000 of the GWL_STYLE value at index
 * -16) to drop the caption buttons, and cancels each close attempt while the Module.ds-named
 * boolean on its ObservableBase data context is false.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;

public partial class SpinnerWindow : Window
{
	public SpinnerWindow()
	{
		InitializeComponent();
	}

	private void Window_Loaded(object sender, RoutedEventArgs e)
	{
		IntPtr hwnd = GetWindowHandle(CreateWindowHelper(this));
		NativeMethods.SetWindowLong(hwnd, -16, NativeMethods.GetWindowLong(hwnd, -16) & -524289);
	}

	private void Window_Closing(object sender, CancelEventArgs e)
	{
		// Example: the property reads false, Cancel becomes true and the window stays open.
		SetCancel(e, !((ObservableBase)GetDataContext(this)).GetPropertyValue<bool>(Module.ds<string>(839230882u)));
	}

	internal static WindowInteropHelper CreateWindowHelper(Window window)
	{
		return new WindowInteropHelper(window);
	}

	internal static IntPtr GetWindowHandle(WindowInteropHelper helper)
	{
		return helper.Handle;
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
