/*
 * Holds the Window a dialog drives and shows it modally, passing back the window's ShowDialog
 * result of true, false or null.
 */
using System.Windows;

public abstract class DialogWindowBase : ObservableBase
{
    private Window view;

    protected DialogWindowBase(Window window)
    {
        view = window;
    }

    public Window View
    {
        get { return view; }
        private set
        {
            view = value;
            RaisePropertyChanged(nameof(View));
        }
    }

    public virtual bool? ShowDialog()
    {
        return ShowWindowDialog(view);

    }

    internal static bool? ShowWindowDialog(Window window)
    {
        return window.ShowDialog();
    }
}
