/*
 * Once loaded, the window starts a background thread that polls Shift through the dispatcher. If
 * Shift is held at load, the thread flashes the window and shows another title until Shift is
 * released. It then restores the title, stops flashing and reactivates the window. Closing depends
 * on the data context's CanClose property, and the remaining handlers move the window, change its
 * state or capture a key name.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Keys = System.Windows.Forms.Keys;

public partial class MainWindow5 : Window
{
	public MainWindow5()
	{
		InitializeComponent();
	}

	private void OnLoaded(object sender, RoutedEventArgs e)
	{
		// The handle and title are taken here on the UI thread, so the worker can restore the
		// title from this copy later.
		IntPtr handle = new WindowInteropHelper(this).Handle;
		string title = Title;
		new Thread(() =>
		{
			// Keyboard state can only be read on the UI thread, so every check is marshalled with
			// a blocking Invoke.
			bool shiftPressed = false;
			Application.Current.Dispatcher.Invoke(() =>
			{
				shiftPressed = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
			});
			if (shiftPressed)
			{
				Application.Current.Dispatcher.Invoke(() =>
				{
					NativeMethods.FlashWindowInfo info = default(NativeMethods.FlashWindowInfo);
					info.hwnd = handle;
					info.dwFlags = 7u;
					info.uCount = 3u;
					info.dwTimeout = 0u;
					// cbSize is filled from the marshalled struct size, which FlashWindowEx needs
					// before it will act.
					info.cbSize = Convert.ToUInt32(Marshal.SizeOf(info));
					NativeMethods.FlashWindowEx(ref info);
				});
			}
			// The loop runs until Shift is released, polling every 100 ms. If Shift was never
			// held, the first pass restores the title and exits.
			while (true)
			{
				shiftPressed = false;
				Application.Current.Dispatcher.Invoke(() =>
				{
					shiftPressed = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
				});
				if (!shiftPressed)
				{
					Application.Current.Dispatcher.Invoke(() =>
					{
						Title = title;
						NativeMethods.FlashWindowInfo info = default(NativeMethods.FlashWindowInfo);
						info.hwnd = handle;
						info.cbSize = Convert.ToUInt32(Marshal.SizeOf(info));
						// Zero flags on the same handle stop the flashing started above.
						info.dwFlags = 0u;
						info.uCount = uint.MaxValue;
						info.dwTimeout = 0u;
						NativeMethods.FlashWindowEx(ref info);
					});
					break;
				}
				Application.Current.Dispatcher.Invoke(() =>
				{
					Title = "Ultimate RPH by Bratevan";
				});
				Thread.Sleep(100);
			}
			Thread.Sleep(100);
			Application.Current.Dispatcher.Invoke(() =>
			{
				if (!IsFocused)
				{
					Activate();
					Focus();
					BringIntoView();
				}
			});
		}).Start();
	}

	private void OnClosing(object sender, CancelEventArgs e)
	{
		// Closing goes ahead only when CanClose is true; otherwise the close is cancelled and the
		// exit command is queued.
		e.Cancel = !((ObservableBase)DataContext).GetPropertyValue<bool>("CanClose");
		if (e.Cancel)
		{
			// Posting from a separate thread lets the exit command run after this Closing
			// handler has returned.
			new Thread(() =>
			{
				Application.Current.Dispatcher.Invoke(new Action(InvokeAutoUpdate));
			}).Start();
		}
	}

	private void CloseButton_Click(object sender, RoutedEventArgs e)
	{
		Close();
	}

	private void MaximizeButton_Click(object sender, RoutedEventArgs e)
	{
		WindowState = (WindowState != WindowState.Maximized) ? WindowState.Maximized : WindowState.Normal;
	}

	private void MinimizeButton_Click(object sender, RoutedEventArgs e)
	{
		WindowState = (WindowState != WindowState.Minimized) ? WindowState.Minimized : WindowState.Normal;
	}

	private void KeyTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
	{
		// Keys pressed with Alt arrive as Key.System, so the real key is read from SystemKey. Its
		// virtual-key code is then shown by its Keys name, for example "F5". Marking the event
		// handled keeps the character out of the box.
		Keys key = (Keys)KeyInterop.VirtualKeyFromKey((e.Key != Key.System) ? e.Key : e.SystemKey);
		((TextBox)sender).Text = key.ToString();
		e.Handled = true;
	}

	private void DragImage_PreviewMouseDown(object sender, MouseButtonEventArgs e)
	{
		// DragMove needs the left button held down, so presses of other buttons are ignored.
		if (e.LeftButton == MouseButtonState.Pressed)
			DragMove();
	}

	private void InvokeAutoUpdate()
	{
		((ObservableBase)DataContext).InvokeCommand("ExitCommand", null);
	}
}
