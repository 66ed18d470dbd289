using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;

public partial class LauncherApp : Application
{
    private static readonly object hostObject = CreateLockObject();

    private static readonly object cacheLock = CreateLockObject();

    private static readonly object downloadLock = CreateLockObject();

    private static readonly object logLock = CreateLockObject();

    /// <summary>
    /// Unknown until the working folder has been classified once.
    /// </summary>
    private static ImageKind cachedHandle = ImageKind.Unknown;

    private static Dictionary<string, string> settingsCache;

    /// <summary>
    /// The text that FetchLatestVersion(int) read last; null when that fetch failed.
    /// </summary>
    private static string assemblyPath;

    private static Assembly currentAssembly;

    private static bool forceOffline;

    /// <summary>
    /// Logging is on; read as IsReady.
    /// </summary>
    private static bool isElevationChecked;

    private static bool isInitialized;

    /// <summary>
    /// The single-instance mutex, held for the process lifetime.
    /// </summary>
    private static Mutex _07SevEJQWHF2QeCryfY4RAYEFzH;

    /// <summary>
    /// The application's content has been loaded.
    /// </summary>
    private bool _Z3idOUBQUG8OfdnmQ7H5lQAmuak;

    private static Version configuredVersion;

    private static Version configuredLauncherVersion;

    private static int[] supportedBuilds;

    internal static readonly Random RandomSource = CreateRandom();

    internal static readonly ProductInfoBase Config = CreateDefaultHandler();

    internal static bool IsDebugEnabled { get; private set; }

    /// <summary>
    /// The start: each flow runs in turn, and the options window (or the crash report) is the last
    /// one. Windows come and go before it, so only an explicit call ends the launcher.
    /// </summary>
    private void RunStartupFlow(object sender, StartupEventArgs e)
    {
        ShutdownMode = ShutdownMode.OnExplicitShutdown;
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        IsReady = e.Args.Contains("-log");
        forceOffline = HasSetting("offline");
        IsDebugEnabled = HasSetting("debug");
        if (!IsFirstInstance())
        {
            ExitLauncher();
            return;
        }

        CheckSystemAndReport();
        ConfirmAction();
        RunLauncherProcesses();
        StartWorkerAndReport();
        CheckForUpdates(false);
        if (!TryLoginOrChangePassword())
        {
            ExitLauncher();
            return;
        }

        if (!GetFlag(Module.ds<string>(1342827467u)))
            ShowMainWindow();
        MainWindow dependencyWindow = new MainWindow();
        DependencyCheckViewModel dependencyCheck = new DependencyCheckViewModel(dependencyWindow);
        SetDataContext(dependencyWindow, dependencyCheck);
        dependencyCheck.ShowDialog();
        CheckVersionInfo(false, false);
        isInitialized = true;
        ScanDirectories(false);

        if (HasSetting("minidump"))
        {
            MainWindow2 reportWindow = new MainWindow2();
            ReportViewModel report = new ReportViewModel(reportWindow);
            report.MiniDumpPath = GetSettings()["minidump"];
            string pluginPath;
            GetSettings().TryGetValue("plugin", out pluginPath);
            report.CrashedPluginPath = pluginPath;
            SetDataContext(reportWindow, report);
            report.ShowDialog();
        }
        else
        {
            ShowMainWindow(!IsSupportedVersion);
        }
        ExitLauncher();
    }

    /// <summary>
    /// Appends a line to the launcher's log file while logging is on.
    /// </summary>
    internal static void Log(string text)
    {
        if (!IsReady)
        {
            return;
        }
        lock (logLock)
        {
            File.AppendAllText(CombinePath(GetCurrentDirectory(), "Launcher.log"), text + Environment.NewLine);
        }
    }

    internal static void ExitLauncher()
    {
        Environment.Exit(0);
    }

    /// <summary>
    /// Starts the launcher's own executable again and ends this one with the exit code. The
    /// single-instance mutex is let go first, so that the new process counts as the first.
    /// </summary>
    internal static void Restart(string arguments, bool elevated, uint exitCode, string parameter)
    {
        Process process = new Process();
        process.StartInfo.FileName = GetExecutingAssembly().Location;
        process.StartInfo.Arguments = parameter == null ? arguments : arguments + " " + parameter;
        if (elevated)
        {
            process.StartInfo.Verb = "runas";
        }
        _07SevEJQWHF2QeCryfY4RAYEFzH.Close();
        process.Start();
        Environment.Exit((int)exitCode);
    }

    /// <summary>
    /// Flags persist in the launcher's INI file; one never set reads as false.
    /// </summary>
    internal static bool GetFlag(string name)
    {
        bool value;
        return bool.TryParse(new IniFile(CombinePath(GetCurrentDirectory(), "launcher.ini")).ReadValue("Flags", name, null), out value) && value;
    }

    internal static void SetFlag(string name, bool value = true)
    {
        new IniFile(CombinePath(GetCurrentDirectory(), "launcher.ini")).WriteValue("Flags", name, value.ToString());
    }

