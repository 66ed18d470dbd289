/*
 * Event handlers for the window chrome buttons defined in a dialog template. Each handler climbs
 * the logical Parent chain from the clicked button until it reaches an element whose
 * TemplatedParent is set. It treats that templated parent as the hosting Window and then closes
 * it, toggles it between maximized and normal, or toggles it between minimized and normal.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

public partial class DialogResources : ResourceDictionary
{
    private void button_close_Click(object sender, RoutedEventArgs e)
    {
        var button = (Button)sender;
        var frameworkElement = button.Parent as FrameworkElement;
        // The loop stops at the first ancestor created by a template; that element's
        // TemplatedParent is the window the template is applied to.
        while (frameworkElement.TemplatedParent == null)
        {
            frameworkElement = frameworkElement.Parent as FrameworkElement;
        }
        ((Window)frameworkElement.TemplatedParent).Close();
    }

    private void Window_Title_DragMove(object sender, RoutedEventArgs e)
    {
        var button = (Button)sender;
        var frameworkElement = button.Parent as FrameworkElement;
        while (frameworkElement.TemplatedParent == null)
        {
            frameworkElement = frameworkElement.Parent as FrameworkElement;
        }
        var window = (Window)frameworkElement.TemplatedParent;
        // A minimized or normal window becomes maximized, and only a maximized one returns to
        // normal.
        window.WindowState = window.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
    }

    private void button_minimise_Click(object sender, RoutedEventArgs e)
    {
        var button = (Button)sender;
        var frameworkElement = button.Parent as FrameworkElement;
        while (frameworkElement.TemplatedParent == null)
        {
            frameworkElement = frameworkElement.Parent as FrameworkElement;
        }
        var window = (Window)frameworkElement.TemplatedParent;
        // A maximized window becomes minimized, and a minimized one is restored to normal.
        window.WindowState = window.WindowState == WindowState.Minimized ? WindowState.Normal : WindowState.Minimized;
    }
}
