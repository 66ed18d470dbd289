/*
 * Runs a list of startup checks on a background thread, shows their progress, and closes itself
 * when every check passes. The constructor builds the checkers. Four fixed ones come first: a
 * registry value, two calls to LauncherApp.IsVisualCppRuntimeInstalled, and
 * LauncherApp.HasSystemFeature. After them comes one checker per package item, and each of those
 * needs its file to exist on disk and pass IsFileValid. A worker thread then walks the shared
 * DependencyCheckers collection through RunChecks and updates each checker's Status. On success it
 * sets CanClose and closes the view through the application dispatcher; otherwise it sets
 * IsMissingDependencies there and leaves the Exit and Ignore commands to the user.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;

public partial class DependencyCheckViewModel : DialogWindowBase
{
    private bool canClose;

    private ObservableCollection<FileVerificationViewModel> dependencyCheckers;

    private bool isMissingDependencies;

    private ICommand exitCommand;

    private ICommand ignoreCommand;

    public bool CanClose
    {
        get
        {
            return canClose;
        }

        private set
        {
            canClose = value;
            // The setter is private and raises change notification on every assignment, even when
            // the value is unchanged.
            RaisePropertyChanged(Module.dp<string>(3668118263u));
        }
    }

    public ObservableCollection<FileVerificationViewModel> DependencyCheckers
    {
        get
        {
            return dependencyCheckers;
        }

        private set
        {
            dependencyCheckers = value;
            RaisePropertyChanged(Module.dq<string>(3814379343u));
        }
    }

    public bool IsMissingDependencies
    {
        get
        {
            return isMissingDependencies;
        }

        // Unlike CanClose, this setter is public; it raises notification on each assignment.
        set
        {
            isMissingDependencies = value;
            RaisePropertyChanged(Module.dn<string>(880409303u));
        }
    }

    public ICommand ExitCommand
    {
        get
        {
            return exitCommand;
        }

        set
        {
            exitCommand = value;
            RaisePropertyChanged(Module.dn<string>(1301902239u));
        }
    }

    public ICommand IgnoreCommand
    {
        get
        {
            return ignoreCommand;
        }

        set
        {
            ignoreCommand = value;
            RaisePropertyChanged(Module.dp<string>(3415370856u));
        }
    }

    public DependencyCheckViewModel(Window window)
        : base(window)
    {
        // The collection must exist before the AddChecker calls below, because AddChecker appends
        // to this field directly.
        dependencyCheckers = new ObservableCollection<FileVerificationViewModel>();
        exitCommand = new RelayCommand(delegate
        {
            LauncherApp.ExitLauncher();
        });
        ignoreCommand = new RelayCommand(OnIgnore);
        // The fixed checkers are added first, so they are listed and run before any file checker;
        // they pass a message, whereas the file checkers pass null.
        AddChecker(Module.dn<string>(3258453355u), Module.dp<string>(2427801689u), Module.dq<string>(3816720281u), () => CheckDotNetRelease());
        AddChecker(Module.dn<string>(987756484u), Module.dr<string>(356652355u), Module.dn<string>(1453597995u), () => CheckDisplayScale10());
        AddChecker(Module.dr<string>(2524183203u), Module.dr<string>(1535794057u), Module.dp<string>(808819537u), () => CheckDisplayScale14());
        AddChecker(Module.dq<string>(518550584u), Module.dp<string>(246132235u), Module.dn<string>(1002384155u), () => CheckSystemFeature());
        // These groups only choose the wording of a file's missing text; a name found in none of
        // them gets the generic prefix instead.
        string[] firstGroup = new string[2]
        {
            Module.dq<string>(1240208091u),
            Module.dq<string>(1893080575u)
        };
        string[] secondGroup = new string[6]
        {
            Module.dq<string>(3107112179u),
            Module.dp<string>(664927252u),
            Module.dp<string>(4047137912u),
            Module.ds<string>(3334357160u),
            Module.dq<string>(3198825543u),
            Module.dr<string>(1337447762u)
        };
        string[] thirdGroup = new string[1]
        {
            Module.ds<string>(1555948149u)
        };
        string path = LauncherApp.GetPackagePath();
        PackageInfo[] packageItems;
        // Any failure while reading the package list is swallowed and treated as no list, which
        // leaves only the four fixed checkers.
        try
        {
            packageItems = ReadPackageItems(path);
        }
        catch
        {
            packageItems = null;
        }
        if (packageItems != null)
        {
            // The directory is read once here and captured by every file check, so a later change
            // of the current directory does not move where the files are looked up.
            string basePath = GetCurrentDirectory();
            LauncherApp.Log(ConcatStrings(Module.ds<string>(2763915121u), basePath));
            foreach (PackageInfo packageItem in packageItems)
            {
                string filePath = GetItemName(packageItem);
                LauncherApp.Log(ConcatStrings(Module.dp<string>(839961919u), filePath));
                // Names starting with this prefix are logged and get no checker.
                if (StartsWithText(filePath, Module.dq<string>(209603215u), StringComparison.InvariantCulture))
                {
                    LauncherApp.Log(ConcatStrings(Module.dp<string>(3603287361u), filePath));
                    continue;
                }
                string missingText = null;
                // Group lookup compares the upper-cased name, so the listed names must be
                // upper-case to match; the case conversion uses the invariant culture.
                string upperName = ToUpperText(filePath);
                if (firstGroup.Contains(upperName))
                {
                    missingText = JoinThree(Module.dn<string>(2685264663u), filePath, Module.dp<string>(221076701u));
                }
                else if (secondGroup.Contains(upperName))
                {
                    missingText = JoinThree(Module.dn<string>(4216914977u), filePath, Module.ds<string>(1052589004u));
                }
                else if (thirdGroup.Contains(upperName))
                {
                    missingText = JoinThree(Module.dr<string>(1432824040u), filePath, Module.dr<string>(3289319132u));
                }
                else
                {
                    missingText = ConcatStrings(Module.dr<string>(3377101671u), filePath);
                }
                // filePath is declared inside the loop body, so each delegate captures its own
                // name. The check returns false when the resolved path does not exist, and
                // otherwise returns IsFileValid's result.
                AddChecker(filePath, missingText, null, delegate
                {
                    string fullPath = ResolveFilePath(filePath, basePath);
                    if (!File.Exists(fullPath))
                    {
                        LauncherApp.Log(Module.ds<string>(4140301648u));
                        return false;
                    }
                    LauncherApp.Log(ConcatStrings(Module.dn<string>(775538864u), fullPath));
                    if (IsFileValid(fullPath))
                    {
                        LauncherApp.Log(Module.ds<string>(4039677307u));
                        return true;
                    }
                    LauncherApp.Log(Module.dq<string>(2783774467u));
                    return false;
                });
            }
            LauncherApp.Log(Module.dp<string>(1952808756u));
        }
        // The thread starts only after the checker list is complete, and waits a second before and
        // after the checks. RunChecks runs on this thread, so closing the view and setting
        // IsMissingDependencies are sent to the dispatcher with Invoke, which blocks until they
        // finish.
        StartThread(CreateThread(delegate
        {
            Pause(1000);
            bool allPassed = RunChecks();
            Pause(1000);
            if (allPassed)
            {
                LauncherApp.Log(Module.dn<string>(580425657u));
                // CanClose is already true by the time the close runs on the dispatcher.
                CanClose = true;
                InvokeOnDispatcher(GetDispatcher3(GetCurrentApplication()), CloseView);
                return;
            }
            LauncherApp.Log(Module.ds<string>(1556660469u));
            InvokeOnDispatcher(GetDispatcher3(GetCurrentApplication()), MarkMissingDependencies);
        }));
    }

    private void AddChecker(string ident, string missing, string message, Func<bool> func)
    {
        FileVerificationViewModel item = new FileVerificationViewModel(ident, missing, message, func);
        dependencyCheckers.Add(item);
    }

    /// <summary>
    /// Runs every checker in list order without stopping at the first failure, and returns true
    /// only when all of them pass; an empty list gives true. Each checker shows Verifying while it
    /// runs, then Verified or Failed.
    /// </summary>
    private bool RunChecks()
    {
        LauncherApp.Log(Module.dn<string>(4033952699u));
        bool result = true;
        using (IEnumerator<FileVerificationViewModel> enumerator = dependencyCheckers.GetEnumerator())
        {
            while (MoveNextItem(enumerator))
            {
                FileVerificationViewModel checker = enumerator.Current;
                checker.Status = VerificationState.Verifying;
                bool passed = false;
                try
                {
                    // Any exception thrown here counts as a failure for this checker rather than
                    // ending the loop.
                    passed = checker.GetIsUpdatingClient();
                }
                catch (Exception ex)
                {
                    StringBuilder stringBuilder = CreateStringBuilder();
                    // Writes one line per exception in the chain: the outer one first, then each
                    // InnerException in turn, each as its full type name, a separator and its
                    // message. The text is logged, and the checker's MissingText is replaced by
                    // its title, a newline and the trimmed text.
                    AppendLine(stringBuilder, JoinThree(GetTypeFullName(GetExceptionType(ex)), Module.dn<string>(3268127542u), GetExceptionMessage(ex)));
                    while (GetInnerException(ex) != null)
                    {
                        ex = GetInnerException(ex);
                        AppendLine(stringBuilder, JoinThree(GetTypeFullName(GetExceptionType(ex)), Module.dr<string>(4084830017u), GetExceptionMessage(ex)));
                    }
                    LauncherApp.Log(ConcatStrings(Module.dr<string>(3949359339u), ToText(stringBuilder)));
                    checker.MissingText = JoinThree(checker.Title, GetNewLine(), TrimText(ToText(stringBuilder)));
                    passed = false;
                }
                checker.Status = passed ? VerificationState.Verified : VerificationState.Failed;
                if (!passed)
                {
                    result = false;
                }
                // The pause lasts 50 to 199 ms, because Next(150) returns 0 to 149.
                Pause(50 + NextRandom(LauncherApp.RandomSource, 150));
            }
        }
        LauncherApp.Log(ConcatStrings(Module.ds<string>(2093561061u), result.ToString()));
        return result;
    }

    /// <summary>
    /// Ignore closes the dialog despite failures, setting CanClose before the window closes.
    /// </summary>
    private void OnIgnore(object obj)
    {
        CanClose = true;
        CloseWindow(base.View);
    }

    private void CloseView()
    {
        CloseWindow(base.View);
    }

    private void MarkMissingDependencies()
    {
        IsMissingDependencies = true;
    }

    private static bool CheckDotNetRelease()
    {
        // Opens the subkey in the 32-bit registry view of the local machine. If the value is
        // absent, Convert.ToInt32(null) gives 0 and the check fails. If the subkey is absent,
        // OpenSubKey returns null and the GetValue call throws, which RunChecks records as a
        // failure. A value of 393273 passes and 393272 fails.
        using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(Module.ds<string>(2453969138u)))
        {
            return Convert.ToInt32(key.GetValue(Module.dq<string>(313021269u))) >= 393273;
        }
    }

    private static bool CheckDisplayScale10()
    {
        // Same call as the next checker with a different argument, 10 instead of 14.
        return LauncherApp.IsVisualCppRuntimeInstalled(10f);
    }

    private static bool CheckDisplayScale14()
    {
        return LauncherApp.IsVisualCppRuntimeInstalled(14f);
    }

    private static bool CheckSystemFeature()
    {
        return LauncherApp.HasSystemFeature();
    }

    internal static string GetCurrentDirectory()
    {
        return Environment.CurrentDirectory;
    }

    internal static string ConcatStrings(string text, string str)
    {
        return text + str;
    }

    internal static string GetItemName(PackageInfo packageInfo)
    {
        return packageInfo.Name;
    }

    internal static bool StartsWithText(string str, string value, StringComparison comparisonType)
    {
        return str.StartsWith(value, comparisonType);
    }

    /// <summary>
    /// The invariant culture keeps the result the same on every system locale, so group matching
    /// does not depend on the user's culture.
    /// </summary>
    internal static string ToUpperText(string str)
    {
        return str.ToUpperInvariant();
    }

    /// <summary>
    /// Plain concatenation; a null part is treated as empty.
    /// </summary>
    internal static string JoinThree(string str, string str2, string str3)
    {
        return str + str2 + str3;
    }

    internal static Thread CreateThread(ThreadStart start)
    {
        return new Thread(start);
    }

    internal static void StartThread(Thread thread)
    {
        thread.Start();
    }

    internal static StringBuilder CreateStringBuilder()
    {
        return new StringBuilder();
    }

    internal static Type GetExceptionType(Exception exception)
    {
        return exception.GetType();
    }

    internal static string GetTypeFullName(Type type)
    {
        return type.FullName;
    }

    internal static string GetExceptionMessage(Exception exception)
    {
        return exception.Message;
    }

    internal static StringBuilder AppendLine(StringBuilder stringBuilder, string str)
    {
        return stringBuilder.AppendLine(str);
    }

    internal static Exception GetInnerException(Exception exception)
    {
        return exception.InnerException;
    }

    internal static string ToText(object obj)
    {
        return obj.ToString();
    }

    internal static string GetNewLine()
    {
        return Environment.NewLine;
    }

    internal static string TrimText(string str)
    {
        return str.Trim();
    }

    /// <summary>
    /// Returns a value from 0 to maxValue minus one.
    /// </summary>
    internal static int NextRandom(Random random, int maxValue)
    {
        return random.Next(maxValue);
    }

    internal static void Pause(int millisecondsTimeout)
    {
        // Blocks the calling thread; it is only called from the worker thread, so the UI stays
        // responsive.
        Thread.Sleep(millisecondsTimeout);
    }

    internal static bool MoveNextItem(System.Collections.IEnumerator enumerator)
    {
        return enumerator.MoveNext();
    }

    internal static void CloseWindow(Window window)
    {
        window.Close();
    }

    internal static Application GetCurrentApplication()
    {
        return Application.Current;
    }

    internal static Dispatcher GetDispatcher3(DispatcherObject dispatcherObject)
    {
        return dispatcherObject.Dispatcher;
    }

    /// <summary>
    /// Invoke runs the callback synchronously on the dispatcher's thread, and the calling worker
    /// thread waits until it returns.
    /// </summary>
    internal static void InvokeOnDispatcher(Dispatcher dispatcher, Action callback)
    {
        dispatcher.Invoke(callback);
    }
}