    internal static string CreateTempDirectory()
    {
        string path = CombinePath(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(path);
        return path;
    }

    /// <summary>
    /// Deletes the folder with its content. A folder that cannot be deleted stays, unless the
    /// caller asks for the error.
    /// </summary>
    internal static void DeleteDirectory(string path, bool throwOnError)
    {
        try
        {
            Directory.Delete(path, true);
        }
        catch (Exception) when (!throwOnError)
        {
        }
    }

    /// <summary>
    /// The file version of the game's executable, read once; null when the file is missing.
    /// </summary>
    internal static Version ConfiguredVersion => configuredVersion ?? (configuredVersion = ReadFileVersion(Config.Company));

    /// <summary>
    /// The file version of the game's launcher, read once; null when the file is missing.
    /// </summary>
    internal static Version ConfiguredLauncherVersion => configuredLauncherVersion ?? (configuredLauncherVersion = ReadFileVersion(Config.Product));

    /// <summary>
    /// After an install, reads both versions again from the files.
    /// </summary>
    internal static void RefreshStatus()
    {
        configuredVersion = ReadFileVersion(Config.Company);
        configuredLauncherVersion = ReadFileVersion(Config.Product);
    }

    /// <summary>
    /// A version resource such as "1, 0, 2944, 0" reads as 1.0.2944.0.
    /// </summary>
    private static Version ReadFileVersion(string fileName)
    {
        Version version = null;
        string path = CombinePath(GetCurrentDirectory(), fileName);
        if (FileExists(path))
        {
            TryParseVersion(TrimText(ReplaceString(ReplaceChar(GetFileVersion(GetFileVersionInfo(path)), ',', '.'), " ", string.Empty)), ref version);
        }
        return version;
    }

    internal static Version AssemblyFileVersion
    {
        get
        {
            object[] attributes = GetCustomAttributes(GetExecutingAssembly(), GetTypeFromHandle(typeof(AssemblyFileVersionAttribute).TypeHandle), false);
            return ParseVersion(GetAssemblyFileVersion((AssemblyFileVersionAttribute)attributes[0]));
        }
    }

    internal static string AssemblyVersionText => ToStringValue(AssemblyFileVersion);

    /// <summary>
    /// The game builds that the launcher supports: the one the update server names as the latest,
    /// asked once.
    /// </summary>
    internal static int[] ExcludedIds => supportedBuilds ?? (supportedBuilds = new int[] { FetchLatestBuildNumber() });

    internal static bool IsSupportedVersion => ExcludedIds.Contains(GetVersionBuild(ConfiguredVersion));

    /// <summary>
    /// True when the game executable is one the launcher refuses; otherwise the detected version
    /// is the reason it is not supported.
    /// </summary>
    internal static bool CheckExecutable(out string version)
    {
        version = ToStringValue(ConfiguredVersion);
        return IsSessionLocked;
    }

    /// <summary>
    /// The store edition of the game ships the store's client library beside its executable.
    /// </summary>
    internal static bool IsHostAllowed => FileExists(CombinePath(GetCurrentDirectory(), "steam_api64.dll"));

    /// <summary>
    /// The name of the program that opens web links; null when the registry does not tell.
    /// </summary>
    internal static string InstallPath
    {
        get
        {
            try
            {
                using (RegistryKey choice = OpenRegistrySubKey(Registry.CurrentUser, @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice"))
                using (RegistryKey application = OpenRegistrySubKey(Registry.ClassesRoot, (string)GetRegistryValue(choice, "ProgId") + @"\Application"))
                {
                    return (string)GetRegistryValue(application, "ApplicationName");
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    internal static bool IsAdministrator => IsInBuiltInRole(CreateWindowsPrincipal(GetCurrentWindowsIdentity()), WindowsBuiltInRole.Administrator);

    /// <summary>
    /// The working folder lies on the drive that holds Windows.
    /// </summary>
    internal static bool IsOnSystemDrive => string.Equals(GetPathRoot(GetCurrentDirectory()), GetPathRoot(GetFolderPath(Environment.SpecialFolder.Windows)), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The x64 Visual C++ runtime of that version (10 for 2010, 14 for 2015 and later) is
    /// installed. Its installers record it in the 64-bit or in the 32-bit view of the registry.
    /// </summary>
    internal static bool IsVisualCppRuntimeInstalled(float version)
    {
        string path = string.Format(GetInvariantCulture(), version < 14f
            ? @"SOFTWARE\Microsoft\VisualStudio\{0:0.0}\VC\VCRedist\x64"
            : @"SOFTWARE\Microsoft\VisualStudio\{0:0.0}\VC\Runtimes\x64", version);
        foreach (RegistryView view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
        {
            using (RegistryKey key = OpenRegistrySubKey(RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view), path))
            {
                if (key != null && Convert.ToInt32(GetRegistryValueOrDefault(key, "Installed", 0)) == 1)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Windows has its media features, which the N editions leave out.
    /// </summary>
    internal static bool HasSystemFeature()
    {
        return FileExists(CombinePath(Environment.SystemDirectory, "mfplat.dll"));
    }

    /// <summary>
    /// Shows a short notice. With wait it stays for two seconds and the call returns once it has
    /// closed; otherwise the call returns at once.
    /// </summary>
    internal static void ShowStatus(string text, bool wait = true)
    {
        SplashWindow2 window = new SplashWindow2();
        window.MessageText.Text = text;
        if (!wait)
        {
            window.Show();
            return;
        }
        DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
        timer.Tick += (sender, e) =>
        {
            timer.Stop();
            window.Close();
        };
        timer.Start();
        window.ShowDialog();
    }

    /// <summary>
    /// Asks the store client to verify the game's files.
    /// </summary>
    internal static void VerifyGameFiles(int appId)
    {
        ShellIntegration.RegisterFileType("steam://validate/" + appId);
    }

    /// <summary>
    /// The list of the files that the installed package holds lies beside the launcher.
    /// </summary>
    internal static string GetPackagePath()
    {
        return CombinePath(AppDomain.CurrentDomain.BaseDirectory, "LauncherPackage.txt");
    }

    private static ResultCode CreateResultCode(string channel)
    {
        return IsNullOrWhiteSpaceText(channel) ? null : new ResultCode(channel);
    }

    /// <summary>
    /// As with FetchLatestVersion, a request that fails reads as version 0.0.0.0, which offers no
    /// update.
    /// </summary>
    private static string ReadRemoteVersion(ResultCode source)
    {
        try
        {
            WebRequest request = CreateWebRequest(source.VersionUri);
            SetRequestTimeout(request, 5000);
            using (WebResponse response = GetResponse(request))
            using (StreamReader reader = CreateStreamReader(GetResponseStream(response)))
            {
                return TrimText(ReadToEnd(reader));
            }
        }
        catch
        {
            return ToStringValue(CreateVersion(0, 0, 0, 0));
        }
    }

    /// <summary>
    /// Downloads the update package, unpacks it into the update folder and writes the pending list
    /// that RunLauncherProcesses applies at the next start: a comment line with both versions,
    /// then the downloaded package, which goes once the update is in place.
    /// </summary>
    private static void aah(ResultCode source, Version local, Version remote, t progress)
    {
        string packagePath = CombinePath(GetCurrentDirectory(), Path.GetFileName(source.PackageUri.LocalPath));
        using (WebResponse response = GetResponse(CreateWebRequest(source.PackageUri)))
        using (Stream stream = GetResponseStream(response))
        using (FileStream file = new FileStream(packagePath, FileMode.Create, FileAccess.Write))
        {
            byte[] buffer = new byte[0x10000];
            int read;
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                file.Write(buffer, 0, read);
                progress.Report(file.Length, response.ContentLength);
            }
        }
        using (Archive package = Archive.Open(packagePath))
        {
            package.ExtractAll(CombinePath(GetCurrentDirectory(), Module.ds<string>(3058664944u)));
        }
        File.WriteAllLines(CombinePath(GetCurrentDirectory(), Module.dr<string>(4012836494u)),
            new string[] { Module.ds<string>(133198415u) + local + " " + remote, packagePath }, Encoding.UTF8);
    }

    internal static bool IsVersionAtLeast(Version version, Version minimum)
    {
        return version >= minimum;
    }

    internal static string UrlEncodeText(string text)
    {
        return WebUtility.UrlEncode(text);
    }

    internal static string NormalizePath(string path)
    {
        return GetFullPath(path);
    }

    internal static double RoundUp(double value)
    {
        return Math.Ceiling(value);
    }

    internal static StringBuilder CreateStringBuilder()
    {
        return new StringBuilder();
    }

    internal static string TrimChars(string text, char[] trimChars)
    {
        return text.TrimEnd(trimChars);
    }

    internal static StringBuilder AppendTextLine(StringBuilder builder, string text)
    {
        return builder.AppendLine(text);
    }

    internal static string SubstringFrom(string text, int startIndex)
    {
        return text.Substring(startIndex);
    }

    internal static MessageBoxResult ShowMessageBox(string text, string caption, MessageBoxButton button, MessageBoxImage icon)
    {
        return MessageBox.Show(text, caption, button, icon);
    }

    internal static void SetDataContext(FrameworkElement element, object dataContext)
    {
        element.DataContext = dataContext;
    }

    internal static Uri CreateUri(string uriString, UriKind uriKind)
    {
        return new Uri(uriString, uriKind);
    }

    internal static void LoadXamlComponent(object component, Uri resourceLocator)
    {
        LoadComponent(component, resourceLocator);
    }

    internal static void AddStartupHandler(Application application, StartupEventHandler handler)
    {
        application.Startup += handler;
    }

    internal static int RunApplication(Application application)
    {
        return application.Run();
    }

    private static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
    {
        return new AssemblyName(args.Name).Name == currentAssembly.GetName().Name ? currentAssembly : null;
    }

    private sealed partial class LoadingState
    {
        public volatile ProgressDialog Dialog;

        public bool IsInstalled;

        public volatile bool IsLoaded;
    }
}
