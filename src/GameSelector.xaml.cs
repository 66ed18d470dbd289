/*
 * A WPF user control that shows the game name, the game version, the hook version and whether the
 * game version is supported. The constructor starts a background thread. That thread reads
 * LauncherApp state, sets the version text and a blocked flag, then raises change notifications
 * for the properties derived from them. OnPropertyChanged moves these notifications onto the UI
 * dispatcher thread, so the worker can update bound properties. The derived boolean properties
 * have no fields of their own, so any code that changes their inputs must raise their
 * notifications by name.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

public partial class VersionCheckWindow : UserControl, INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    private string gameVersion;

    public string GameName => LauncherApp.Config.Name;

    public string GameVersion
    {
        get => gameVersion;
        set { gameVersion = value; OnPropertyChanged("GameVersion"); }
    }

    public string HookVersion => LauncherApp.AssemblyVersionText;

    private bool isCheckingGameVersion;

    public bool IsCheckingGameVersion
    {
        get => isCheckingGameVersion;
        // Also raises notifications for the two properties derived from this flag, because
        // bindings to them would otherwise keep their old values.
        private set { isCheckingGameVersion = value; OnPropertyChanged("IsCheckingGameVersion"); OnPropertyChanged("IsNotCheckingGameVersion"); OnPropertyChanged("IsNotCheckingGameVersionAndIsGameVersionNotSupported"); }
    }
    public bool IsNotCheckingGameVersion => !IsCheckingGameVersion;

    private bool isGameVersionBlocked;

    /// <summary>
    /// True only when the launcher reports a supported version and the worker has not marked the
    /// session as locked.
    /// </summary>
    public bool IsGameVersionSupported => LauncherApp.IsSupportedVersion && !isGameVersionBlocked;
    public bool IsGameVersionNotSupported => !IsGameVersionSupported;

    public bool IsNotCheckingGameVersionAndIsGameVersionNotSupported => !IsCheckingGameVersion && !IsGameVersionSupported;

    public string NotSupportedExplanation
    {
        get
        {
            if (IsGameVersionSupported)
                return string.Empty;

            string result = string.Empty;
            string version;

            // The boolean from CheckExecutable picks the message: true gives the three-line
            // unsupported text, and false gives the legacy label with the version returned through
            // the out parameter.
            if (LauncherApp.CheckExecutable(out version))
            {
                result = "UNSUPPORTED GAME VERSION";
                result += System.Environment.NewLine + "Incompatible with the installed version";
                result += System.Environment.NewLine + "Please update to a supported version.";
            }
            else
                result = "LEGACY GAME VERSION (" + version + ")";

            return result;
        }
    }

    public VersionCheckWindow()
    {
        // The command parameter is cast to string and passed to Process.Start, so bindings must
        // supply a string.
        this.OpenLinkCommand = new RelayCommand(x => System.Diagnostics.Process.Start((string)x));

        InitializeComponent();

        // Runs after InitializeComponent, so the bindings already exist when the first
        // notifications fire.
        CheckGameVersion();
    }

    protected void OnPropertyChanged(string propertyName)
    {
        // A call from any other thread re-enters this method through Dispatcher.Invoke, which
        // blocks the caller until the UI thread has raised the event.
        if (Thread.CurrentThread != Application.Current.Dispatcher.Thread)
            Application.Current.Dispatcher.Invoke(new Action<string>(OnPropertyChanged), new object[] { propertyName });
        else
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public ICommand OpenLinkCommand { get; }

    private Window Window
    {
        get
        {
            DependencyObject result = Parent;

            // Walks up the logical tree until it reaches an object whose direct base class is
            // Window.
            while (result.GetType().BaseType != typeof(Window))
            {
                result = LogicalTreeHelper.GetParent(result);
            }

            return result as Window;
        }
    }

    private void OnDragAreaPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        // Only a left-button press starts a window drag.
        if (e.LeftButton == MouseButtonState.Pressed)
            Window.DragMove();
    }

    internal T GetPropertyValue<T>(string name)
    {
        T result = default(T);
        // Finds public or non-public instance properties by name and returns default(T) when none
        // matches; the cast throws if the value is not a T.
        System.Reflection.PropertyInfo pi = this.GetType().GetProperty(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
        if (pi != null)
            result = (T)pi.GetValue(this);

        return result;
    }

    #region GAME VERSION WORKER

    private void CheckGameVersion()
    {
        GameVersion = "Checking game version...";
        // Set before the thread starts, so the UI shows the checking state at once.
        IsCheckingGameVersion = true;

        Thread versionThread = new Thread(() =>
        {
            if (LauncherApp.IsSessionLocked)
            {
                GameVersion = LauncherApp.ConfiguredVersion.ToString() + " " + (LauncherApp.IsHostAllowed ? "(correct)" : "(incorrect)") + " (locked)";
                // This field has no notifying setter, so the properties that depend on it are
                // raised by name right after it changes.
                isGameVersionBlocked = true;
                OnPropertyChanged("IsGameVersionSupported");
                OnPropertyChanged("IsGameVersionNotSupported");
                OnPropertyChanged("IsNotCheckingGameVersionAndIsGameVersionNotSupported");
                OnPropertyChanged("NotSupportedExplanation");
            }
            else
            {
                GameVersion = LauncherApp.ConfiguredVersion.ToString() + " " + (LauncherApp.IsHostAllowed ? "(correct)" : "(incorrect)");
                isGameVersionBlocked = false;
                OnPropertyChanged("IsGameVersionSupported");
                OnPropertyChanged("IsGameVersionNotSupported");
                OnPropertyChanged("IsNotCheckingGameVersionAndIsGameVersionNotSupported");
                OnPropertyChanged("NotSupportedExplanation");
            }

            // Cleared last, so the combined flag is recomputed with the final blocked state.
            IsCheckingGameVersion = false;
        });

        versionThread.Name = "GameSelector verL-WmanehVFchHCq";
        versionThread.Start();
    }
    #endregion
}
