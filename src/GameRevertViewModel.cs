/*
 * Presents one game and game launcher version pair that the user can revert to or reinstall,
 * compared against the versions configured in LauncherApp. Flags such as IsCurrentVersion,
 * IsUpgrade and CanRevert read that configuration and Updater, so RefreshVersionState must be
 * called when either changes. Revert may first offer a tool update, then marks IsReverting and
 * runs Updater.TryUpdate on a new thread, sending status text and the final RevertCompleted event
 * back through the application dispatcher. Delete, after confirmation, installs the selected
 * package under a progress dialog and then raises UpdateFinished.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Version = System.Version;

public sealed class GameRevertViewModel : ObservableBase
{
    private Version _gameVersion;
    private Version _gameLauncherVersion;
    private ICommand _DeleteCanClick;
    private ICommand _revertCanClick;
    private bool _isReverting;
    private string _status;

    /// <summary>
    /// Takes the range's Minimum as the game version and its Maximum as the game launcher version.
    /// </summary>
    public GameRevertViewModel(VersionRange versionRange)
        : this(versionRange.Minimum, versionRange.Maximum)
    {
    }
    public GameRevertViewModel(Version gameVersion, Version gameLauncherVersion)
    {
        _gameVersion = gameVersion;
        _gameLauncherVersion = gameLauncherVersion;

        _DeleteCanClick = new RelayCommand(
            DeleteExecute,
            _ => !Updater.IsUpdating,
            null,
            Array.Empty<string>()
        );
        // This command is built with the view model and the CanRevert name, unlike the delete
        // command, which gets null and no names.
        _revertCanClick = new RelayCommand(
            RevertExecute,
            _ => CanRevert,
            this,
            new[] { nameof(CanRevert) }
        );
    }

    public event EventHandler RevertCompleted;
    public event EventHandler UpdateFinished;
    public Version GameVersion
    {
        get { return _gameVersion; }
        set { _gameVersion = value; RaisePropertyChanged(nameof(GameVersion)); RaisePropertyChanged(nameof(GameVersionText)); }
    }
    public Version GameLauncherVersion
    {
        get { return _gameLauncherVersion;}
        set { _gameLauncherVersion = value; RaisePropertyChanged(nameof(GameLauncherVersion)); RaisePropertyChanged(nameof(GameLauncherVersionText)); }
    }
    public bool CanRevert
    {
        get
        {
            // The local named debugging holds Updater.IsUpdating; while an update runs, revert is
            // always disabled.
            bool debugging = Updater.IsUpdating;
            bool isCurrentVersion = IsCurrentVersion;
            if (!debugging)
            {
                return !isCurrentVersion;
            }
            return false;
        }
    }
    /// <summary>
    /// True when the game version's Build number appears in LauncherApp.ExcludedIds.
    /// </summary>
    public bool IsSupported => LauncherApp.ExcludedIds.Contains(GameVersion.Build);
    public bool IsNotSupported => !IsSupported;
    public string GameVersionText => GameVersion.ToString();
    public string GameLauncherVersionText => GameLauncherVersion.ToString();
    public bool IsCurrentVersion
    {
        get
        {
            // Both versions must match the configuration; a matching game version with a different
            // launcher version gives false.
            if (GameVersion == LauncherApp.ConfiguredVersion)
            {
                return GameLauncherVersion == LauncherApp.ConfiguredLauncherVersion;
            }
            return false;
        }
    }
    public bool IsNotCurrentVersion => !IsCurrentVersion;
    public bool IsUpgrade
    {
        get
        {
            // A higher game version is enough; otherwise only a higher launcher version counts, so
            // game 1.0 against configured 2.0 with launcher 3.0 against configured 2.0 still gives
            // true.
            if (!(GameVersion > LauncherApp.ConfiguredVersion))
            {
                return GameLauncherVersion > LauncherApp.ConfiguredLauncherVersion;
            }
            return true;
        }
    }
    public bool IsReverting
    {
        get { return _isReverting; }
        private set { _isReverting = value; RaisePropertyChanged(nameof(IsReverting)); RaisePropertyChanged(nameof(IsNotReverting)); }
    }
    public string Status
    {
        get { return _status; }
        set { _status = value; RaisePropertyChanged(nameof(Status)); }
    }
    public bool IsNotReverting => !IsReverting;
    public string RevertText
    {
        get
        {
            if (!IsUpgrade)
            {
                return "Revert";
            }
            return "Discard changes";
        }
    }
    public ICommand DeleteCommand
    {
        get { return _DeleteCanClick; }
        set { _DeleteCanClick = value; RaisePropertyChanged(nameof(DeleteCommand)); }
    }
    public ICommand RevertCommand
    {
        get { return _revertCanClick; }
        private set { _revertCanClick = value; RaisePropertyChanged(nameof(RevertCommand)); }
    }
    /// <summary>
    /// These properties read LauncherApp and Updater state that raises no notification of its own,
    /// so this re-announces them.
    /// </summary>
    public void RefreshVersionState()
    {
        RaisePropertyChanged(nameof(IsCurrentVersion));
        RaisePropertyChanged(nameof(IsNotCurrentVersion));
        RaisePropertyChanged(nameof(CanRevert));
        RaisePropertyChanged(nameof(IsUpgrade));
        RaisePropertyChanged(nameof(RevertText));
        RaisePropertyChanged(nameof(IsSupported));
    }

    #region UI interaction
    private void DeleteExecute(object obj)
    {
        if (DialogHelper.ShowConfirmation("Are you sure you want to delete ALL files?", "Delete all files", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, 0, false))
        {
            // On Yes, installs the selected pair through InstallSelectedVersion under a progress
            // dialog.
            ProgressDialog.RunWithProgress("Deleting files", string.Empty, InstallSelectedVersion);
        }
    }
    private void RevertExecute(object obj)
    {
       Revert_missing_files();
    }
    private void InstallSelectedVersion(ProgressDialog dialog)
    {
        dialog.Status = "Installing game version " + GameVersionText + ", game launcher version " + GameLauncherVersionText + ".";
        Updater.InstallPackage(GameVersion, GameLauncherVersion);
        // UpdateFinished is raised through the application dispatcher so its handlers run on the
        // UI thread.
        Application.Current.Dispatcher.Invoke(new Action(InvokeUpdateFinished));
    }
    private void InvokeUpdateFinished()
    {
        UpdateFinished?.Invoke(this, EventArgs.Empty);
    }
    /// <summary>
    /// Runs on the worker thread started by Revert_missing_files.
    /// </summary>
    private void Revert_files()
    {
        try
        {
            Updater.TryUpdate(GameVersion, GameLauncherVersion, ChangeStatus);
        }
        catch (Exception ex)
        {
            Status = "Failed to revert as error occured : " + ex.Message;
            DialogHelper.ShowConfirmation("An error occured while trying to revert due to error : " + ex.GetType().FullName + Environment.NewLine + ex.Message, "Failed to revert", MessageBoxButton.OK, MessageBoxImage.Hand, 0, false);
        }
        // Reached after success or a caught failure, so RevertCompleted fires and IsReverting is
        // cleared either way.
        Application.Current.Dispatcher.Invoke(new Action(InvokeRevertCompleted));
    }
    /// <summary>
    /// Progress callback passed to TryUpdate from the worker thread, so each status text is set
    /// through the dispatcher.
    /// </summary>
    private void ChangeStatus(string status)
    {
        Application.Current.Dispatcher.Invoke(new Action(delegate
        {
            Status = status;
        }));
    }
    private void Revert_missing_files()
    {
        // The tool-update prompt appears only when the configured build is positive and Updater
        // lacks the configured pair; whatever the answer, the revert below still runs.
        if (LauncherApp.ConfiguredVersion.Build > 0
            && !Updater.ContainsVersionPair(LauncherApp.ConfiguredVersion, LauncherApp.ConfiguredLauncherVersion)
            && DialogHelper.ShowConfirmation("Maintenance Tool requires to update as it is out of date" + Environment.NewLine + Environment.NewLine + "Do you want to update to correct version?", "Maintenance Tool Update", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, 0, false))
        {
            LauncherApp.CheckVersionInfo(true, true);
        }
        // Set before the thread starts so bound views show the busy state at once.
        IsReverting = true;
        new System.Threading.Thread(Revert_files).Start();
    }
    private void InvokeRevertCompleted()
    {
        // Version flags are refreshed before handlers run, and IsReverting is cleared last.
        RefreshVersionState();
        RevertCompleted?.Invoke(this, EventArgs.Empty);
        IsReverting = false;
    }
    #endregion
}
