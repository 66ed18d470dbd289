/*
 * Backs a WPF crash dialog whose commands let the user discard the crash (deleting the minidump),
 * build a text report, build a detailed archive, open links, exit or restart.
 * Command_GenerateReport sets IsGeneratingReport and runs GenerateReport on a new thread, which
 * gathers crash info, a trimmed log and MD5 hashes into CrashReportText while updating Status,
 * SubStatus and Progress, then hands CompleteReport to the UI thread. GenerateDetailedReport
 * closes the view and runs CreateDetailedReport under a progress dialog; the archive holds
 * whatever CrashReportText contains at that moment. That archive is a compressed zip inside an
 * AES-256 zip, whose file is byte-altered and followed by a marker and the altered password.
 * Plugin details come from CrashedPluginPath, which yields null once its file is gone.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Ionic.Zip;
using Ionic.Zlib;

public sealed class ReportViewModel : DialogWindowBase
{
    #region Fields

    /// <summary>
    /// Filled only by GenerateReport, and read back by CreateDetailedReport when it builds the
    /// archive.
    /// </summary>
    private string crashReportText;
    private string status;
    private string subStatus;
    private double progress;
    private bool isGeneratingReport;
    private bool expandWindow;
    /// <summary>
    /// The setter raises a change notification, but Command_Exit and Command_DontGenerateReport
    /// write this field directly, so they raise none.
    /// </summary>
    private bool allowExit;
    private string crashedPluginPath;
    /// <summary>
    /// Set by the owner through MiniDumpPath. It may be null or name a missing file, and both users
    /// check for that before touching it.
    /// </summary>
    private string miniDumpPath;
    private System.Windows.Input.ICommand startGeneratingReportCommand;
    private System.Windows.Input.ICommand doNotGenerateReportCommand;
    private System.Windows.Input.ICommand openLinkCommand;
    private System.Windows.Input.ICommand exitCommand;
    private System.Windows.Input.ICommand restartCommand;
    private System.Windows.Input.ICommand generateDetailedReportCommand;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Wires each command to its handler. Status and SubStatus start from the same fixed string.
    /// </summary>
    public ReportViewModel(Window w) : base(w)
    {
        Status = Module.dn<string>(1726570260u);
        SubStatus = Module.dn<string>(1726570260u);
        Progress = 0;
        exitCommand = new RelayCommand(Command_Exit);
        startGeneratingReportCommand = new RelayCommand(Command_GenerateReport);
        doNotGenerateReportCommand = new RelayCommand(Command_DontGenerateReport);
        restartCommand = new RelayCommand(obj => RestartGame());
        // This command can execute only when its parameter is a string. Because `is` is false for
        // null, a null parameter disables it.
        openLinkCommand = new RelayCommand(Command_OpenLink, v => v is string && (string)v != null, null, Array.Empty<string>());
        generateDetailedReportCommand = new RelayCommand(Command_GenerateDetailedReport);
    }

    #endregion Constructors

    #region Properties

    public string CrashReportText
    {
        get { return crashReportText; }
        // Private setter: only GenerateReport assigns it, from its worker thread.
        private set
        {
            crashReportText = value;
            RaisePropertyChanged(Module.dq<string>(738125527u));
        }
    }

    public string Status
    {
        get { return status; }
        set
        {
            status = value;
            RaisePropertyChanged(Module.dn<string>(2051088545u));
        }
    }

    public string SubStatus
    {
        get { return subStatus; }
        set
        {
            subStatus = value;
            RaisePropertyChanged(Module.dq<string>(3796132878u));
        }
    }

    public double Progress
    {
        get { return progress; }
        set
        {
            progress = value;
            RaisePropertyChanged(Module.dp<string>(426545608u));
        }
    }

    /// <summary>
    /// Despite its name, this returns the launcher's install path.
    /// </summary>
    public string DefaultBrowserName
    {
        get { return LauncherApp.InstallPath; }
    }

    public bool IsGeneratingReport
    {
        get { return isGeneratingReport; }
        // Raises two change notifications, because IsNotGeneratingReport has no setter and is
        // computed from this field.
        set
        {
            isGeneratingReport = value;
            RaisePropertyChanged(Module.dp<string>(2089551980u));
            RaisePropertyChanged(Module.dn<string>(1455841956u));
        }
    }

    public bool IsNotGeneratingReport
    {
        get { return !IsGeneratingReport; }
    }

    public bool ExpandWindow
    {
        get { return expandWindow; }
        set
        {
            expandWindow = value;
            RaisePropertyChanged(Module.dq<string>(783982209u));
        }
    }

    public bool AllowExit
    {
        get { return allowExit; }
        private set
        {
            allowExit = value;
            RaisePropertyChanged(Module.dq<string>(3059395598u));
        }
    }

    public System.Windows.Input.ICommand StartGeneratingReportCommand
    {
        get { return startGeneratingReportCommand; }
        set
        {
            startGeneratingReportCommand = value;
            RaisePropertyChanged(Module.dp<string>(1270576561u));
        }
    }

    public System.Windows.Input.ICommand DoNotGenerateReportCommand
    {
        get { return doNotGenerateReportCommand; }
        set
        {
            doNotGenerateReportCommand = value;
            RaisePropertyChanged(Module.dq<string>(3303758781u));
        }
    }

    public System.Windows.Input.ICommand OpenLinkCommand
    {
        get { return openLinkCommand; }
        private set
        {
            openLinkCommand = value;
            RaisePropertyChanged(Module.dp<string>(3645895297u));
        }
    }

    public System.Windows.Input.ICommand ExitCommand
    {
        get { return exitCommand; }
        private set
        {
            exitCommand = value;
            RaisePropertyChanged(Module.dn<string>(1301902239u));
        }
    }

    public System.Windows.Input.ICommand RestartCommand
    {
        get { return restartCommand; }
        private set
        {
            restartCommand = value;
            RaisePropertyChanged(Module.dq<string>(2379257612u));
        }
    }

    public System.Windows.Input.ICommand GenerateDetailedReportCommand
    {
        get { return generateDetailedReportCommand; }
        private set
        {
            generateDetailedReportCommand = value;
            RaisePropertyChanged(Module.ds<string>(3800138378u));
        }
    }

    public string CrashedPluginPath
    {
        // Re-checks the file on every read, so a plugin file deleted after assignment makes this
        // and all the plugin properties below return null.
        get
        {
            string path = crashedPluginPath;
            if (!File.Exists(path))
            {
                return null;
            }
            return path;
        }
        // Raises eight change notifications because several read-only properties below are
        // computed from this path on every get and have no setters of their own.
        set
        {
            crashedPluginPath = value;
            RaisePropertyChanged(Module.ds<string>(3363862127u));
            RaisePropertyChanged(Module.dq<string>(1932740197u));
            RaisePropertyChanged(Module.dp<string>(3319111142u));
            RaisePropertyChanged(Module.dr<string>(2206462789u));
            RaisePropertyChanged(Module.ds<string>(1451287328u));
            RaisePropertyChanged(Module.ds<string>(813762395u));
            RaisePropertyChanged(Module.dp<string>(76122203u));
            RaisePropertyChanged(Module.dn<string>(3951372938u));
        }
    }

    public bool HasPluginPath
    {
        get { return CrashedPluginPath != null; }
    }

    public bool HasNotPluginPath
    {
        get { return !HasPluginPath; }
    }

    /// <summary>
    /// Uses the one-argument overload, which returns a single string value for the file.
    /// </summary>
    public string CrashedPluginName
    {
        get
        {
            if (CrashedPluginPath != null)
            {
                return LauncherApp.ReadCustomAttributeValue(CrashedPluginPath);
            }
            return null;
        }
    }

    /// <summary>
    /// Calls the overload with three out values and keeps only author. When there is no path or no
    /// author, the fixed fallback string is returned instead of null.
    /// </summary>
    public string CrashedPluginAuthor
    {
        get
        {
            string path = CrashedPluginPath;
            string author = null;
            if (path != null)
            {
                string name, version;
                LauncherApp.ReadCustomAttributeValue(CrashedPluginPath, out name, out version, out author);
            }
            return author ?? Module.dq<string>(2562684340u);
        }
    }

    /// <summary>
    /// Reads the file's attributes anew on each get, so a path change is reflected at once.
    /// </summary>
    public string CrashedPluginSupportUrl
    {
        get
        {
            if (CrashedPluginPath != null)
            {
                string name, version, author, supportUrl;
                LauncherApp.ReadCustomAttributeValues(CrashedPluginPath, out name, out version, out author, out supportUrl);
                return supportUrl;
            }
            return null;
        }
    }

    public bool HasPluginSupportUrl
    {
        get { return CrashedPluginSupportUrl != null; }
    }

    /// <summary>
    /// False when there is no plugin path at all, so this is not simply the negation of
    /// HasPluginSupportUrl. It is true only for an existing plugin file that has no support URL.
    /// </summary>
    public bool HasNotPluginSupportUrl
    {
        get
        {
            if (CrashedPluginPath != null)
            {
                return !HasPluginSupportUrl;
            }
            return false;
        }
    }

    public string MiniDumpPath
    {
        get { return miniDumpPath; }
        // Assignment raises no change notification, so bindings do not observe this property.
        internal set { miniDumpPath = value; }
    }

    #endregion Properties

    #region Methods

    private void OpenLink(string url)
    {
        Process.Start(url);
    }

    /// <summary>
    /// Sets the flag before starting the worker, so bindings on IsGeneratingReport and
    /// IsNotGeneratingReport switch before any progress arrives.
    /// </summary>
    private void Command_GenerateReport(object obj)
    {
        IsGeneratingReport = true;
        StartReportThread();
    }

    private void StartReportThread()
    {
        // Uses a plain foreground thread, so an unfinished report keeps the process alive after
        // the window closes.
        new Thread(new ThreadStart(GenerateReport)).Start();
    }

    /// <summary>
    /// Deleting the dump before closing means a detailed report can no longer include it.
    /// File.Exists returns false for a null path, so a missing dump is skipped.
    /// </summary>
    private void Command_DontGenerateReport(object obj)
    {
        string dumpPath = miniDumpPath;
        if (File.Exists(dumpPath))
        {
            File.Delete(dumpPath);
        }
        allowExit = true;
        View.Close();
    }

    private void Command_OpenLink(object obj)
    {
        OpenLink((string)obj);
    }

    private void Command_Exit(object obj)
    {
        allowExit = true;
        View.Close();
    }

    private void Command_GenerateDetailedReport(object obj)
    {
        GenerateDetailedReport();
    }

    /// <summary>
    /// Kills running processes whose names match either of two fixed names, ignoring case, then
    /// restarts through the launcher.
    /// </summary>
    private void RestartGame()
    {
        foreach (var process in Process.GetProcesses())
        {
            // Each process is guarded on its own: a process that exits between HasExited and Kill,
            // or one that access is denied to, is skipped without stopping the loop.
            try
            {
                if (!process.HasExited)
                {
                    switch (process.ProcessName)
                    {
                        case string c when c.Equals(Module.dp<string>(2439621314u), StringComparison.InvariantCultureIgnoreCase):
                            process.Kill();
                            break;

                        case string c4 when c4.Equals(Module.dr<string>(1506635725u), StringComparison.InvariantCultureIgnoreCase):
                            process.Kill();
                            break;
                    }
                }
            }
            catch
            {
            }
        }
        LauncherApp.Restart("", false, 2u, null);
    }

    /// <summary>
    /// Sets AllowExit through the property, so a change notification is raised, before closing the
    /// view. The close is sent to the UI thread through the dispatcher.
    /// </summary>
    private void GenerateDetailedReport()
    {
        AllowExit = true;
        Application.Current.Dispatcher.Invoke(new Action(CloseView));
        ProgressDialog.RunWithProgress(Module.dp<string>(3377433484u), Module.dr<string>(111834545u), CreateDetailedReport);
    }

    /// <summary>
    /// Opens the file read-only and disposes the stream once the hash is returned.
    /// </summary>
    private string ComputeFileHash(string path)
    {
        using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
        {
            return ComputeFileHash(stream);
        }
    }

    /// <summary>
    /// MD5 over the whole stream. Each of the 16 hash bytes is formatted with the same fixed format
    /// string and appended in order.
    /// </summary>
    private static string ComputeFileHash(Stream stream)
    {
        byte[] hash = new MD5CryptoServiceProvider().ComputeHash(stream);
        var builder = new StringBuilder(32);
        for (int i = 0; i < hash.Length; i++)
        {
            builder.Append(hash[i].ToString(Module.dr<string>(1095357195u)));
        }
        return builder.ToString();
    }

    /// <summary>
    /// Runs on the worker thread from StartReportThread. View calls go through the dispatcher, and
    /// the short sleeps space out focusing and the first status change.
    /// </summary>
    private void GenerateReport()
    {
        ulong totalCount = 0;
        ulong doneCount = 0;

        Thread.Sleep(500);
        Application.Current.Dispatcher.Invoke(new Action(FocusView));
        Thread.Sleep(100);
        Status = Module.ds<string>(2290060943u);
        SubStatus = string.Empty;

        // Both input files are resolved against the current directory, not the executable's
        // folder.
        string crashInfoPath = Path.Combine(Environment.CurrentDirectory, Module.dn<string>(736842116u));
        string reportText = null;
        if (File.Exists(crashInfoPath))
        {
            // Trimmed so the version header prepended later is followed by exactly one blank line.
            reportText = File.ReadAllText(crashInfoPath).Trim();
        }
        else
        {
            reportText = string.Empty;
        }

        string log = null;
        // The outer try covers the log trimming and the deletion of the crash info file. Any
        // failure there appends a fixed note to the report instead of aborting it.
        try
        {
            try
            {
                string logPath = Path.Combine(Environment.CurrentDirectory, Module.dp<string>(4033547932u));
                if (File.Exists(logPath))
                {
                    log = File.ReadAllText(logPath);
                }
            }
            catch (Exception)
            {
            }

            // An empty or whitespace-only log is replaced by a fixed text, so the log section of
            // the report is never blank.
            if (string.IsNullOrWhiteSpace(log))
            {
                log = Module.dn<string>(646599348u);
            }
            else
            {
                // Keeps only the log from the start of the line holding the last occurrence of the
                // marker; a marker on the first line keeps the log from offset 0.
                int index = log.LastIndexOf(Module.dn<string>(4175741487u), StringComparison.InvariantCulture);
                if (index > -1)
                {
                    // Searches backward from the marker for a newline. For example, with a
                    // two-character newline at offset 120 and the marker at 135, the log is kept
                    // from offset 122.
                    int lineStart = log.LastIndexOf(Environment.NewLine, index, StringComparison.InvariantCulture);
                    index = lineStart > -1 ? lineStart + Environment.NewLine.Length : 0;
                    log = log.Substring(index);
                }
            }
            // Deleting the crash info file means a second report run finds no file and starts from
            // an empty text.
            File.Delete(crashInfoPath);
        }
        catch (Exception)
        {
            reportText += Environment.NewLine + Module.ds<string>(2994668770u);
        }

        // Puts a fixed label and the launcher's assembly version, then a blank line, before the
        // collected text.
        reportText = string.Concat(new string[] { Module.dr<string>(580814653u), LauncherApp.AssemblyVersionText, Environment.NewLine, Environment.NewLine, reportText });

        Status = Module.dq<string>(1532079464u);
        // Eight lowercase-compared extensions. Only files whose extension is in this list are
        // hashed.
        string[] extensions = new string[]
        {
            Module.ds<string>(2524851072u), Module.dp<string>(1739128575u), Module.dr<string>(1441326860u), Module.dq<string>(4028927695u),
            Module.ds<string>(108917128u), Module.dr<string>(1155198026u), Module.dn<string>(3156292439u), Module.dn<string>(2675823257u)
        };

        // Advances progress once per listed file, whether or not it is hashed. For 40 files,
        // progress is 25 after the tenth call.
        Action step = () =>
        {
            doneCount++;
            Progress = (double)doneCount / (double)totalCount * 100d;
        };
        // The pattern is applied to the top directory only, and totalCount equals files.Length.
        // Step is only called inside the loop, so an empty list never divides by zero.
        string[] files = Directory.GetFiles(Environment.CurrentDirectory, Module.dr<string>(1964679765u), SearchOption.TopDirectoryOnly);
        totalCount = 0;
        doneCount = 0;
        Action<int> addCount = count => totalCount += (ulong)count;
        addCount(files.Length);
        var hashes = new StringBuilder();
        string[] excluded = new string[0];

        for (int i = 0; i < files.Length; i++)
        {
            string file = files[i];
            string fileName = Path.GetFileName(file);
            string extension = Path.GetExtension(fileName).ToLower();
            if (extensions.Contains(extension) && !excluded.Any(x => fileName.ToUpper().Contains(x.ToUpper())))
            {
                SubStatus = file;
                string hash = Module.dq<string>(3398638837u);
                // 536870912 bytes is 512 MiB. Larger files keep the fixed placeholder text rather
                // than being read in full.
                if (new FileInfo(file).Length <= 536870912L)
                {
                    hash = ComputeFileHash(file);
                }
                hashes.AppendLine(Module.ds<string>(1987950480u) + file + Module.dn<string>(3727004389u) + hash);
            }
            step();
        }

        SubStatus = string.Empty;
        Thread.Sleep(10);
        // Appends the hash section under a fixed heading, with TrimEnd removing the final newline
        // left by AppendLine. The log section follows under its own heading.
        reportText = string.Concat(new string[] { reportText, Environment.NewLine, Environment.NewLine, Module.ds<string>(3195917452u), Environment.NewLine });
        reportText = reportText + hashes.ToString().TrimEnd();
        reportText = string.Concat(new string[] { reportText, Environment.NewLine, Environment.NewLine, Module.dp<string>(3433277329u), Environment.NewLine, log });
        Status = Module.dn<string>(3066049671u);
        // Assigned before CompleteReport runs, so the text is in place when the window expands.
        CrashReportText = reportText;
        Thread.Sleep(100);

        Application.Current.Dispatcher.Invoke(new Action(() => { }));
        // CompleteReport must run on the UI thread because it sets the final progress and expands
        // the window.
        Application.Current.Dispatcher.Invoke(new Action(CompleteReport));
    }

    private void FocusView()
    {
        View.Focus();
    }

    private void CompleteReport()
    {
        Progress = 100d;
        ExpandWindow = true;
    }

    private void CloseView()
    {
        View.Close();
    }

    /// <summary>
    /// Runs under the progress dialog's callback and reports through dialog.Status and
    /// dialog.Progress. The archive content is written to a temporary zip first and then wrapped
    /// into the output file.
    /// </summary>
    private void CreateDetailedReport(ProgressDialog dialog)
    {
        Thread.Sleep(100);
        var fileList = new StringBuilder();

        dialog.Status = Module.dq<string>(1532079464u);
        Thread.Sleep(1000);

        ImageKind imageKind = PeImageScanner.ClassifyAssemblyFolder(Environment.CurrentDirectory);
        dialog.Status = Module.dn<string>(3907489925u);
        string userName = Environment.UserName;
        // Replaces each invalid path character in place with 'X', so the length stays the same and
        // character positions line up with userName.
        var userNameBuilder = new StringBuilder(userName);
        char[] invalidChars = Path.GetInvalidPathChars();
        for (int i = 0; i < userName.Length; i++)
        {
            char c = userName[i];
            if (invalidChars.Contains(c))
            {
                userNameBuilder[i] = 'X';
            }
        }
        userName = userNameBuilder.ToString();

        // The output name is made from a fixed prefix, the cleaned user name, the current UTC
        // ticks and a fixed suffix, so repeated runs produce distinct files.
        string outputPath = Path.Combine(Environment.CurrentDirectory, string.Concat(new string[]
        {
            Module.dq<string>(3582410280u), userName, Module.dq<string>(501474588u), DateTime.UtcNow.Ticks.ToString(), Module.dn<string>(1429528918u)
        }));
        // GetTempFileName creates an empty file. Deleting it leaves a unique path that the first
        // ZipFile then writes from scratch.
        string tempPath = Path.GetTempFileName();
        File.Delete(tempPath);

        int count = 0;
        string[] allFiles = Directory.GetFiles(Environment.CurrentDirectory, Module.dn<string>(3621202826u), SearchOption.AllDirectories);
        for (int i = 0; i < allFiles.Length; i++)
        {
            string file = allFiles[i];
            dialog.Status = Path.GetFileName(file);
            fileList.AppendLine(file);
            // Progress is updated only every tenth file. With 250 files it moves to 40 at count
            // 100 and never reaches 100 in this loop.
            if (count % 10 == 0)
            {
                double percent = (double)count / (double)allFiles.Length * 100d;
                dialog.Progress = percent;
                Thread.Sleep(1);
            }
            count++;
        }

        // The progress is reset before the plugin scan, and that scan does not update it.
        dialog.Progress = 0d;
        dialog.Status = Module.dq<string>(2253736971u);
        var pluginInfo = new StringBuilder();
        string[] pluginFiles = Directory.GetFiles(Environment.CurrentDirectory, Module.dq<string>(3438643174u), SearchOption.TopDirectoryOnly);
        for (int i = 0; i < pluginFiles.Length; i++)
        {
            var entry = new PluginEntry();
            entry.pluginPath = pluginFiles[i];
            string fileName = Path.GetFileName(entry.pluginPath);
            string extension = Path.GetExtension(fileName).ToLower();
            // Checked last in the condition, so the attribute read runs only for files whose
            // extension matches none of the three fixed ones.
            Func<bool> isPluginFile = new Func<bool>(entry.IsPluginFile);
            if (extension == Module.ds<string>(878470889u)
                || extension == Module.ds<string>(274487403u)
                || extension == Module.dp<string>(3420749562u)
                || isPluginFile())
            {
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(entry.pluginPath);
                string productName = versionInfo.ProductName;
                // Each missing or blank version field is replaced by its own fixed text, so every
                // plugin line has all four parts.
                if (string.IsNullOrWhiteSpace(productName))
                {
                    productName = Module.dr<string>(746352744u);
                }
                string productVersion = versionInfo.ProductVersion;
                if (string.IsNullOrWhiteSpace(productVersion))
                {
                    productVersion = Module.ds<string>(274249963u);
                }
                string companyName = versionInfo.CompanyName;
                if (string.IsNullOrWhiteSpace(companyName))
                {
                    companyName = Module.dr<string>(1242980565u);
                }
                pluginInfo.AppendLine(string.Concat(new string[]
                {
                    fileName, Module.dq<string>(2669132762u), productName, Module.dr<string>(2509904806u), productVersion, Module.ds<string>(914149296u), companyName
                }));
            }
        }

        // The dump is opened before the zip and released in the finally block, so it is closed
        // even when saving fails.
        FileStream dumpStream = null;
        string dumpPath = miniDumpPath;
        try
        {
            if (!string.IsNullOrWhiteSpace(dumpPath) && File.Exists(dumpPath))
            {
                dumpStream = new FileStream(dumpPath, FileMode.Open, FileAccess.Read);
            }

            using (ZipFile zipFile = new ZipFile(tempPath))
            {
                // The inner zip carries the real compression. The outer zip later stores it
                // without compression, since it is only encrypted.
                zipFile.CompressionMethod = CompressionMethod.BZip2;
                zipFile.CompressionLevel = CompressionLevel.BestCompression;
                string reportText = CrashReportText;
                zipFile.AddEntry(Module.ds<string>(2826724095u), reportText, Encoding.UTF8);
                zipFile.AddEntry(Module.dr<string>(844162270u), fileList.ToString().Trim());

                string imageKindText = null;
                // An ImageKind value outside these six cases leaves imageKindText null for that
                // entry.
                switch (imageKind)
                {
                    case ImageKind.Managed:
                        imageKindText = Module.dn<string>(982570219u);
                        break;

                    case ImageKind.None:
                        imageKindText = Module.dr<string>(1115103626u);
                        break;

                    case ImageKind.Native:
                        imageKindText = Module.dq<string>(4235282764u);
                        break;

                    case ImageKind.Win32:
                        imageKindText = Module.dp<string>(3902183414u);
                        break;

                    case ImageKind.Win64:
                        imageKindText = Module.dp<string>(3083207995u);
                        break;

                    case ImageKind.Mixed:
                        imageKindText = Module.dr<string>(3011693118u);
                        break;
                }
                zipFile.AddEntry(Module.dr<string>(2469810406u), imageKindText);
                zipFile.AddEntry(Module.ds<string>(3027972777u), pluginInfo.ToString().Trim());

                string[] logFiles = Directory.GetFiles(Environment.CurrentDirectory, Module.dp<string>(375018256u), SearchOption.TopDirectoryOnly);
                for (int i = 0; i < logFiles.Length; i++)
                {
                    string logFile = logFiles[i];
                    string logFileName = Path.GetFileName(logFile);
                    // Adds a file as a log entry when it has the fixed extension or its name
                    // contains the fixed text. An unreadable log is stored as a fixed message
                    // rather than failing the archive.
                    if (Path.GetExtension(logFileName).ToLower() == Module.dr<string>(1792457016u)
                        || logFileName.Contains(Module.dp<string>(3352023879u)))
                    {
                        string content = null;
                        try
                        {
                            content = File.ReadAllText(logFile, Encoding.UTF8);
                        }
                        catch (Exception)
                        {
                            content = Module.ds<string>(1853547252u);
                        }
                        zipFile.AddEntry(Module.dn<string>(4234252171u) + logFileName, content, Encoding.UTF8);
                    }
                }

                if (dumpStream != null)
                {
                    zipFile.AddEntry(Module.dr<string>(3129850613u), dumpStream);
                }
                dialog.Status = Module.dq<string>(799543021u);
                zipFile.Save();
            }
        }
        catch
        {
            DialogHelper.ShowConfirmation(Module.dq<string>(2666447109u), Module.dn<string>(2389536158u), MessageBoxButton.OK, MessageBoxImage.Hand, 0, false);
            return;
        }
        finally
        {
            if (dumpStream != null)
            {
                dumpStream.Dispose();
            }
        }

        var passwordBuilder = new StringBuilder();
        string alphabet = Module.dr<string>(1097790443u);
        // Builds a 64-character password by drawing each character from the fixed alphabet with
        // the cryptographic generator.
        using (var random = new RNGCryptoServiceProvider())
        {
            for (int i = 0; i < 64; i++)
            {
                char c = alphabet[NextRandomIndex(random, alphabet.Length)];
                passwordBuilder.Append(c);
            }
        }
        string password = passwordBuilder.ToString().Trim();
        passwordBuilder.Clear();

        // Wraps the inner zip as one entry in an uncompressed archive protected with WinZip
        // AES-256 under the random password.
        using (ZipFile zipFile2 = new ZipFile(outputPath))
        {
            zipFile2.CompressionMethod = CompressionMethod.None;
            zipFile2.CompressionLevel = CompressionLevel.None;
            zipFile2.Encryption = EncryptionAlgorithm.WinZipAes256;
            zipFile2.Password = password;
            byte[] fileBytes = File.ReadAllBytes(tempPath);
            zipFile2.AddEntry(Module.dq<string>(1498272187u), fileBytes);
            zipFile2.Save(outputPath);
        }
        // The temporary zip is deleted only after the outer archive has been saved.
        File.Delete(tempPath);

        using (MemoryStream keyStream = new MemoryStream())
        {
            // Stores the password reversed, with byte i XORed with i+42. For the 64 ASCII
            // characters this ranges from 42 to 105, so the cast to byte never wraps.
            password = new string(password.Reverse().ToArray());
            byte[] keyBytes = Encoding.UTF8.GetBytes(password);
            for (int i = 0; i < keyBytes.Length; i++)
            {
                keyBytes[i] ^= (byte)(i + 42);
            }
            keyStream.Position = keyStream.Length;
            keyStream.Write(keyBytes, 0, keyBytes.Length);

            using (FileStream archiveStream = new FileStream(outputPath, FileMode.Open, FileAccess.ReadWrite))
            using (MemoryStream sourceStream = new MemoryStream())
            using (MemoryStream bufferStream = new MemoryStream())
            {
                // Loads the whole archive into memory, truncates the file and rewrites it with
                // every byte XORed with 36. For example, 0x50 becomes 0x74, and XORing with 36
                // again restores it.
                byte[] buffer = new byte[archiveStream.Length];
                archiveStream.Read(buffer, 0, buffer.Length);
                bufferStream.Write(buffer, 0, buffer.Length);

                byte[] copy = bufferStream.ToArray();
                sourceStream.Write(copy, 0, copy.Length);
                sourceStream.Position = 0L;
                archiveStream.Position = 0L;
                archiveStream.SetLength(0L);

                int value;
                while ((value = sourceStream.ReadByte()) >= 0)
                {
                    byte current = (byte)value;
                    current ^= 36;
                    archiveStream.WriteByte(current);
                }

                // The file ends with the altered archive, then the marker bytes, then the altered
                // key. A reader must split on the marker and undo both XOR steps.
                byte[] marker = Encoding.UTF8.GetBytes(Module.ds<string>(1552386549u));
                archiveStream.Write(marker, 0, marker.Length);
                byte[] key = keyStream.ToArray();
                archiveStream.Write(key, 0, key.Length);
            }
        }

        DialogHelper.ShowConfirmation(Module.ds<string>(1015485957u) + Environment.NewLine + Module.dn<string>(1109964117u), Module.dp<string>(2995867697u), MessageBoxButton.OK, MessageBoxImage.Asterisk, 3, false);
        // Starts a fixed program with a fixed argument prefix followed by outputPath, after the
        // user has acknowledged the message.
        Process.Start(Module.dq<string>(3617388026u), Module.dq<string>(536452334u) + outputPath);
    }

    /// <summary>
    /// Maps 32 random bits to 0..maxValue-1 by remainder. For example, bits giving 1000 with
    /// maxValue 7 yield 6. A maxValue of zero or less returns 0.
    /// </summary>
    private static int NextRandomIndex(RandomNumberGenerator random, int maxValue)
    {
        if (maxValue <= 0)
        {
            return 0;
        }
        byte[] bytes = new byte[4];
        random.GetBytes(bytes);
        return (int)(BitConverter.ToUInt32(bytes, 0) % (uint)maxValue);
    }

    #endregion Methods

    private sealed partial class PluginEntry
    {
        /// <summary>
        /// Must be set before IsPluginFile is called, since that method reads only this field.
        /// </summary>
        public string pluginPath;

        /// <summary>
        /// A file that carries the launcher's plugin attribute is a plugin; a file that is no .NET
        /// module is not.
        /// </summary>
        internal bool IsPluginFile()
        {
            try
            {
                string name, version, license, upObject;
                return LauncherApp.ReadCustomAttributeValues(pluginPath, out name, out version, out license, out upObject);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Forwards to Type.GetTypeFromHandle unchanged.
        /// </summary>
        internal static Type GetTypeFromHandle(RuntimeTypeHandle handle)
        {
            return Type.GetTypeFromHandle(handle);
        }

        /// <summary>
        /// Forwards to Enum.IsDefined, which throws for a non-enum type or a value of the wrong
        /// type.
        /// </summary>
        internal static bool IsEnumDefined(Type type, object value)
        {
            return Enum.IsDefined(type, value);
        }
    }
}
