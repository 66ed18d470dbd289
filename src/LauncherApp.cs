using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using dnlib.DotNet;

public partial class LauncherApp : Application
{
    /// <summary>
    /// Runs the folder scan at most once while the result is still ImageKind.Unknown, and does it
    /// under the hostObject lock so that concurrent first calls share one scan. Any classification
    /// other than zero counts as locked.
    /// </summary>
    internal static bool IsSessionLocked
    {
        get
        {
            lock (hostObject)
            {
                if (cachedHandle == ImageKind.Unknown)
                {
                    cachedHandle = PeImageScanner.ClassifyAssemblyFolder(Directory.GetCurrentDirectory());
                    return cachedHandle != 0;
                }

                return cachedHandle != 0;
            }
        }
    }

    /// <summary>
    /// Backed by isElevationChecked; only this class can set it.
    /// </summary>
    public static bool IsReady
    {
        get => isElevationChecked;
        private set => isElevationChecked = value;
    }

    /// <summary>
    /// Sends one request with a 3-second timeout, and only an HTTP 200 counts as reachable.
    /// GetResponse throws on error status codes, so those go to the catch and return false. When
    /// forceOffline is set, the request is skipped unless force is true.
    /// </summary>
    internal static bool CheckServerReachable(bool force = false)
    {
        if (!force && forceOffline)
            return false;
        try
        {
            var httpWebRequest = (HttpWebRequest)WebRequest.Create("https://116.203.180.109");
            httpWebRequest.Timeout = 3000;
            using (var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
            {
                return httpWebResponse.StatusCode == HttpStatusCode.OK;
            }
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// True only when the server check fails and the ping still succeeds.
    /// </summary>
    internal static bool IsHostReachable => !CheckServerReachable(false) && PingSucceeds;

    /// <summary>
    ///     Checkes if there is an active internet connection
    /// </summary>
    internal static bool PingSucceeds
    {
        get
        {
            // Ping.Send blocks, and name-resolution or network errors throw instead of returning a
            // status, so the catch maps them to false.
            try
            {
                using (var ping = new Ping())
                    return ping.Send("google.de").Status == IPStatus.Success;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    internal static DateTime ReadStoredTimestamp
    {
        get
        {
            // Parses the embedded build text into a date. For example, "12-03-21 9:5:7.4" loses
            // its last '.' part and becomes "12/03/21 9:5:7", whose time fields are padded to give
            // "12/03/21-09:05:07". A missing resource, too few fields, or text that doesn't fit
            // the format throws and yields DateTime.MinValue.
            try
            {
                using (var manifestResourceStream =
                       Assembly.GetExecutingAssembly().GetManifestResourceStream("RagePluginHookLauncher.Data.Build"))
                using (var streamReader = new StreamReader(manifestResourceStream))
                {
                    var str1 = streamReader.ReadToEnd();
                    var index = str1.LastIndexOf('.');
                    if (index > -1)
                        str1 = str1.Substring(0, index).Trim();
                    // A "WIN" marker is stripped anywhere in the text before the split on the
                    // space.
                    if (str1.Contains("WIN"))
                        str1 = str1.Replace("WIN", string.Empty);
                    var str2 = str1.Replace('-', '/');
                    var strArray = str2.Split(' ');
                    var str3 = strArray[0];
                    var strArray2 = strArray[1].Split(':');
                    var str4 = strArray2[0];
                    var str5 = strArray2[1];
                    var str6 = strArray2[2];
                    // ParseExact with HH:mm:ss needs two digits per field, so one-digit parts get
                    // a leading zero.
                    if (str4.Length < 2) str4 = $"0{str4}";
                    if (str5.Length < 2) str5 = $"0{str5}";
                    str6 = str6.Length < 2 ? $"0{str6}" : str6;
                    var s = $"{str3}-{str4}:{str5}:{str6}";
                    return DateTime.ParseExact(s, "dd/MM/yy-HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.AssumeUniversal);
                }
            }
            catch
            {
                return DateTime.MinValue;
            }
        }
    }

    internal static DateTime FarFuture => DateTime.MaxValue;

    internal static bool IsFeatureDisabled => false;

    /// <summary>
    /// Returns false when the folder is missing. Otherwise it tries to create an empty file there
    /// and returns true only if that file does not exist afterwards. The finally block removes the
    /// file whenever it was created, so nothing is left behind.
    /// </summary>
    private static bool CanWriteToWindowsDir()
    {
        var path = Path.Combine(Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.Windows)),
            "Zen_3Kzcx2bSUKK85rwGbcz4H");
        if (!Directory.Exists(path))
            return false;
        var path1 = Path.Combine(path, "7ZDJVZCXCMLYPNLR7YNYGPGC");
        var flag = false;
        try
        {
            File.WriteAllText(path1, string.Empty);
        }
        catch
        {
        }
        finally
        {
            flag = !File.Exists(path1);
            if (File.Exists(path1)) File.Delete(path1);
        }

        return flag;
    }

    private static ProductInfoBase CreateDefaultHandler()
    {
        return new DefaultHandler();
    }

    /// <summary>
    /// Returns true only when reading Handle throws, for example when access to the process is
    /// denied. A null or exited process, or a handle that can be read, gives false; the process is
    /// not stopped here.
    /// </summary>
    internal static bool TryKillProcess(Process process)
    {
        try
        {
            if (process == null || process.HasExited) return false;
            _ = process.Handle;
            return false;
        }
        catch
        {
            return true;
        }
    }

    internal static Version FetchLatestVersion()
    {
        // Blocks for up to 5 seconds. A network error or text that Version.TryParse rejects both
        // give 0.0.0.0.
        var uri = new Uri("https://cdn.ragepluginhook.net/live/version.txt");
        string s = null;
        try
        {
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
            httpWebRequest.Timeout = 5000;
            using (var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
            using (var stream = httpWebResponse.GetResponseStream())
            using (var streamReader = new StreamReader(stream))
            {
                s = streamReader.ReadToEnd();
            }

            return !Version.TryParse(s, out var result) ? new Version(0, 0, 0, 0) : result;
        }
        catch
        {
            return new Version(0, 0, 0, 0);
        }
    }

    internal static string FetchRemoteText(string s)
    {
        // The name is upper-cased and appended to the base path. Any request failure leaves s2
        // null, so callers must handle a null result.
        var uri = new Uri(string.Concat("https://cdn.ragepluginhook.net/live/", s.ToUpper()));
        string s2 = null;
        try
        {
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
            httpWebRequest.Timeout = 5000;
            using (var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
            using (var stream = httpWebResponse.GetResponseStream())
            using (var streamReader = new StreamReader(stream))
            {
                s2 = streamReader.ReadToEnd();
            }
        }
        catch
        {
        }

        return s2;
    }

    internal static int FetchLatestBuildNumber()
    {
        // Blocks for up to 5 seconds, and gives -1 for either a failed request or text that is not
        // an integer.
        var uri = new Uri("https://cdn.ragepluginhook.net/live/latestversion.txt");
        string s = null;
        int result;
        try
        {
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
            httpWebRequest.Timeout = 5000;
            using (var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
            using (var stream = httpWebResponse.GetResponseStream())
            using (var streamReader = new StreamReader(stream))
            {
                s = streamReader.ReadToEnd();
            }

            result = int.TryParse(s, out var result2) ? result2 : -1;
        }
        catch
        {
            result = -1;
        }

        return result;
    }

    internal static Version GetEmbeddedVersion()
    {
        return Config.GetAssemblyVersion();
    }

    internal static Process FindRunningProcess()
    {
        // Returns the first match by process name, or null when none is running.
        return Process.GetProcessesByName("PlayGTAV").FirstOrDefault();
    }

    internal static string ReadCustomAttributeValue(string key)
    {
        ReadCustomAttributeValue(key, out var result);
        return result;
    }

    /// <summary>
    /// These overloads call ReadCustomAttributeValues and throw away the outputs the caller did not
    /// ask for.
    /// </summary>
    internal static void ReadCustomAttributeValue(string key, out string value)
    {
        string text;
        string text2;
        string text3;
        ReadCustomAttributeValues(key, out value, out text, out text2, out text3);
    }

    internal static void ReadCustomAttributeValue(string key, out string value, out string version)
    {
        string text2;
        string text3;
        ReadCustomAttributeValues(key, out value, out version, out text2, out text3);
    }

    internal static void ReadCustomAttributeValue(string key, out string value, out string version, out string license)
    {
        string text;
        ReadCustomAttributeValues(key, out value, out version, out license, out text);
    }

    /// <summary>
    /// Loads the file at path key with dnlib and reads the module's custom attributes, matching
    /// type names exactly, so a namespaced attribute name will not match. The returned bool tells
    /// whether LegitInfoAttribute was found. If an attribute appears more than once, the last one
    /// read wins. Load errors are not caught here and reach the caller.
    /// </summary>
    internal static bool ReadCustomAttributeValues(string key, out string value, out string version,
        out string license, out string upObject)
    {
        value = null;
        version = null;
        license = null;
        upObject = null;
        var result = false;
        using (var module = ModuleDefMD.Load(key))
        {
            foreach (var customAttribute in module.CustomAttributes)
            {
                // Non-matching attributes are skipped unless they are VersionAttribute, whose
                // first constructor argument fills version.
                if (!(customAttribute.AttributeType.FullName == "LegitInfoAttribute"))
                {
                    if (customAttribute.AttributeType.FullName == "VersionAttribute")
                        version = customAttribute.ConstructorArguments[0].Value?.ToString();
                    continue;
                }

                value = customAttribute.ConstructorArguments[0].Value?.ToString();
                result = true;

                // UP_Object and License come from named property arguments, so they stay null if
                // those properties were not set.
                foreach (var namedArgument in customAttribute.Properties)
                    if (namedArgument.Name == "UP_Object")
                        upObject = namedArgument.Argument.Value?.ToString();
                    else if (namedArgument.Name == "License")
                        license = namedArgument.Argument.Value?.ToString();
            }
        }

        return result;
    }

    /// <summary>
    /// Builds the case-insensitive dictionary once from the process arguments, including element 0,
    /// and returns the same instance on later calls. The prefix check is case-sensitive, so
    /// "GF_mode" is ignored.
    /// </summary>
    internal static Dictionary<string, string> GetSettings()
    {
        if (settingsCache == null)
        {
            settingsCache = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var list = new List<string>();
            list.AddRange(Environment.GetCommandLineArgs());
            for (var i = 0; i < list.Count; i++)
            {
                var text = list[i];
                if (!text.StartsWith("gf_", StringComparison.InvariantCulture))
                    continue;
                string key;
                string text2 = null;
                var num = text.IndexOf('=');
                if (num > -1)
                {
                    key = text.Substring(0, num);
                    text2 = text.Substring(num + 1);
                }
                else
                {
                    key = text;
                }

                // The "gf_" prefix is removed, so "gf_mode=x" gives key "mode" and value "x".
                // Without '=', the value is null.
                key = key.Substring(3);
                var text3 = text2 ?? "";
                Log("Found configuration option: " + key + "," + text3);
                // When an option repeats, the later argument replaces the earlier one, and the
                // replacement is logged.
                if (settingsCache.ContainsKey(key))
                {
                    var oldValue = settingsCache[key] ?? "";
                    var newValue = text2 ?? "";
                    Log("Overriding configuration option: " + key + "," + oldValue + "," + newValue);
                    settingsCache.Remove(key);
                }

                settingsCache.Add(key, text2);
            }
        }

        return settingsCache;
    }

    /// <summary>
    /// True even when the option had no '=' and its value is null.
    /// </summary>
    internal static bool HasSetting(string key)
    {
        return GetSettings().ContainsKey(key);
    }
}
