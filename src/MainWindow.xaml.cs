/*
 * Shows the main window, flashes it on load while Shift is held, turns key presses in a text box
 * into key names, and can veto closing. On load a worker thread polls Shift through the dispatcher
 * and swaps the title while Shift stays down. When Shift is released it restores the title, stops
 * flashing and activates the window. Closing is cancelled unless a data-context flag is true, and
 * a cancelled close invokes a command afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.ComponentModel;
using System.Windows.Interop;
using System.Runtime.InteropServices;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }

    private void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        // Handle and Title are read here on the UI thread, so the worker keeps the original title
        // to restore later.
        var flashThread = new Thread(
            new FlashWorker { Owner = this, WindowHandle = new WindowInteropHelper(this).Handle, Title = Title }.Run);
        flashThread.Start();
    }
    private void MainWindow_Closing(object sender, CancelEventArgs e)
    {
        // Closing goes ahead only when the data context's boolean property is true.
        e.Cancel = !((ObservableBase)DataContext).GetPropertyValue<bool>(Module.dp<string>(3668118263u));

        if (e.Cancel)
        {
            // The worker's Invoke cannot run while the UI thread is still in this handler, so the
            // command runs after Closing returns.
            new Thread(RequestClose).Start();
        }

        void RequestClose()
        {
            Application.Current.Dispatcher.Invoke(new Action(() => ((ObservableBase)DataContext).InvokeCommand(Module.ds<string>(4261645676u), null)));
        }
    }

    private void KeyTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        Key key = e.Key;
        // With Alt held, WPF reports Key.System and puts the real key in SystemKey; for example
        // Alt+F shows "F".
        if (e.Key == Key.System)
        {
            key = e.SystemKey;
        }
        var keys = (System.Windows.Forms.Keys)KeyInterop.VirtualKeyFromKey(key);
        ((TextBox)sender).Text = keys.ToString();
        // Marking the key handled keeps the typed character from also being inserted.
        e.Handled = true;
    }

    private sealed class FlashWorker
    {
        public MainWindow Owner;
        public IntPtr WindowHandle;
        public string Title;

        /// <summary>
        /// Runs off the UI thread, so every keyboard read and window change goes through
        /// InvokeOnUi.
        /// </summary>
        internal void Run()
        {
            bool shiftHeld = false;
            InvokeOnUi(() => shiftHeld = IsShiftDown());
            if (shiftHeld)
            {
                InvokeOnUi(FlashWindow);
            }
            // If Shift is not held at the start, this exits at once, yet the title is still
            // restored and focus taken.
            while (true)
            {
                shiftHeld = false;
                InvokeOnUi(() => shiftHeld = IsShiftDown());
                if (!shiftHeld)
                {
                    break;
                }
                InvokeOnUi(ResetTitle);
                Thread.Sleep(100);
            }
            InvokeOnUi(RestoreTitle);
            Thread.Sleep(100);
            InvokeOnUi(FocusWindow);
        }

        internal void FlashWindow()
        {
            var info = new NativeMethods.FlashWindowInfo
            {
                hwnd = WindowHandle,
                dwFlags = 7u,
                uCount = 3u,
                dwTimeout = 0u
            };
            // FlashWindowEx needs cbSize set to the struct's own size.
            info.cbSize = Convert.ToUInt32(Marshal.SizeOf(info));
            NativeMethods.FlashWindowEx(ref info);
        }

        internal void RestoreTitle()
        {
            Owner.Title = Title;
            var info = new NativeMethods.FlashWindowInfo
            {
                hwnd = WindowHandle,
                dwFlags = 0u,
                uCount = uint.MaxValue,
                dwTimeout = 0u
            };
            info.cbSize = Convert.ToUInt32(Marshal.SizeOf(info));
            NativeMethods.FlashWindowEx(ref info);
        }

        internal void ResetTitle()
        {
            Owner.Title = Module.dq<string>(894423077u);
        }

        internal void FocusWindow()
        {
            // Skips activation when the window already has focus.
            if (!Owner.IsFocused)
            {
                Owner.BringIntoView();
                Owner.Focus();
                Owner.Activate();
            }
        }

        private static bool IsShiftDown()
        {
            return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
        }

        private static void InvokeOnUi(Action action)
        {
            Application.Current.Dispatcher.Invoke(action);
        }
    }
}
