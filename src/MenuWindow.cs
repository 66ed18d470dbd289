/*
 * Menu window that hides its caption's system menu once loaded, cancels closing until a
 * data-context flag reads true, and turns Ctrl+C into a command on its ObservableBase data
 * context.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

public partial class MenuWindow : Window
{
	public MenuWindow()
	{
		InitializeComponent();
	}

	private void Window_Loaded(object sender, RoutedEventArgs e)
	{
		IntPtr hwnd = GetWindowHandle(CreateWindowHelper(this));
		// -16 is GWL_STYLE and -524289 is ~0x80000, so this clears WS_SYSMENU and removes the
		// caption's icon and buttons; the handle exists by Loaded, so the change can be made here.
		NativeMethods.SetWindowLong(hwnd, -16, NativeMethods.GetWindowLong(hwnd, -16) & -524289);
	}

	private void Window_Closing(object sender, CancelEventArgs e)
	{
		SetCancel(e, !((ObservableBase)GetDataContext(this)).GetPropertyValue<bool>(Module.dq<string>(1661937266u)));
	}

	private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
	{
		// HasFlag only checks that Control is among the held modifiers, so Ctrl+Shift+C also
		// fires, and PreviewKeyDown sees the key before focused child controls do.
		if (GetKey(e) == Key.C && HasModifierFlag(GetModifierKeys(), ModifierKeys.Control))
		{
			((ObservableBase)GetDataContext(this)).InvokeCommand(Module.dq<string>(2268953068u), null);
		}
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

	internal static Key GetKey(KeyEventArgs e)
	{
		return e.Key;
	}

	internal static ModifierKeys GetModifierKeys()
	{
		return Keyboard.Modifiers;
	}

	internal static bool HasModifierFlag(Enum value, Enum flag)
	{
		return value.HasFlag(flag);
	}
}
