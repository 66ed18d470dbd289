using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using Microsoft.Win32;
using dnlib.DotNet;

public partial class LauncherApp : Application
{
    /// <summary>
    /// Gathers candidate files from the working directory and, if it exists, the plugin subfolder.
    /// When not silent, the list is shown to the user for confirmation before each file is
    /// processed.
    /// </summary>
    static internal void ScanDirectories(bool silent)
    {
        FileListCollector collector = new FileListCollector();
        collector.CollectedFiles = new List<string>();
        Action<String> addFile = collector.AddIfExists;
        var pluginsFolder = Path.Combine(Environment.CurrentDirectory, Module.dq<string>(1170733638u));
        var files = Directory.GetFiles(Environment.CurrentDirectory, Module.dr<string>(1829209087u), SearchOption.TopDirectoryOnly);
        // The same file can match more than one pattern. Whether that leads to a duplicate depends
        // on AddIfExists.
        for (var i = 0; i < files.Length; i++) addFile(files[i]);
        files = Directory.GetFiles(Environment.CurrentDirectory, Module.dr<string>(3096133328u), SearchOption.TopDirectoryOnly);
        for (var i = 0; i < files.Length; i++) addFile(files[i]);
        if (Directory.Exists(pluginsFolder) == true)
        {
            files = Directory.GetFiles(pluginsFolder, Module.dr<string>(1829209087u), SearchOption.TopDirectoryOnly);
            for (var i = 0; i < files.Length; i++) addFile(files[i]);
            files = Directory.GetFiles(pluginsFolder, Module.dq<string>(1640524109u), SearchOption.TopDirectoryOnly);
            for (var i = 0; i < files.Length; i++) addFile(files[i]);
        }
        // If no files were found, the method returns before any dialog is shown or any file is
        // touched.
        if (collector.CollectedFiles.Count <= 0)
        {
            return;
        }
        StringBuilder fileList = CreateStringBuilder();
        // Each collected path is shown relative to the working directory: the prefix is the
        // directory with trailing backslashes trimmed plus a separator string. For "C:\Game\" the
        // trim gives "C:\Game", so with a one-character separator every path loses its first 8
        // characters before it is listed.
        int prefixLength = GetLength(ConcatStrings(TrimChars(Environment.CurrentDirectory, new char[] { '\\' }), Module.dr<string>(743317958u)));
        foreach (string file in collector.CollectedFiles)
        {
            // This assumes every collected path starts with the working directory. Paths from the
            // plugin subfolder do, because they are built with Path.Combine on that same
            // directory.
            AppendTextLine(fileList, SubstringFrom(file, prefixLength));
        }
        // Silent mode processes the files without asking and skips the follow-up calls after
        // processing.
        if (silent == false)
        {
            if (ShowMessageBox(ConcatArray(new String[] { Module.dn<string>(1336111065u), Environment.NewLine, Module.dr<string>(1037949612u), Environment.NewLine, Environment.NewLine, TrimText(ToStringValue(fileList)), Environment.NewLine, Environment.NewLine, Module.dn<string>(1231240626u) }), Module.ds<string>(670336447u), MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes)
            {
                return;
            }
        }
        foreach (String file in collector.CollectedFiles)
        {
            // Each file is checked again right before processing, because it may have been removed
            // while the confirmation dialog was open.
            if (FileExists(file) && NativeFile.IsFilePresent(file)) NativeFile.CheckMarker(file);
        }
        if (silent == false)
        {
            Restart("", false, 1, null);
            ExitLauncher();
        }
    }

    /// <summary>
    /// Shows a warning only when the framework report has some text. A null or whitespace-only
    /// report means there is nothing to warn about, and the method returns without showing
    /// anything.
    /// </summary>
    static internal void ConfirmAction()
    {
        var report = FrameworkVersionReader.GetFrameworkReport();
        if (IsNullOrWhiteSpaceText(report))
        {
            return;
        }
        // The follow-up action runs only when the user answers Yes.
        if (ShowMessageBox(ConcatArray(new String[] { Module.dp<string>(1417723126u), Environment.NewLine, Environment.NewLine, report, Environment.NewLine, Environment.NewLine, Module.dp<string>(1055126025u) }), Module.dq<string>(3346929810u), MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.Yes) ExitLauncher();
    }

    /// <summary>
    /// The debug block runs before the window opens, so its INI writes are already in place when
    /// the view model is created.
    /// </summary>
    static internal void ShowMainWindow(bool canCloseOnly = false)
    {
        if (IsDebugEnabled)
        {
            IniFile iniFile = new IniFile(CombinePath(GetCurrentDirectory(), Module.dn<string>(657819153u)));
            iniFile.WriteValue(Module.dr<string>(3548107796u), Module.dn<string>(4040917363u), Module.dp<string>(2411733212u));
            iniFile.WriteValue(Module.dp<string>(2868111530u), Module.dr<string>(3915334511u), Module.dq<string>(2075817873u));
            iniFile.WriteValue(Module.dq<string>(706314473u), Module.ds<string>(2079552101u), Module.ds<string>(1509110062u));
            iniFile.WriteValue(Module.dr<string>(3644393155u), Module.ds<string>(3354601967u), Module.ds<string>(267601643u));
            Log(Module.dp<string>(1123851708u));
            Log(Module.ds<string>(439107918u));
        }
        Log(Module.ds<string>(3992126900u));
        string defaultFile = CombinePath(GetCurrentDirectory(), Module.ds<string>(1576192956u));
        // The default file is written only when it is missing, which keeps any existing content
        // the user has.
        if (!FileExists(defaultFile)) WriteAllText(defaultFile, Module.dr<string>(2472845192u));
        MainWindow5 window = new MainWindow5();
        MainWindowViewModel viewModel = new MainWindowViewModel(window);
        // CanCloseOnly is set before the data context is attached and before the dialog is shown,
        // so the view model already has the value when the window appears.
        viewModel.CanCloseOnly = canCloseOnly;
        SetDataContext(window, viewModel);
        // This call blocks until the dialog closes. The two log calls after it run only once the
        // window is gone.
        viewModel.ShowDialog();
        Log(Module.dq<string>(369412172u));
        Log(Module.ds<string>(439107918u));
    }

    static internal bool CheckVersionInfo(bool force, bool autoConfirm)
    {
        // Once initialization has run, only a forced call repeats the check.
        if (isInitialized && force == false)
        {
            return false;
        }
        // When an update is already pending, only a forced call goes on to the update window. In
        // that case the version comparison and the confirmation prompt are skipped.
        bool updatePending = GetFlag(ConcatStrings(Module.dq<string>(529910559u), ConfiguredVersion == null ? null : ToStringValue(ConfiguredVersion)));
        if (updatePending && force == false)
        {
            return false;
        }
        if (updatePending == false)
        {
            var configuredVersion = ConfiguredVersion;
            var availableVersion = ConfiguredLauncherVersion;
            // The update check needs both the configured and the available version. If either is
            // null, the method returns false without asking the user.
            if (VersionEquals(configuredVersion, null) || VersionEquals(availableVersion, null))
            {
                Log(Module.dr<string>(3963022650u));
                return false;
            }
            Log(Module.dq<string>(2130212553u));
            // Unless forced, a version pair that the updater already knows ends the check quietly.
            // A forced call always continues to the prompt.
            if (force == false && Updater.ContainsVersionPair(configuredVersion, availableVersion))
            {
                Log(Module.dq<string>(1374747769u));
                return false;
            }
            Log(Module.dq<string>(309165147u));
            bool confirmed = true;
            // With autoConfirm the disk-space estimate and the question are skipped, and confirmed
            // stays true.
            if (autoConfirm == false)
            {
                // The directory size is converted from bytes to megabytes, rounded up to the next
                // multiple of 10, and then 10 is added as headroom. For example, 123,456,789 bytes
                // is about 117.7 MB, which rounds up to 120 and becomes 130 MB.
                double requiredSpace = Updater.GetDirectorySize() / 1024.0 / 1024.0;
                requiredSpace = RoundUp(requiredSpace / 10) * 10;
                requiredSpace += 10;
                Log(Module.dr<string>(782195734u));
                // The invariant culture keeps the number format the same on every machine, so the
                // decimal separator does not change with the user's locale.
                string requiredSpaceText = requiredSpace.ToString(Module.ds<string>(4028755067u), GetInvariantCulture());
                confirmed = DialogHelper.ShowConfirmation(
                ConcatArray(new String[] { Module.ds<string>(805214555u), requiredSpaceText, Module.dr<string>(4041085745u), Environment.NewLine, Environment.NewLine, Module.dn<string>(87339984u) }),
Module.dr<string>(3180573538u), MessageBoxButton.YesNo, MessageBoxImage.Question, 0, true);
            }
            Log(ConcatStrings(Module.dn<string>(3362858232u), confirmed.ToString()));
            // A declined update logs the configured version and returns false, so the update
            // window is never shown.
            if (confirmed == false)
            {
                Log(ConcatStrings(Module.dp<string>(1780320227u), ConfiguredVersion == null ? null : ToStringValue(ConfiguredVersion)));
                Log(Module.dq<string>(1374747769u));
                return false;
            }
            Log(Module.dn<string>(975139993u));
        }
        // Both paths that reach here, a confirmed update or a forced call with an update pending,
        // end in the modal update window. The method returns true only after that window closes.
        SpinnerWindow spinner = new SpinnerWindow();
        UpdateCheckPage updatePage = new UpdateCheckPage(spinner);
        SetDataContext(spinner, updatePage);
        updatePage.ShowDialog();
        Log(Module.dp<string>(2292542390u));
        return true;
    }

    /// <summary>
    /// The flag makes loading idempotent: the XAML is loaded and the startup handler is attached
    /// only on the first call, so a repeated call cannot register the handler twice.
    /// </summary>
    public void InitializeComponent()
    {
        if (!_Z3idOUBQUG8OfdnmQ7H5lQAmuak)
        {
            _Z3idOUBQUG8OfdnmQ7H5lQAmuak = true;
            LoadXamlComponent(this, CreateUri(Module.dq<string>(3848667659u), UriKind.Relative));
            AddStartupHandler(this, new StartupEventHandler(Window_Startup));
        }
    }

    /// <summary>
    /// WPF requires an STA thread for its UI objects, so Main carries STAThread.
    /// </summary>
    [STAThread]
    public static void Main()
    {
        var app = new LauncherApp();
        // The component has to be initialized before RunApplication, so the XAML and the startup
        // handler are in place when the application starts.
        app.InitializeComponent();
        RunApplication(app);
    }

    internal static object CreateLockObject()
    {
        return new object();
    }

    /// <summary>
    /// The lockTaken overload sets the flag only once the lock is really held, so callers can
    /// decide safely whether to call ExitMonitor in a finally block.
    /// </summary>
    internal static void EnterMonitor(object lockObject, ref bool lockTaken)
    {
        Monitor.Enter(lockObject, ref lockTaken);
    }

    internal static string GetCurrentDirectory()
    {
        return Environment.CurrentDirectory;
    }

    internal static string CombinePath(string first, string second)
    {
        return Path.Combine(first, second);
    }

    internal static bool FileExists(string path)
    {
        return File.Exists(path);
    }

    internal static void ExitMonitor(object lockObject)
    {
        Monitor.Exit(lockObject);
    }

    /// <summary>
    /// Uses the Version equality operator, which handles null: two nulls are equal, and null is
    /// never equal to a non-null version.
    /// </summary>
    internal static bool VersionEquals(Version first, Version second)
    {
        return first == second;
    }

    internal static FileVersionInfo GetFileVersionInfo(string path)
    {
        return FileVersionInfo.GetVersionInfo(path);
    }

    internal static string GetProductVersion(FileVersionInfo info)
    {
        return info.ProductVersion;
    }

    internal static string ReplaceChar(string text, char oldChar, char newChar)
    {
        return text.Replace(oldChar, newChar);
    }

    internal static string ReplaceString(string text, string oldValue, string newValue)
    {
        return text.Replace(oldValue, newValue);
    }

    internal static string TrimText(string text)
    {
        return text.Trim();
    }

    internal static Version ParseVersion(string text)
    {
        return Version.Parse(text);
    }

    internal static Version CreateVersion(int major, int minor, int build, int revision)
    {
        return new Version(major, minor, build, revision);
    }

    internal static bool IsNullOrEmptyText(string text)
    {
        return string.IsNullOrEmpty(text);
    }

    internal static string GetFileVersion(FileVersionInfo info)
    {
        return info.FileVersion;
    }

    internal static System.Reflection.Assembly GetExecutingAssembly()
    {
        return System.Reflection.Assembly.GetExecutingAssembly();
    }

    internal static Type GetTypeFromHandle(RuntimeTypeHandle handle)
    {
        return Type.GetTypeFromHandle(handle);
    }

    internal static object[] GetCustomAttributes(System.Reflection.Assembly assembly, Type attributeType, bool inherit)
    {
        return assembly.GetCustomAttributes(attributeType, inherit);
    }

    internal static string GetAssemblyFileVersion(System.Reflection.AssemblyFileVersionAttribute attribute)
    {
        return attribute.Version;
    }

    /// <summary>
    /// Throws NullReferenceException on null. Callers above guard ConfiguredVersion before calling
    /// it.
    /// </summary>
    internal static string ToStringValue(object value)
    {
        return value.ToString();
    }

    internal static string ConcatStrings(string first, string second)
    {
        return first + second;
    }

    internal static Random CreateRandom()
    {
        return new Random();
    }

    internal static bool HasProcessExited(Process process)
    {
        return process.HasExited;
    }

    internal static WindowsIdentity GetCurrentWindowsIdentity()
    {
        return WindowsIdentity.GetCurrent();
    }

    internal static WindowsPrincipal CreateWindowsPrincipal(WindowsIdentity identity)
    {
        return new WindowsPrincipal(identity);
    }

    internal static bool IsInBuiltInRole(WindowsPrincipal principal, WindowsBuiltInRole role)
    {
        return principal.IsInRole(role);
    }

    internal static bool IsInRoleById(WindowsPrincipal principal, int roleId)
    {
        return principal.IsInRole(roleId);
    }

    internal static RegistryKey OpenRegistrySubKey(RegistryKey key, string name)
    {
        return key.OpenSubKey(name);
    }

    internal static object GetRegistryValue(RegistryKey key, string name)
    {
        return key.GetValue(name);
    }

    internal static object GetRegistryValueOrDefault(RegistryKey key, string name, object defaultValue)
    {
        return key.GetValue(name, defaultValue);
    }

    internal static string ToLowerText(string text)
    {
        return text.ToLower();
    }

    internal static bool ContainsText(string text, string value)
    {
        return text.Contains(value);
    }

    internal static void DisposeObject(IDisposable disposable)
    {
        disposable.Dispose();
    }

    internal static bool IsNullOrWhiteSpaceText(string text)
    {
        return string.IsNullOrWhiteSpace(text);
    }

    internal static string GetFullPath(string path)
    {
        return Path.GetFullPath(path);
    }

    internal static string SubstringText(string text, int startIndex, int length)
    {
        return text.Substring(startIndex, length);
    }

    internal static string ToUpperText(string text)
    {
        return text.ToUpper();
    }

    internal static DriveInfo[] GetDrives()
    {
        return DriveInfo.GetDrives();
    }

    internal static string GetDriveFormat(DriveInfo drive)
    {
        return drive.DriveFormat;
    }

    /// <summary>
    /// Ordinal, case-sensitive comparison. Two null strings compare as equal.
    /// </summary>
    internal static bool EqualsText(string first, string second)
    {
        return first == second;
    }

    internal static int GetVersionBuild(Version version)
    {
        return version.Build;
    }

    internal static int GetVersionRevision(Version version)
    {
        return version.Revision;
    }

    internal static HttpWebRequest CreateHttpRequest(string url)
    {
        return WebRequest.CreateHttp(url);
    }

    internal static void SetRequestTimeout(WebRequest request, int timeout)
    {
        request.Timeout = timeout;
    }

    internal static WebResponse GetResponse(WebRequest request)
    {
        return request.GetResponse();
    }

    internal static HttpStatusCode GetStatusCode(HttpWebResponse response)
    {
        return response.StatusCode;
    }

    internal static Ping CreatePing()
    {
        return new Ping();
    }

    internal static PingReply SendPing(Ping ping, string host)
    {
        return ping.Send(host);
    }

    internal static IPStatus GetPingStatus(PingReply reply)
    {
        return reply.Status;
    }

    internal static Stream GetManifestResourceStream(System.Reflection.Assembly assembly, string name)
    {
        return assembly.GetManifestResourceStream(name);
    }

    internal static StreamReader CreateStreamReader(Stream stream)
    {
        return new StreamReader(stream);
    }

    internal static string ReadToEnd(TextReader reader)
    {
        return reader.ReadToEnd();
    }

    internal static int LastIndexOfChar(string text, char value)
    {
        return text.LastIndexOf(value);
    }

    internal static string[] SplitByChars(string text, char[] separators)
    {
        return text.Split(separators);
    }

    internal static int GetLength(string text)
    {
        return text.Length;
    }

    internal static string ConcatArray(string[] values)
    {
        return string.Concat(values);
    }

    internal static string ConcatThree(string first, string second, string third)
    {
        return first + second + third;
    }

    internal static CultureInfo GetInvariantCulture()
    {
        return CultureInfo.InvariantCulture;
    }

    internal static string GetFolderPath(Environment.SpecialFolder folder)
    {
        return Environment.GetFolderPath(folder);
    }

    internal static string GetPathRoot(string path)
    {
        return Path.GetPathRoot(path);
    }

    internal static bool DirectoryExists(string path)
    {
        return Directory.Exists(path);
    }

    internal static void WriteAllText(string path, string contents)
    {
        File.WriteAllText(path, contents);
    }

    internal static void DeleteFile(string path)
    {
        File.Delete(path);
    }

    internal static IntPtr GetProcessHandle(Process process)
    {
        return process.Handle;
    }

    internal static Uri CreateUri(string uriString)
    {
        return new Uri(uriString);
    }

    internal static WebRequest CreateWebRequest(Uri uri)
    {
        return WebRequest.Create(uri);
    }

    internal static Stream GetResponseStream(WebResponse response)
    {
        return response.GetResponseStream();
    }

    /// <summary>
    /// Version.TryParse leaves version null on failure, overwriting whatever value the caller
    /// passed in.
    /// </summary>
    internal static bool TryParseVersion(string text, ref Version version)
    {
        return Version.TryParse(text, out version);
    }

    internal static Process[] GetProcessesByName(string name)
    {
        return Process.GetProcessesByName(name);
    }

    internal static CustomAttributeCollection GetModuleAttributes(ModuleDef module)
    {
        return module.CustomAttributes;
    }

    internal static ITypeDefOrRef GetAttributeType(CustomAttribute attribute)
    {
        return attribute.AttributeType;
    }

    internal static string GetFullName(IFullName item)
    {
        return item.FullName;
    }

    internal static IList<CAArgument> GetConstructorArguments(CustomAttribute attribute)
    {
        return attribute.ConstructorArguments;
    }

    internal static IEnumerable<CANamedArgument> GetNamedProperties(CustomAttribute attribute)
    {
        return attribute.Properties;
    }

    internal static UTF8String GetArgumentName(CANamedArgument argument)
    {
        return argument.Name;
    }

    internal static bool NameEquals(UTF8String name, string text)
    {
        return name == text;
    }

    internal static CAArgument GetNamedArgument(CANamedArgument argument)
    {
        return argument.Argument;
    }

    internal static bool MoveNextEnumerator(IEnumerator enumerator)
    {
        return enumerator.MoveNext();
    }

    /// <summary>
    /// Matching ignores case using invariant-culture rules, so the result does not depend on the
    /// user's locale.
    /// </summary>
    internal static StringComparer GetCaseInsensitiveComparer()
    {
        return StringComparer.InvariantCultureIgnoreCase;
    }

    internal static string[] GetCommandLineArgs()
    {
        return Environment.GetCommandLineArgs();
    }

    internal static bool StartsWithText(string text, string value, StringComparison comparison)
    {
        return text.StartsWith(value, comparison);
    }

    internal static int IndexOfChar(string text, char value)
    {
        return text.IndexOf(value);
    }
}
