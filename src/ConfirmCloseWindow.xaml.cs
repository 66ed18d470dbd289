/*
 * Blocks closing until a view-model flag allows it, and clears a native window style bit once the
 * window has loaded.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;

public partial class ConfirmCloseWindow : Window
{
    public ConfirmCloseWindow()
    {
        this.InitializeComponent();
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        nint handle = new WindowInteropHelper(this).Handle;
        // Reads the GWL_STYLE value, clears bit 0x80000, and writes it back.
        NativeMethods.SetWindowLong(handle, -16, NativeMethods.GetWindowLong(handle, -16) & -524289);
    }

    private void OnClosing(object sender, CancelEventArgs e)
    {
        // Cancels the close unless the flag on the ObservableBase is true; any other DataContext
        // type makes the cast throw.
        e.Cancel = !((ObservableBase)this.DataContext).GetPropertyValue<bool>(Module.dq<string>(1226298787U));
    }
}
