/*
 * Shows a progress dialog while an update check runs on a background thread. ShowDialog starts
 * DoWork and then blocks in the modal dialog. DoWork reports progress through Status and compares
 * the configured and server launcher versions. It then either reports an available update or asks
 * the Updater to check, passing UpdateStatus as the progress callback. When the work ends, the
 * dialog is allowed to close and is closed on the UI thread.
 */
using System;
using System.Threading;
using System.Windows;

public sealed class UpdateCheckPage : ProgressDialog
{
    public UpdateCheckPage(Window window) : base(window)
    {
        this.Title = Properties.Resources.DataLoadingWindow_WindowTitle0;
        this.SubTitle = Properties.Resources.DataLoadingWindow_Description0;
    }

    public override bool? ShowDialog()
    {
        // The thread starts first because the base ShowDialog does not return until the window
        // closes.
        new Thread(this.DoWork).Start();
        return base.ShowDialog();
    }

    private void DoWork()
    {
        this.Status = Properties.Resources.DataLoadingWindow_Downloading0;
        Thread.Sleep(500);

        var configuredVersion = LauncherApp.ConfiguredVersion;
        var serverVersion = LauncherApp.ConfiguredLauncherVersion;

        // After the failure message and its pause, execution still continues to the version-pair
        // check.
        if (configuredVersion == null || serverVersion == null)
        {
            this.Status = Properties.Resources.DataLoadingWindow_FailedConnectToServerError;
            Thread.Sleep(2000);
        }

        if (Updater.ContainsVersionPair(configuredVersion, serverVersion))
        {
            this.Status = Properties.Resources.DataLoadingWindow_UpdaterUpdateAvailable0;
            Thread.Sleep(2000);
        }
        else
        {
            try
            {
                Updater.CheckForUpdates(new Action<string>(this.UpdateStatus));
                this.Status = Properties.Resources.DataLoadingWindow_CheckPleaseWait0;
                Thread.Sleep(1000);
            }
            catch (Exception e)
            {
                DialogHelper.ShowConfirmation("An error occurred while loading: " + e.ToString(), Properties.Resources.DataLoadingWindow_ExceptionWhenLoadingTitle0, MessageBoxButton.OK, MessageBoxImage.Hand, 0, false);
            }
        }

        // Continue
        Application.Current.Dispatcher.Invoke(() =>
        {
            this.CanClose = true;
            this.View.Close();
        });
    }

    private void UpdateStatus(string status)
    {
        Application.Current.Dispatcher.Invoke(() => { this.Status = status; });
    }
}
