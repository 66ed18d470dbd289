/*
 * Click handlers for custom window chrome buttons: each finds the Window hosting the clicked
 * element and minimizes or closes it through small static helpers.
 */
using System.Windows;

public partial class ChromeButtonsResources : ResourceDictionary {
	public ChromeButtonsResources() {
	}

	public void OnMinimizeClick(object sender, RoutedEventArgs e) {
		// The sender must be a DependencyObject for the cast to succeed.
		SetWindowState(GetOwnerWindow((DependencyObject)sender), WindowState.Minimized);
	}

	public void OnCloseClick(object sender, RoutedEventArgs e) {
		CloseWindow(GetOwnerWindow((DependencyObject)sender));
	}

	internal static Window GetOwnerWindow(DependencyObject element) {
		return Window.GetWindow(element);
	}

	internal static void SetWindowState(Window window, WindowState state) {
		window.WindowState = state;
	}

	internal static void CloseWindow(Window window) {
		window.Close();
	}
}
