/*
 * Backs the launcher's options dialog. On construction it reads an INI settings file, a startup
 * script and a command-line file from the working directory. It scans the plugin folder's DLLs for
 * assembly metadata, builds the option and reverter lists, and starts background threads for the
 * game-version check and an announcement fetch. Derived flags such as the inverse booleans,
 * CanExit and the script preview are re-announced by whichever setter or handler changes their
 * inputs. Saving closes the view first, then writes settings, rebuilds the startup script from the
 * preview text and rewrites the command-line file, keeping any arguments it does not manage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using RagePluginHookLauncher;
using Keys = System.Windows.Forms.Keys;

public sealed partial class MainWindowViewModel : DialogWindowBase
{
    /// <summary>
    /// Built from Environment.CurrentDirectory, as are the startup script, plugin folder and
    /// command-line file, so every file the dialog reads depends on the working directory.
    /// </summary>
    private string _settingsFilePath;
    private LaunchModeOption _launchMode;
    private bool _disableRenderVersionText;
    private bool _warnOnPluginLoad;
    private int _pluginTimeoutThreshold;
    private bool _enableDeveloperMode;
    private Keys _consoleKey;
    private ConsoleRenderingMethodEnum _consoleRenderingMethod;
    private bool _disableSplashSound;
    private ObservableCollection<PluginInfo> _pluginLoadOptions;
    private string _startupScriptText;
    /// <summary>
    /// Backing field for LoadSequence, also set directly while parsing the startup script so that
    /// no change notices fire during construction.
    /// </summary>
    private PluginLoadMode _loadOrder;
    private bool _canClose;
    /// <summary>
    /// Backing field for CanCloseOnly. It is set from a worker thread after a revert.
    /// </summary>
    private bool CloseOnlyState;
    private ObservableCollection<LaunchOptionItem> _hookCommandLineOptions;
    private ObservableCollection<LaunchOptionItem> _gameCommandLineOptions;
    private ObservableCollection<GameRevertViewModel> _gameReverters;
    /// <summary>
    /// True from the start of a version check until its worker thread ends.
    /// </summary>
    private bool _checkingGameVersion;
    private string _gameVersion;
    /// <summary>
    /// Written only by the version-check thread; IsGameVersionSupported combines it with the
    /// app-wide flag.
    /// </summary>
    private bool _isVersionUnsupported;
    private string _announcementText;
    private ICommand _resetCommand;
    private ICommand _saveCommand;
    private ICommand _exitCommand;
    private ICommand _setAllPluginLoadOptionsCheckedCommand;
    private ICommand _restartWithElevatedPrivilegesCommand;
    private ICommand _verifyIntegrityOfSteamGameCacheCommand;
    private ICommand _backupGameCommand;
    private ICommand _openLinkCommand;
    private ICommand _restartWithLoggingCommand;

    public MainWindowViewModel(Window view)
        : base(view)
    {
        _settingsFilePath = Path.Combine(Environment.CurrentDirectory, @"x");
        LauncherApp.Log(@"Settings file: " + _settingsFilePath);
        _disableRenderVersionText = false;
        _warnOnPluginLoad = false;
        // Defaults below are kept whenever the settings file is missing, and for every key not yet
        // read when a parse error aborts loading.
        _pluginTimeoutThreshold = 10000;
        _enableDeveloperMode = false;
        _consoleKey = Keys.F4;
        _consoleRenderingMethod = ConsoleRenderingMethodEnum.Automatic;
        _disableSplashSound = false;
        LauncherApp.Log(@"Loading launcher settings...");
        if (File.Exists(_settingsFilePath))
        {
            var settings = new IniFile(_settingsFilePath);
            // Any parse failure jumps to the catch. Values read before the failing key stay
            // applied and the rest keep their defaults.
            try
            {
                var lastUsed = LaunchModeOption.Automatic;
                // TryParse ignores case and never throws, so a bad launch mode alone never
                // triggers the catch. It goes through the LaunchMode property, which raises a
                // change notice.
                Enum.TryParse(settings.ReadValue(@"Launcher", @"LastUsedLaunchMode", @"Automatic"), true, out lastUsed);
                LaunchMode = lastUsed;

                var disableRenderVersionTextValue = settings.ReadValue(@"Hook", @"DisableRenderVersionText", @"False");
                // Convert.ToBoolean accepts "True"/"False" in any case; any other text throws
                // FormatException.
                _disableRenderVersionText = Convert.ToBoolean(disableRenderVersionTextValue);

                var pluginTimeoutThresholdValue = settings.ReadValue(@"Plugins", @"PluginTimeout", @"10000");
                _pluginTimeoutThreshold = Convert.ToInt32(pluginTimeoutThresholdValue);

                var warnOnPluginLoadValue = settings.ReadValue(@"Plugins", @"WarnOnPluginLoad", @"False");
                _warnOnPluginLoad = Convert.ToBoolean(warnOnPluginLoadValue);

                var consoleKeyValue = settings.ReadValue(@"Console", @"ConsoleKey", @"F4");
                // Enum.Parse here is case-sensitive, so a stored "f4" would throw and abort the
                // remaining reads.
                _consoleKey = (Keys)Enum.Parse(typeof(Keys), consoleKeyValue);

                // The console rendering method is stored under the ExtraCommandLineArguments key
                // of the Console section; SaveCommandFunction writes the same key. Its value must
                // be a member name of ConsoleRenderingMethodEnum.
                var extraCommandLineArugments = settings.ReadValue(@"Console", @"ExtraCommandLineArguments", @"Automatic");
                _consoleRenderingMethod = (ConsoleRenderingMethodEnum)Enum.Parse(typeof(ConsoleRenderingMethodEnum), extraCommandLineArugments);

                var disableSplashSoundValue = settings.ReadValue(@"Hook", @"DisableSplashSound", @"False");
                _disableSplashSound = Convert.ToBoolean(disableSplashSoundValue);

                var developerModeValue = settings.ReadValue(@"Console", @"DeveloperMode", @"False");
                _enableDeveloperMode = Convert.ToBoolean(developerModeValue);
            }
            catch (Exception e)
            {
                LauncherApp.Log(@"Failed to load settings: " + e);
                DialogHelper.ShowConfirmation(@"The settings could not be loaded. Default values will be used.", @"Launch options",
                    MessageBoxButton.OK, MessageBoxImage.Hand, 0, false);
            }
        }

        LauncherApp.Log(@"Reading startup script...");
        // Upper-cased file names named by LoadPlugin lines, used later to pre-check matching
        // plugins.
        var loadedPlugins = new List<string>();
        var sb = new StringBuilder();
        var startupScriptPath = Path.Combine(Environment.CurrentDirectory, @"LauncherStartup.txt");
        var startupScriptSection = File.Exists(startupScriptPath) ? File.ReadAllText(startupScriptPath) : string.Empty;
        _loadOrder = PluginLoadMode.Unknown;
        // Splitting on Environment.NewLine with empty entries removed drops blank lines. A file
        // missing or empty yields no lines and leaves the mode Unknown.
        var startupScriptSectionSplit = startupScriptSection.Split(new[] { Environment.NewLine },
            StringSplitOptions.RemoveEmptyEntries);
        for (var i = 0; i < startupScriptSectionSplit.Length; i++)
        {
            var currentLine = startupScriptSectionSplit[i];
            var trimmedLine = currentLine.Trim();
            // A LoadPlugin directive needs the keyword in any case followed by whitespace and at
            // least one more character. "LoadPluginX" or a bare "LoadPlugin" falls through and is
            // kept as an ordinary line.
            if (trimmedLine.Length > @"LOADPLUGIN".Length && trimmedLine.ToUpper().StartsWith(@"LOADPLUGIN", StringComparison.InvariantCulture) && char.IsWhiteSpace(trimmedLine[@"LOADPLUGIN".Length]))
            {
                // Skips the keyword and one separator, then trims spaces and quotes. `LoadPlugin
                // "Foo.dll"` gives Foo.dll, stored as FOO.DLL.
                var plugin = trimmedLine.Substring(@"LOADPLUGIN".Length + 1).Trim().Trim('"');
                loadedPlugins.Add(plugin.ToUpper());
                // A LoadPlugin line always wins over LoadAllPlugins, whichever comes first.
                _loadOrder = PluginLoadMode.LoadSpecificPlugins;
                continue;
            }

            var currentLineUpper = trimmedLine.ToUpper();
            if (currentLineUpper.Equals(@"LOADALLPLUGINS"))
            {
                // LoadAllPlugins only applies if no LoadPlugin line has been seen yet; a later
                // LoadPlugin line still switches the mode to specific plugins.
                if (_loadOrder == PluginLoadMode.Unknown) _loadOrder = PluginLoadMode.LoadAllPlugins;
            }
            else if (
                !currentLineUpper.Equals(@";LOADPLUGIN") && !currentLineUpper.Equals(@";"))
            {
                sb.AppendLine(currentLine);
            }
        }

        // Goes through the property, so a script with no directives is shown and saved as
        // LoadNoPlugins rather than Unknown.
        if (_loadOrder == PluginLoadMode.Unknown) LoadSequence = PluginLoadMode.LoadNoPlugins;

        // Holds only the non-directive lines, trimmed as one block.
        _startupScriptText = sb.ToString().Trim();
        _pluginLoadOptions = new ObservableCollection<PluginInfo>();
        var pluginPath = Path.Combine(Environment.CurrentDirectory, @"RagePluginHook");
        if (!Directory.Exists(pluginPath))
        {
            LauncherApp.Log(@"Plugin directory doesn't exist!");
            // Creating the folder keeps the GetFiles call below from throwing on a first run.
            Directory.CreateDirectory(pluginPath);
        }

        LauncherApp.Log(@"Searching for plugins...");
        var pluginFilePaths = Directory.GetFiles(pluginPath, @"*.dll", SearchOption.TopDirectoryOnly);
        foreach (var pluginFilePath in pluginFilePaths)
        {
            LauncherApp.Log(@"Plugin Found: " + pluginFilePath + @".");
            // Keeps only paths whose extension is exactly .dll in any case, whatever else the
            // search pattern matched.
            if (Path.GetExtension(pluginFilePath).ToLower() != @".dll") continue;
            try
            {
                var hasPluginAttribute = false;
                string pluginName = null;
                string pluginVersion = null;
                string pluginDescription = null;
                // The module is opened through dnlib to read metadata and is disposed once the
                // attributes have been scanned.
                using (var module = LoadModule(pluginFilePath))
                    foreach (var customAttribute in module.Assembly.CustomAttributes)
                    {
                        // A DLL counts as a plugin only when it carries
                        // AssemblyFileVersionAttribute. Its first constructor argument becomes the
                        // version, and a named Description property on that same attribute becomes
                        // the description.
                        if (customAttribute.AttributeType.FullName ==
                            "System.Reflection.AssemblyFileVersionAttribute")
                        {
                            hasPluginAttribute = true;
                            pluginVersion = customAttribute.ConstructorArguments[0].Value?.ToString();
                            foreach (var namedArgument in customAttribute.Properties)
                                if (namedArgument.Name == "Description")
                                {
                                    pluginDescription = namedArgument.Argument.Value?.ToString();
                                    break;
                                }
                        }

                        // The title comes from AssemblyTitleAttribute and may stay null if the
                        // assembly has none.
                        if (customAttribute.AttributeType.FullName !=
                            "System.Reflection.AssemblyTitleAttribute") continue;
                        pluginName = customAttribute.ConstructorArguments[0].Value?.ToString();
                    }

                if (hasPluginAttribute)
                {
                    if (string.IsNullOrWhiteSpace(pluginDescription))
                        pluginDescription = "Unnamed Plugin";
                    LauncherApp.Log(@"Plugin: " + pluginName + @" " + pluginVersion + @", " + pluginDescription +
                                           @", " + pluginFilePath + @".");
                    var pluginInfoToAdd = new PluginInfo(this, pluginName, pluginVersion,
                        pluginDescription, pluginFilePath);
                    // Any property change on a plugin, including ticking it, refreshes the script
                    // preview.
                    pluginInfoToAdd.PropertyChanged +=
                        new PropertyChangedEventHandler(onBetterPluginInfoPrpertyChangedEventHandler);
                    // Matching is by file name upper-cased on both sides, so the startup script's
                    // case does not matter.
                    if (loadedPlugins.Contains(pluginInfoToAdd.PluginFileName.ToUpper()))
                        pluginInfoToAdd.IsChecked = true;
                    PluginLoadOptions.Add(pluginInfoToAdd);
                }
            }
            catch (Exception e)
            {
                // A DLL that cannot be read is logged and skipped; the scan continues with the
                // next file.
                LauncherApp.Log(@"Failed to read plugin " + pluginFilePath + @": " + e.GetType().FullName +
                                       @" - " + e.Message);
            }
        }

        _hookCommandLineOptions = new ObservableCollection<LaunchOptionItem>();
        _gameCommandLineOptions = new ObservableCollection<LaunchOptionItem>();
        // The two lists must be filled before the update call below, which checks items against
        // commandline.txt and the store launch options.
        initializeHookCommandLineOptionsCheckBoxListViewItems();
        initializeGameCommandLineOptionsCheckBoxListViewItems();
        updateGameCommandLineOptionsFromExtraCmdLineArgs();
        // Must run before the commands are built, because CanExit, used by several of them, reads
        // _gameReverters.
        initializeGameReverters();
        // Starts the version-check thread; the dialog does not wait for it.
        initGameVersion();

        // Reset, save and exit are all unavailable while CanExit is false, that is while any
        // reverter is reverting.
        _resetCommand = new RelayCommand(_ =>
                ResetCommandFunction(), _ => CanExit, this, new[] { nameof(CanExit) });
        _saveCommand = new RelayCommand(_ => SaveCommandFunction(), _ => CanExit, this, new[] { nameof(CanExit) });
        _exitCommand = new RelayCommand(_ => ExitCommandFunction(), _ => CanExit, this, new[] { nameof(CanExit) });
        // The parameter must be a bool; it is enabled only when at least one plugin was found.
        _setAllPluginLoadOptionsCheckedCommand = new RelayCommand(value => setAllPluginLoadOptionsChecked((bool)value),
            _ => _pluginLoadOptions.Count > 0, null, Array.Empty<string>());
        _restartWithElevatedPrivilegesCommand = new RelayCommand(_ =>
                LauncherApp.RelaunchWithFlag(@"-options"),
            _ => CanExit && IsNotElevated, this, new[] { nameof(CanExit), nameof(IsNotElevated) });
        // The parameter must be an int, and the command is disabled for any other value.
        _verifyIntegrityOfSteamGameCacheCommand = new RelayCommand(value => LauncherApp.VerifyGameFiles((int)value),
            value => value is int, null, Array.Empty<string>());
        _backupGameCommand = new RelayCommand(_ =>
        {
            // After the backup the reverter list is rebuilt so it reflects the new backup state.
            LauncherApp.CheckVersionInfo(true, true);
            initializeGameReverters();
        });
        // Hands the string parameter to Process.Start; a null parameter disables the command.
        _openLinkCommand = new RelayCommand(link => Process.Start((string)link), link => link != null, null,
            Array.Empty<string>());
        _restartWithLoggingCommand = new RelayCommand(_ => LauncherApp.Restart(@"-log", false, 0u, null),
            _ => CanExit && IsLoggingNotEnabled, this, new[] { nameof(CanExit), nameof(IsLoggingNotEnabled) });
        LauncherApp.Log(@"Launch options ready.");
        // The announcement is fetched on its own thread so the constructor does not block on it.
        var ss = new ThreadStart(showAnnouncment);
        new Thread(ss).Start();
    }

    /// <summary>
    /// Reads assembly metadata with dnlib; the caller owns and disposes the returned module.
    /// </summary>
    private static dnlib.DotNet.ModuleDefMD LoadModule(string path)
    {
        return dnlib.DotNet.ModuleDefMD.Load(path);
    }

    public LaunchModeOption LaunchMode
    {
        get { return _launchMode; }
        set
        {
            _launchMode = value;
            RaisePropertyChanged(nameof(LaunchMode));
        }
    }

    public string AnnouncementText
    {
        get { return _announcementText; }
        // Also raises HasAnnouncement, which is derived from this text. The setter is called from
        // the announcement thread.
        private set
        {
            _announcementText = value;
            RaisePropertyChanged(nameof(AnnouncementText));
            RaisePropertyChanged(nameof(HasAnnouncement));
        }
    }

    public bool HasAnnouncement => !string.IsNullOrWhiteSpace(AnnouncementText);

    public bool DisableRenderVersionText
    {
        get { return _disableRenderVersionText; }
        set
        {
            _disableRenderVersionText = value;
            RaisePropertyChanged(nameof(DisableRenderVersionText));
        }
    }

    public bool WarnOnPluginLoad
    {
        get { return _warnOnPluginLoad; }
        set
        {
            _warnOnPluginLoad = value;
            RaisePropertyChanged(nameof(WarnOnPluginLoad));
        }
    }

    /// <summary>
    /// Accepts 100 to 60000 inclusive. Setting 50 or 60001 throws ArgumentOutOfRangeException and
    /// leaves the old value.
    /// </summary>
    public int PluginTimeoutThreshold
    {
        get { return _pluginTimeoutThreshold; }
        set
        {
            if (value >= 100 && value <= 60000)
            {
                _pluginTimeoutThreshold = value;
                RaisePropertyChanged(nameof(PluginTimeoutThreshold));
                return;
            }
            throw new ArgumentOutOfRangeException(null, @"Plugin timeout threshold can't be less than 100 milliseconds.");
        }
    }

    public Keys ConsoleKey
    {
        get { return _consoleKey; }
        set
        {
            _consoleKey = value;
            RaisePropertyChanged(nameof(ConsoleKey));
        }
    }

    public bool DisableSplashSound
    {
        get { return _disableSplashSound; }
        set
        {
            _disableSplashSound = value;
            RaisePropertyChanged(nameof(DisableSplashSound));
        }
    }

    public ConsoleRenderingMethodEnum ConsoleRenderingMethod
    {
        get { return _consoleRenderingMethod; }
        set
        {
            _consoleRenderingMethod = value;
            RaisePropertyChanged(nameof(ConsoleRenderingMethod));
        }
    }

    /// <summary>
    /// Setting this in either direction also clears WarnOnPluginLoad, through its property, so that
    /// change is announced too.
    /// </summary>
    public bool EnableDeveloperMode
    {
        get { return _enableDeveloperMode; }
        set
        {
            WarnOnPluginLoad = false;
            _enableDeveloperMode = value;
            RaisePropertyChanged(nameof(EnableDeveloperMode));
        }
    }

    public ObservableCollection<PluginInfo> PluginLoadOptions
    {
        get { return _pluginLoadOptions; }
        private set
        {
            _pluginLoadOptions = value;
            RaisePropertyChanged(nameof(PluginLoadOptions));
        }
    }

    /// <summary>
    /// Also re-announces the preview, since the generated directives depend on the mode.
    /// </summary>
    public PluginLoadMode LoadSequence
    {
        get => _loadOrder;
        set
        {
            _loadOrder = value;
            RaisePropertyChanged(nameof(LoadSequence));
            RaisePropertyChanged(nameof(StartupScriptPreviewContents));
        }
    }

    /// <summary>
    /// Rebuilds the startup script text: the kept lines, then directives for the current mode. With
    /// kept text "Foo" and A.dll checked in specific mode it gives Foo, then LoadPlugin "A.dll".
    /// Unknown and no-plugins modes add nothing. An empty kept text leaves only a newline, which
    /// Trim removes.
    /// </summary>
    public string StartupScriptPreviewContents
    {
        get
        {
            var tempPluginLoadOrder = _loadOrder;
            var sb = new StringBuilder();
            sb.AppendLine(_startupScriptText);
            switch (tempPluginLoadOrder)
            {
                case PluginLoadMode.Unknown:
                    break;
                case PluginLoadMode.LoadNoPlugins:
                    break;
                case PluginLoadMode.LoadAllPlugins:
                    sb.AppendLine("LoadAllPlugins");
                    break;
                case PluginLoadMode.LoadSpecificPlugins:
                    // Plugins are listed in folder-scan order, not the order of the LoadPlugin
                    // lines that were read.
                    foreach (var pluginInfo in _pluginLoadOptions)
                        if (pluginInfo.IsChecked)
                            sb.AppendLine("LoadPlugin \"" + pluginInfo.PluginFileName + "\"");
                    break;
            }

            return sb.ToString().Trim();
        }
    }

    public bool CanClose
    {
        get { return _canClose; }
        set
        {
            _canClose = value;
            RaisePropertyChanged(nameof(CanClose));
        }
    }

    /// <summary>
    /// Setting this also announces CanNotCloseOnly, which is its inverse.
    /// </summary>
    public bool CanCloseOnly
    {
        get { return CloseOnlyState; }
        set
        {
            CloseOnlyState = value;
            RaisePropertyChanged(nameof(CanCloseOnly));
            RaisePropertyChanged(nameof(CanNotCloseOnly));
        }
    }

    public bool CanNotCloseOnly => !CanCloseOnly;

    public ObservableCollection<LaunchOptionItem> HookCommandLineOptions
    {
        get { return _hookCommandLineOptions; }
        set
        {
            _hookCommandLineOptions = value;
            RaisePropertyChanged(nameof(HookCommandLineOptions));
        }
    }

    public ObservableCollection<LaunchOptionItem> GameCommandLineOptions
    {
        get { return _gameCommandLineOptions; }
        set
        {
            _gameCommandLineOptions = value;
            RaisePropertyChanged(nameof(GameCommandLineOptions));
        }
    }

    public ObservableCollection<GameRevertViewModel> GameReverters
    {
        get { return _gameReverters; }
        private set
        {
            _gameReverters = value;
            RaisePropertyChanged(nameof(GameReverters));
        }
    }

    /// <summary>
    /// Size of the backup archive in MB with up to two decimals and invariant formatting. 1,572,864
    /// bytes gives "1.5MB" and 5,242,880 gives "5MB". A file missing gives "0MB"; a read failure
    /// gives a fixed error text.
    /// </summary>
    public string GameBackupSizeText
    {
        get
        {
            string r;
            string dir = Updater.RPHCacheZipPath;
            if (File.Exists(dir))
                try
                {
                    var size = (double)new FileInfo(dir).Length / 1024 / 1024;
                    r = size.ToString("0.##", CultureInfo.InvariantCulture) + "MB";
                }
                catch (Exception)
                {
                    r = @"the ERROR";
                }
            else
                return @"0MB";

            return r;
        }
    }

    public string HookVersion
    {
        get { return LauncherApp.AssemblyVersionText; }
    }

    public bool IsCheckingGameVersion
    {
        get { return _checkingGameVersion; }
        // Also re-announces both derived flags that read this value.
        private set
        {
            _checkingGameVersion = value;
            RaisePropertyChanged(nameof(IsCheckingGameVersion));
            RaisePropertyChanged(nameof(IsNotCheckingGameVersion));
            RaisePropertyChanged(nameof(IsNotCheckingGameVersionAndIsGameVersionNotSupported));
        }
    }

    public bool IsNotCheckingGameVersion => !IsCheckingGameVersion;

    public string GameName => LauncherApp.Config.Name;

    public string GameVersion
    {
        get { return _gameVersion; }
        set
        {
            _gameVersion = value;
            RaisePropertyChanged(nameof(GameVersion));
        }
    }

    /// <summary>
    /// Supported only when the app-wide check passes and the version thread has not marked the
    /// version unsupported.
    /// </summary>
    public bool IsGameVersionSupported => LauncherApp.IsSupportedVersion && !_isVersionUnsupported;

    public bool IsGameVersionNotSupported => !IsGameVersionSupported;

    public bool IsNotCheckingGameVersionAndIsGameVersionNotSupported =>
        !IsCheckingGameVersion && IsGameVersionNotSupported;

    /// <summary>
    /// Empty when the version is supported. Otherwise the text depends on
    /// LauncherApp.CheckExecutable: when it returns true, a fixed list of reasons is returned; when
    /// false, the detected version is shown.
    /// </summary>
    public string NotSupportedExplanation
    {
        get
        {
            if (IsGameVersionSupported) return string.Empty;
            string detectedVersion;
            if (LauncherApp.CheckExecutable(out detectedVersion))
            {
                var notSupportedExplanation = "Unsupported executable:";
                notSupportedExplanation = notSupportedExplanation + Environment.NewLine +
                                          "Reason: Pirated or Non-Signed Executable";
                notSupportedExplanation = notSupportedExplanation + Environment.NewLine +
                                          "Reason: The file is NOT gta5.exe";
                return notSupportedExplanation;
            }

            return "Detected game version: " + detectedVersion + " (unsupported)";
        }
    }

    public bool IsElevated
    {
        get { return LauncherApp.IsAdministrator; }
    }

    public bool IsNotElevated
    {
        get { return !IsElevated; }
    }

    public bool IsSteamVersion
    {
        get { return LauncherApp.IsHostAllowed; }
    }

    public bool IsNotSteamVersion
    {
        get { return !IsSteamVersion; }
    }

    public string DefaultBrowserName
    {
        get { return LauncherApp.InstallPath; }
    }

    /// <summary>
    /// Directory size divided by 1024 twice, rounded up to the next multiple of 10, plus 10. For
    /// 129,000,000 units, 123.02 becomes 12.302, ceiling 13, so 130 + 10 = 140.
    /// </summary>
    public double SpaceNeededForBackup => Math.Ceiling((double)Updater.GetDirectorySize() / 1024 / 1024 / 10) * 10 + 10;

    public bool CanExit
    {
        // False while any reverter reports IsReverting. The reverter list must already exist, so
        // this cannot be read before initializeGameReverters has run.
        get { return !_gameReverters.Any(revertertoTest => revertertoTest.IsReverting); }
    }

    public bool IsLoggingEnabled
    {
        get { return LauncherApp.IsReady; }
    }

    public bool IsLoggingNotEnabled
    {
        get { return !IsLoggingEnabled; }
    }

    /// <summary>
    /// The command properties expose the instances built in the constructor; their availability
    /// rules are set there.
    /// </summary>
    public ICommand ResetCommand
    {
        get { return _resetCommand; }
        private set
        {
            _resetCommand = value;
            RaisePropertyChanged(nameof(ResetCommand));
        }
    }

    public ICommand SaveCommand
    {
        get { return _saveCommand; }
        private set
        {
            _saveCommand = value;
            RaisePropertyChanged(nameof(SaveCommand));
        }
    }

    public ICommand ExitCommand
    {
        get { return _exitCommand; }
        private set
        {
            _exitCommand = value;
            RaisePropertyChanged(nameof(ExitCommand));
        }
    }

    public ICommand SetAllPluginLoadOptionsCheckedCommand
    {
        get { return _setAllPluginLoadOptionsCheckedCommand; }
        private set
        {
            _setAllPluginLoadOptionsCheckedCommand = value;
            RaisePropertyChanged(nameof(SetAllPluginLoadOptionsCheckedCommand));
        }
    }

    public ICommand RestartWithElevatedPrivilegesCommand
    {
        get { return _restartWithElevatedPrivilegesCommand; }
        private set
        {
            _restartWithElevatedPrivilegesCommand = value;
            RaisePropertyChanged(nameof(RestartWithElevatedPrivilegesCommand));
        }
    }

    public ICommand VerifyIntegrityOfSteamGameCacheCommand
    {
        get { return _verifyIntegrityOfSteamGameCacheCommand; }
        private set
        {
            _verifyIntegrityOfSteamGameCacheCommand = value;
            RaisePropertyChanged(nameof(VerifyIntegrityOfSteamGameCacheCommand));
        }
    }

    public ICommand BackupGameCommand
    {
        get => _backupGameCommand;
        private set
        {
            _backupGameCommand = value;
            RaisePropertyChanged(nameof(BackupGameCommand));
        }
    }

    public ICommand OpenLinkCommand
    {
        get => _openLinkCommand;
        private set
        {
            _openLinkCommand = value;
            RaisePropertyChanged(nameof(OpenLinkCommand));
        }
    }

    public ICommand RestartWithLoggingCommand
    {
        get => _restartWithLoggingCommand;
        private set
        {
            _restartWithLoggingCommand = value;
            RaisePropertyChanged(nameof(RestartWithLoggingCommand));
        }
    }

    /// <summary>
    /// Adds the hook switches, all unchecked. The switch strings must match the tokens written to
    /// commandline.txt, compared case-insensitively.
    /// </summary>
    private void initializeHookCommandLineOptionsCheckBoxListViewItems()
    {
        var action =
            new Action<string, string, string>((switchparam, tooltip, description) => { _hookCommandLineOptions.Add(new LaunchOptionItem(switchparam, tooltip, description, false, false)); });
        action.Invoke(@"-ISSPLAUNCHER", @"Forces the game to be launched via the Launcher.",
            @"This just makes the game think it's launched by the launcher." + Environment.NewLine +
            @"It's different than launching the launcher itself.");
        action.Invoke(@"NODISABLEDCONTROLPRINTING",
            @"Prevents disabled control debug print flooding.",
            @"The game will always print useless debug info to the console which makes it less readable." +
            Environment.NewLine + @"This launch option removes debug prints related to disabled controls.");
        action.Invoke(@"NOVEHDEGRADE",
            @"Keeps RAGE from affecting the speed of upgraded vehicles.",
            @"RAGE will reset the speed of cars when upgrading them." + Environment.NewLine +
            @"This launch option prevents RAGE from altering the speed of the vehicle.");
        action.Invoke(@"NOHUDDISTORTIONS", @"Keeps the HUD from having distortions.",
            @"While mouse-ing over radial menu selections, the HUD will appear distorted." + Environment.NewLine +
            @"This launch removes the radar and text distortion entirely.");
        action.Invoke(@"OPENPLANESAPC", @"Opens all planes in Los Santos Customs.", @"All planes will be opened for modification in Los Santos Customs.");
    }

    /// <summary>
    /// Adds the one game switch, unchecked.
    /// </summary>
    private void initializeGameCommandLineOptionsCheckBoxListViewItems()
    {
        new Action<string, string,
                string>(
                (switchparam, tooltip, description) =>
                {
                    _gameCommandLineOptions.Add(new LaunchOptionItem(switchparam, tooltip,
                        description, false, false));
                })
            .Invoke("-USEOLDKEYBOARDCONTROLS",
                @"Disables 'Disabled Buttons' debug messages in console.", @"This will cause the game to load the old keyboard controls.");
    }

    private void updateGameCommandLineOptionsFromExtraCmdLineArgs()
    {
        // Each call rereads commandline.txt and the store options for its own collection.
        updateGameCommandLineOptionsFromExtraCmdLineArgs(_hookCommandLineOptions);
        updateGameCommandLineOptionsFromExtraCmdLineArgs(_gameCommandLineOptions);
    }

    /// <summary>
    /// Only ever checks options, never unchecks them. A switch found in commandline.txt is checked.
    /// A switch found in the store launch options is also flagged IsSteamLaunchOption. Any failure
    /// reading the store options is swallowed and treated as none.
    /// </summary>
    private void updateGameCommandLineOptionsFromExtraCmdLineArgs(ICollection options)
    {
        var commandLinePath = Path.Combine(Environment.CurrentDirectory, @"commandline.txt");
        var commandLineArguments = File.Exists(commandLinePath) ? File.ReadAllText(commandLinePath) : string.Empty;
        string steamLaunchOptions = null;
        try
        {
            steamLaunchOptions = ShellIntegration.ReadLaunchOptions(ShellIntegration.ReadPageCount(), 271590);
        }
        catch (Exception)
        {
        }

        var checkedValues = ParseCommandLineArguments(commandLineArguments);
        // Empty or whitespace store options yield no values instead of being parsed.
        var steamValues = string.IsNullOrWhiteSpace(steamLaunchOptions)
            ? new string[0]
            : ParseCommandLineArguments(steamLaunchOptions);
        foreach (LaunchOptionItem option in options)
        {
            if (checkedValues.Contains(option.Switch, StringComparer.InvariantCultureIgnoreCase))
                option.IsChecked = true;
            if (steamValues.Contains(option.Switch, StringComparer.InvariantCultureIgnoreCase))
            {
                option.IsSteamLaunchOption = true;
                option.IsChecked = true;
            }
        }
    }

    private void saveCommandLineOptions()
    {
        saveCommandLineOptions(_hookCommandLineOptions);
        // The second call rereads the file the first just wrote, so the hook switches kept there
        // pass through as unmanaged arguments.
        saveCommandLineOptions(_gameCommandLineOptions);
    }

    /// <summary>
    /// Rewrites commandline.txt. Every case-insensitive occurrence of a known switch is removed
    /// from the current arguments, then the checked switches are appended. The file "-foo
    /// NOVEHDEGRADE -bar" with only NOHUDDISTORTIONS checked becomes "-foo -bar NOHUDDISTORTIONS".
    /// </summary>
    private void saveCommandLineOptions(ICollection options)
    {
        var commandLinePath = Path.Combine(Environment.CurrentDirectory, @"commandline.txt");
        var commandLineArguments = File.Exists(commandLinePath) ? File.ReadAllText(commandLinePath) : string.Empty;
        var remainingArguments = new List<string>();
        remainingArguments.AddRange(ParseCommandLineArguments(commandLineArguments));
        var sb = new StringBuilder();
        foreach (LaunchOptionItem option in options)
        {
            if (option.IsChecked) sb.Append(@" " + option.Switch);
            var matches = new List<string>();
            // All matches are collected first so that the list being searched is not changed
            // during the scan.
            for (var i = 0; i < remainingArguments.Count; i++)
                if (remainingArguments[i].Equals(option.Switch, StringComparison.InvariantCultureIgnoreCase))
                    matches.Add(remainingArguments[i]);
            while (matches.Count > 0)
            {
                var match = matches.First();
                if (remainingArguments.Contains(match, StringComparer.InvariantCultureIgnoreCase))
                    remainingArguments.Remove(match);
                matches.RemoveAt(0);
            }
        }

        var checkedSwitches = sb.ToString().Trim();
        sb.Clear();
        // Unmanaged arguments come first, joined by single spaces; no quotes are added back around
        // them.
        foreach (var argument in remainingArguments) sb.Append(@" " + argument);
        sb.Append(@" " + checkedSwitches);
        File.WriteAllText(commandLinePath, sb.ToString().Trim());
    }

    /// <summary>
    /// Splits on plain spaces outside quotes and on each closing quote. A doubled quote yields one
    /// literal quote, and an empty quoted pair yields a quote character instead of an empty
    /// argument. For example, -a "b c" x""y gives -a, b c and x"y, and "ab"cd gives ab and cd.
    /// </summary>
    internal string[] ParseCommandLineArguments(string extraCommandLineArguments)
    {
        var processArgs = new List<string>();
        var isInQuotes = false;
        var nextArgSB = new StringBuilder();
        var index = 0;
        while (index < extraCommandLineArguments.Length)
        {
            var currentChar = extraCommandLineArguments[index];
            if (currentChar == '"')
            {
                var nextChar = index + 1 < extraCommandLineArguments.Length
                    ? extraCommandLineArguments[index + 1]
                    : '\0';
                // The doubled-quote check runs before the quote state is considered, so it applies
                // both inside and outside quotes.
                if (nextChar == '"')
                {
                    nextArgSB.Append(currentChar);
                    ++index;
                }
                else if (isInQuotes)
                {
                    isInQuotes = false;
                    // An empty quoted run adds no argument.
                    if (nextArgSB.Length > 0)
                    {
                        processArgs.Add(nextArgSB.ToString());
                        nextArgSB.Clear();
                    }
                }
                else
                {
                    isInQuotes = true;
                }
            }
            else if (currentChar == ' ' && !isInQuotes)
            {
                if (nextArgSB.Length > 0)
                {
                    processArgs.Add(nextArgSB.ToString());
                    nextArgSB.Clear();
                }
            }
            else
            {
                nextArgSB.Append(currentChar);
            }

            ++index;
        }

        // Flushes the last argument, including one left in an unclosed quote.
        if (nextArgSB.Length > 0) processArgs.Add(nextArgSB.ToString());
        return processArgs.ToArray();
    }

    private void initializeGameReverters()
    {
        // Clearing keeps the same collection instance, so existing bindings stay attached.
        if (_gameReverters != null)
            _gameReverters.Clear();
        else
            _gameReverters = new ObservableCollection<GameRevertViewModel>();
        // Newest version ranges first: sorted by Minimum, then Maximum, both descending.
        foreach (var versionRange in Updater.GetVersionPairs().OrderByDescending(s => s.Minimum)
                     .ThenByDescending(s => s.Maximum).ToArray())
        {
            var gR = new GameRevertViewModel(versionRange);
            // Each completed revert rebuilds this whole list through GameR_RestartParentView.
            gR.RevertCompleted += GameR_RestartParentView;
            gR.UpdateFinished += (sender, args) =>
            {
                // A reverter that finishes updating removes itself and re-announces CanExit, which
                // depends on the remaining reverters.
                GameReverters.Remove((GameRevertViewModel)sender);
                RaisePropertyChanged(nameof(CanExit));
            };
            _gameReverters.Add(gR);
        }

        RaisePropertyChanged(nameof(GameReverters));
        RaisePropertyChanged(nameof(CanExit));
    }

    /// <summary>
    /// The check runs on its own thread, which is returned so that a caller can wait for it. The
    /// placeholder text stays until it finishes.
    /// </summary>
    private Thread initGameVersion()
    {
        // The checking flag is raised before the thread starts so the worker's final reset always
        // comes after it.
        GameVersion = @"»» PLEASE WAIT!";
        IsCheckingGameVersion = true;
        var th = new Thread(
            getGameVersionViaOwnershipOfExeFile)
        {
            Name = @"Get game EXE version through ownership of file."
        };
        th.Start();
        return th;
    }

    /// <summary>
    /// Runs on a worker thread and raises change notices from there. The text is the configured
    /// version plus a store label taken from IsSteamVersion, with an unsupported suffix when the
    /// session is locked. The flag and every derived property are updated before
    /// IsCheckingGameVersion is cleared.
    /// </summary>
    private void getGameVersionViaOwnershipOfExeFile()
    {
        if (LauncherApp.IsSessionLocked)
        {
            GameVersion = LauncherApp.ConfiguredVersion.ToString() + @" " + (IsSteamVersion ? @"(Steam)" : @"(Epic)") + @" (unsupported)";
            _isVersionUnsupported = true;
            RaisePropertyChanged(nameof(IsGameVersionSupported));
            RaisePropertyChanged(nameof(IsGameVersionNotSupported));
            RaisePropertyChanged(nameof(IsNotCheckingGameVersionAndIsGameVersionNotSupported));
            RaisePropertyChanged(nameof(NotSupportedExplanation));
        }
        else
        {
            GameVersion = LauncherApp.ConfiguredVersion.ToString() + @" " + (IsSteamVersion ? @"(Steam)" : @"(Epic)");
            _isVersionUnsupported = false;
            RaisePropertyChanged(nameof(IsGameVersionSupported));
            RaisePropertyChanged(nameof(IsGameVersionNotSupported));
            RaisePropertyChanged(nameof(IsNotCheckingGameVersionAndIsGameVersionNotSupported));
            RaisePropertyChanged(nameof(NotSupportedExplanation));
        }

        // Cleared last so that IsNotCheckingGameVersionAndIsGameVersionNotSupported is recomputed
        // with the final flag.
        IsCheckingGameVersion = false;
    }

    public override bool? ShowDialog()
    {
        return base.ShowDialog();
    }

    /// <summary>
    /// After confirmation it deletes only the settings file; the startup script and commandline.txt
    /// stay as they are. The launcher then restarts, so defaults are loaded.
    /// </summary>
    private void ResetCommandFunction()
    {
        if (!DialogHelper.ShowConfirmation(@"Reset all launch options to their default values?", @"Reset settings",
                MessageBoxButton.YesNo, MessageBoxImage.Exclamation, 0, false)) return;
        if (File.Exists(_settingsFilePath)) File.Delete(_settingsFilePath);
        LauncherApp.ShowStatus(@"The settings have been reset. The launcher will now restart.", false);
        LauncherApp.Restart("", false, 0u, null);
    }

    private void SaveCommandFunction()
    {
        LauncherApp.Log(@"Saving launch options...");
        // CanClose is set before closing so the view allows the close. The files below are written
        // after the window is gone.
        CanClose = true;
        View.Close();
        var settings = new IniFile(_settingsFilePath);
        settings.WriteValue(@"Hook", @"DisableRenderVersionText", _disableRenderVersionText.ToString());
        MachineSignature.GetMachineSignatureHash();
        settings.WriteValue(@"Console", @"DeveloperMode", _enableDeveloperMode.ToString());
        settings.WriteValue(@"Plugins", @"PluginTimeout", _pluginTimeoutThreshold.ToString());
        settings.WriteValue(@"Plugins", @"WarnOnPluginLoad", _warnOnPluginLoad.ToString());
        settings.WriteValue(@"Console", @"ConsoleKey", _consoleKey.ToString());
        settings.WriteValue(@"Console", @"ExtraCommandLineArguments", _consoleRenderingMethod.ToString());
        settings.WriteValue(@"Hook", @"DisableSplashSound", _disableSplashSound.ToString());
        // The saved script is exactly the preview text, so kept lines and regenerated directives
        // end up in the file.
        var startupScriptContents = StartupScriptPreviewContents;
        File.WriteAllText(Path.Combine(Environment.CurrentDirectory, @"LauncherStartup.txt"), startupScriptContents);
        LauncherApp.Log(@"Startup script saved.");
        saveCommandLineOptions();
        LauncherApp.Log(@"Launch options saved.");
        LauncherApp.ShowStatus(@"Launch options saved.");
    }

    /// <summary>
    /// Checks CanExit again because the command can be executed without its availability having
    /// been re-queried.
    /// </summary>
    private void ExitCommandFunction()
    {
        if (!CanExit) return;

        CanClose = true;
        View.Close();
        LauncherApp.ShowStatus(@"Please wait until all game backups/reversions are complete before returning to the selection screen.");
        LauncherApp.ExitLauncher();
    }

    /// <summary>
    /// Each IsChecked change fires the plugin's property change, so the preview is re-announced
    /// once per plugin.
    /// </summary>
    private void setAllPluginLoadOptionsChecked(bool @checked)
    {
        foreach (var another in PluginLoadOptions) another.IsChecked = @checked;
    }

    /// <summary>
    /// Handles a finished revert. While no reverter has yet removed itself, the count matches the
    /// version pairs and every other reverter refreshes its version state. Then the list is rebuilt
    /// and a fresh version check starts.
    /// </summary>
    private void GameR_RestartParentView(object sender, EventArgs e)
    {
        if (GameReverters.Count == Updater.GetVersionPairs().Length)
            foreach (var gameReverter in GameReverters)
                if (!ReferenceEquals(gameReverter, sender))
                    gameReverter.RefreshVersionState();

        initializeGameReverters();
        var check = initGameVersion();
        // After a revert, an unsupported version leaves the dialog in close-only mode, once the
        // new check has finished.
        new Thread(() =>
        {
            check.Join();
            CanCloseOnly = !IsGameVersionSupported;
        }).Start();
        RaisePropertyChanged(nameof(GameVersion));
        RaisePropertyChanged(nameof(GameBackupSizeText));
    }

    private void showAnnouncment()
    {
        // Runs on its own thread; the argument 5000 is passed straight to FetchLatestVersion, and
        // the setter announces HasAnnouncement too.
        AnnouncementText = LauncherApp.FetchLatestVersion(5000);
    }

    private void onBetterPluginInfoPrpertyChangedEventHandler(object sender,
        PropertyChangedEventArgs e)
    {
        RaisePropertyChanged(nameof(StartupScriptPreviewContents));
    }

    /// <summary>
    /// Values are stored in settings by member name through ToString and Enum.Parse, so renaming a
    /// member makes saved files fail to load; the numeric values are not stored.
    /// </summary>
    public enum ConsoleRenderingMethodEnum
    {
        Automatic = 0,
        AlwaysForms = 1,
        AlwaysNatives = 2
    }
}
