using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;

public partial class LauncherApp : Application
{

    private void Window_Startup(object sender, StartupEventArgs e)
    {
        if (CanWriteToWindowsDir())
        {
            Environment.Exit(0);
            return;
        }
        RunStartupFlow(sender, e);
    }

    bool IsFirstInstance()
    {
        // createdNew stays false if the Mutex constructor throws, so any failure to create or open
        // the named mutex counts as "not first".
        bool createdNew = false;
        bool isFirst;
        try
        {
            // The handle is kept in a field so the named mutex stays owned for the process
            // lifetime; a local would let it be collected and free the name.
            _07SevEJQWHF2QeCryfY4RAYEFzH = new Mutex(true, "LauncherSingleInstance", out createdNew);
            isFirst = createdNew;
        }
        catch
        {
            isFirst = false;
        }
        return isFirst;
    }

    #region unhandled Exeptions
    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        Action<string> writeEx = Log;
        string s = "\n== Exception Details ==\n";
        writeEx(s + "\n");
        string msg = ((Exception)e.ExceptionObject).ToString();
        writeEx(msg);
        MessageBox.Show(msg, s, MessageBoxButton.OK, MessageBoxImage.Error);
        writeEx("\n== End Exception Details ==\n" + e.IsTerminating.ToString());
    }
    #endregion

    #region Version
    internal static string GetLatestVersion(bool forceRefresh = false)
    {
        lock (cacheLock)
        {
            // A cached empty string means the last fetch got a blank reply and is not refetched; a
            // cached null (offline or failed) triggers a new fetch on every call.
            if (forceRefresh || assemblyPath == null)
            {
                // The return value is ignored because the fetch itself stores its result in the
                // shared cache field.
                FetchLatestVersion(5000);
            }
            return assemblyPath;
        }
    }

    internal static string FetchLatestVersion(int timeout = 5000)
    {
        lock (downloadLock)
        {
            if (forceOffline)
            {
                assemblyPath = null;
                return null;
            }

            string version = null;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://updates.example/launcher/version.txt");
                request.Timeout = timeout;
                using (Stream stream = ((HttpWebResponse)request.GetResponse()).GetResponseStream())
                using (StreamReader reader = new StreamReader(stream))
                {
                    version = reader.ReadToEnd();
                }
                // A blank reply becomes string.Empty, so callers can tell "server answered with
                // nothing" apart from null for "no answer".
                if (string.IsNullOrWhiteSpace(version))
                {
                    version = string.Empty;
                }
            }
            catch
            {
            }
            // On any exception version is still null here, so a failed fetch clears the cached
            // value instead of keeping the previous one.
            assemblyPath = version;
            return version;
        }
    }
    #endregion

    #region Plugins
    internal static bool IsPluginEnabled(string pluginName)
    {
        if (!IsOnSystemDrive)
        {
            IniFile iniFile = new IniFile(Path.Combine(Directory.GetCurrentDirectory(), "launcher.ini"));
            string enabledPlugins = iniFile.ReadValue("Plugins", "Enabled", string.Empty);
            if (!string.IsNullOrWhiteSpace(enabledPlugins))
            {
                // The stored list is Base64 of UTF-8 text joined with '|', e.g. "A|B" is stored as
                // "QXxC".
                enabledPlugins = Encoding.UTF8.GetString(Convert.FromBase64String(enabledPlugins));
            }
            // Names match case-insensitively, so "Foo" and "foo" count as the same plugin.
            return enabledPlugins.Split('|').Contains(pluginName, StringComparer.InvariantCultureIgnoreCase);
        }
        // On the system drive enablement is a per-plugin marker file under Plugins; -1 from aex is
        // taken to mean the marker is absent.
        return NativeMethods.aex(System.Windows.Forms.Application.StartupPath + "\\Plugins\\" + pluginName + ".enabled") != -1;
    }

    internal static void SetPluginEnabled(string pluginName)
    {
        SetPluginEnabled(pluginName, true);
    }

    internal static void SetPluginEnabled(string pluginName, bool enable)
    {
        if (IsOnSystemDrive)
        {
            // Checking first keeps create and delete from running when the marker already has the
            // wanted state.
            bool isEnabled = IsPluginEnabled(pluginName);
            string markerPath = System.Windows.Forms.Application.StartupPath + "\\Plugins\\" + pluginName + ".enabled";
            if (enable)
            {
                if (!isEnabled)
                {
                    NativeMethods.rK_PA9hEYMXy3UOVbORzTf8(NativeMethods.aew(markerPath, FileAccess.Write, FileShare.None, IntPtr.Zero, FileMode.OpenOrCreate, FileAttributes.Normal, IntPtr.Zero));
                }
            }
            else if (isEnabled)
            {
                NativeMethods.afa(markerPath);
            }
            return;
        }

        IniFile iniFile = new IniFile(Path.Combine(Directory.GetCurrentDirectory(), "launcher.ini"));
        // The default is null rather than empty, so a missing key flows through to the
        // null-coalescing step at the end.
        string enabledPlugins = iniFile.ReadValue("Plugins", "Enabled", null);
        if (!string.IsNullOrWhiteSpace(enabledPlugins))
        {
            enabledPlugins = Encoding.UTF8.GetString(Convert.FromBase64String(enabledPlugins));
            string[] plugins = enabledPlugins.Split('|');
            // The list is rebuilt only when the name is present; every entry equal to it is
            // dropped, so duplicates are removed too.
            if (plugins.Contains(pluginName, StringComparer.InvariantCultureIgnoreCase))
            {
                enabledPlugins = null;
                foreach (string plugin in plugins)
                {
                    if (string.Equals(plugin, pluginName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        continue;
                    }
                    enabledPlugins = string.IsNullOrWhiteSpace(enabledPlugins) ? plugin : enabledPlugins + "|" + plugin;
                }
            }
        }

        if (enable)
        {
            // Appending after the removal above means enabling an existing plugin moves it to the
            // end instead of adding a second copy.
            enabledPlugins = string.IsNullOrWhiteSpace(enabledPlugins) ? pluginName : enabledPlugins + "|" + pluginName;
        }

        // Disabling the last plugin writes the Base64 of an empty string, which reads back as an
        // empty value.
        enabledPlugins = Convert.ToBase64String(Encoding.UTF8.GetBytes(enabledPlugins ?? string.Empty));
        iniFile.WriteValue("Plugins", "Enabled", enabledPlugins);
    }
    #endregion

    #region Utils
    internal static void RelaunchWithFlag(string arguments = "")
    {
        Restart(arguments + " /option1", true, 1u, null);
    }

    internal static void RelaunchWithFlagAndParameter(string arguments = "")
    {
        Restart(arguments + " /option2", true, 0u, "parameter");
    }

    [Obsolete]
    internal static void RestartSelf(string arguments = "")
    {
        Process process = new Process();
        process.StartInfo.FileName = Assembly.GetExecutingAssembly().Location;
        process.StartInfo.Arguments = "/restart";
        process.StartInfo.Arguments += " /option3";
        process.StartInfo.Arguments += " " + arguments;
        process.Start();
        ExitLauncher();
    }

    [Obsolete]
    internal static void RestartSelfElevated(string arguments = "")
    {
        Process process = new Process();
        process.StartInfo.FileName = Assembly.GetExecutingAssembly().Location;
        process.StartInfo.Arguments = "/restart";
        process.StartInfo.Arguments += " " + arguments;
        process.StartInfo.Verb = "runas";
        process.Start();
        ExitLauncher();
    }

    private static void LoadEmbeddedAssembly()
    {
        // The assembly is loaded and the resolve handler attached only once; a second call would
        // add a duplicate handler.
        if (currentAssembly != null)
        {
            return;
        }

        string resourceName = "Embedded.Library.dll";
        using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
        using (MemoryStream memoryStream = new MemoryStream())
        {
            byte[] buffer = new byte[65536];
            int read;
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                memoryStream.Write(buffer, 0, read);
            }
            // Loading from bytes gives an assembly with no file location, so resolving it relies
            // on the AssemblyResolve handler.
            currentAssembly = Assembly.Load(memoryStream.ToArray());
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }
    }

    internal static bool ValidateWorkingDirectory(out string errorMessage)
    {
        string currentDirectory = Directory.GetCurrentDirectory();
        if (!Directory.Exists(currentDirectory))
        {
            errorMessage = "The working directory " + currentDirectory + " does not exist.";
            return false;
        }

        // Config.Company and Config.Product are used as file names expected in the working
        // directory; Product is optional when null.
        if (!File.Exists(Path.Combine(currentDirectory, Config.Company)))
        {
            errorMessage = string.Concat(new string[] { "The file ", Config.Company, " was not found in ", currentDirectory, "." });
            return false;
        }

        string productFile = Config.Product;
        if (productFile != null && !File.Exists(Path.Combine(currentDirectory, productFile)))
        {
            errorMessage = string.Concat(new string[] { "The file ", Config.Product, " was not found in ", currentDirectory, "." });
            return false;
        }

        errorMessage = null;
        return true;
    }

    #endregion
}
