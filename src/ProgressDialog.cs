using System;
using System.Threading;
using System.Windows;

/// <summary>
/// Progress shown in a SpinnerWindow while work runs on a worker thread.
/// </summary>
public class ProgressDialog : DialogWindowBase
{
    private string title;

    private string subTitle;

    private string status;

    private double progress;

    private bool canClose;

    public ProgressDialog(Window window) : base(window)
    {
    }

    public string Title
    {
        get { return title; }
        set
        {
            title = value;
            RaisePropertyChanged(nameof(Title));
        }
    }

    public string SubTitle
    {
        get { return subTitle; }
        set
        {
            subTitle = value;
            RaisePropertyChanged(nameof(SubTitle));
        }
    }

    public string Status
    {
        get { return status; }
        set
        {
            status = value;
            RaisePropertyChanged(nameof(Status));
        }
    }

    public double Progress
    {
        get { return progress; }
        set
        {
            progress = value;
            RaisePropertyChanged(nameof(Progress));
        }
    }

    public bool CanClose
    {
        get { return canClose; }
        set
        {
            canClose = value;
            RaisePropertyChanged(nameof(CanClose));
        }
    }

    /// <summary>
    /// Blocks until the work has finished: the worker sets CanClose and closes the view on the
    /// dispatcher once the work returns.
    /// </summary>
    internal static void RunWithProgress(string title, string subTitle, Action<ProgressDialog> work)
    {
        SpinnerWindow window = new SpinnerWindow();
        ProgressDialog dialog = new ProgressDialog(window);
        window.DataContext = dialog;
        dialog.Title = title;
        dialog.SubTitle = subTitle;
        new Thread(() =>
        {
            work(dialog);
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                dialog.CanClose = true;
                dialog.View.Close();
            }));
        }).Start();
        dialog.ShowDialog();
    }
}
