#pragma warning disable CS0618
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Xml;
using Ionic.Zip;
using Ionic.Zlib;

/// <summary>
/// 	Downloads, caches and installs updates of the hook files.
/// </summary>
internal static class Updater
{
    /// <summary>
    /// 	Path to the local RPH cache
    /// </summary>
    public static string RPHCacheZipPath { get; } = Path.Combine(Environment.CurrentDirectory, "RagePluginHook.zip");

    /// <summary>
    /// 	Whether an update is being installed.
    /// </summary>
    public static bool IsUpdating { get; private set; }

    public static long GetDirectorySize()
    {
        string rphUrl = Path.Combine(Environment.CurrentDirectory, "RAGEPluginHook.exe");
        string shvUrl = Path.Combine(Environment.CurrentDirectory, "ScriptHookVDotNet.dll");
        string extraUrl = Path.Combine(Environment.CurrentDirectory, "");

        long downloadSize = 0;
        foreach (string file in new[] { rphUrl, shvUrl, extraUrl })
        {
            if (File.Exists(file))
            {
                downloadSize += new FileInfo(file).Length;
            }
        }

        return downloadSize;
    }

    /// <summary>
    /// 	Extracts files from the local RPH cache.
    /// </summary>
    /// <param name="directory">The directory to extract into.</param>
    public static void ExtractArchive(string directory)
    {
        using (Archive cache = Archive.Open(RPHCacheZipPath))
        {
            ArchiveEntry[] entries = cache.Entries;
            for (int i = 0; i < entries.Length; i++)
            {
                ArchiveEntry entry = entries[i];
                using (MemoryStream rphStream = new MemoryStream())
                {
                    string writeFullPathFile = Path.Combine(directory, entry.Name);
                    if (!Directory.Exists(writeFullPathFile))
                    {
                        Directory.CreateDirectory(writeFullPathFile);
                    }

                    entry.CopyDataTo(rphStream);
                    rphStream.Position = 0;
                    using (Archive zipArchive = Archive.Open(rphStream))
                    {
                        zipArchive.ExtractAll(writeFullPathFile);
                    }
                }
            }
        }
    }

    public static bool TryUpdate(VersionRange range, Action<string> action = null)
    {
        return TryUpdate(range.Minimum, range.Maximum, action);
    }

    /// <summary>
    /// 	Installs the cached package for the given versions.
    /// </summary>
    /// <param name="from">From version.</param>
    /// <param name="to">To version.</param>
    /// <param name="action">The callback</param>
    public static bool TryUpdate(Version from, Version to, Action<string> action = null)
    {
        if (from == null)
        {
            throw new ArgumentNullException("");
        }

        if (to == null)
        {
            throw new ArgumentNullException("");
        }

        if (IsUpdating)
        {
            return false;
        }

        IsUpdating = true;
        Action<string> report = text => action?.Invoke(text);
        try
        {
            report("");
            if (!ContainsVersionPair(from, to))
            {
                return false;
            }

            report("");
            string rphPath = Path.Combine(Environment.CurrentDirectory, "RAGEPluginHook.exe");
            string secondPath = Path.Combine(Environment.CurrentDirectory, "");
            string optionalPath = Path.Combine(Environment.CurrentDirectory, "");
            string corePath = Path.Combine(Environment.CurrentDirectory, "");

            using (Archive cache = Archive.Open(RPHCacheZipPath))
            {
                string entryName = from.ToString() + "," + to.ToString();
                ArchiveEntry package = cache.Entries.FirstOrDefault(entry => entry.Name == entryName);
                if (package == null)
                {
                    report("");
                    string versionName = from.ToString();
                    package = cache.Entries.FirstOrDefault(entry => entry.Name == versionName);
                    if (package == null)
                    {
                        report("");
                        return false;
                    }
                }

                using (MemoryStream packageStream = new MemoryStream())
                {
                    report("");
                    package.CopyDataTo(packageStream);
                    packageStream.Position = 0;

                    using (Archive packageArchive = Archive.Open(packageStream))
                    {
                        ArchiveEntry coreEntry = packageArchive.Entries.FirstOrDefault(entry => entry.Name.Equals("", StringComparison.InvariantCultureIgnoreCase));
                        ArchiveEntry rphEntry = packageArchive.Entries.FirstOrDefault(entry => entry.Name.Equals("", StringComparison.InvariantCultureIgnoreCase));
                        ArchiveEntry secondEntry = packageArchive.Entries.FirstOrDefault(entry => entry.Name.Equals("", StringComparison.InvariantCultureIgnoreCase));
                        ArchiveEntry optionalEntry = packageArchive.Entries.FirstOrDefault(entry => entry.Name.Equals("", StringComparison.InvariantCultureIgnoreCase));

                        if (coreEntry == null)
                        {
                            report("");
                            return false;
                        }

                        report("");
                        ExtractEntry(rphEntry, rphPath);
                        report("");
                        ExtractEntry(secondEntry, secondPath);

                        if (optionalEntry != null)
                        {
                            report("");
                            ExtractEntry(optionalEntry, optionalPath);
                        }
                        else
                        {
                            report("");
                        }

                        ExtractEntry(coreEntry, corePath);
                        report("");

                        ArchiveEntry installerEntry = packageArchive.Entries.FirstOrDefault(entry => entry.Name.ToUpper().Contains(""));
                        if (installerEntry != null)
                        {
                            string installerPath = Path.Combine(LauncherApp.CreateTempDirectory(), installerEntry.Name);
                            ExtractEntry(installerEntry, installerPath);
                            if (File.Exists(installerPath))
                            {
                                report("");
                                Thread.Sleep(50);
                                Process process = new Process();
                                process.StartInfo.FileName = installerPath;
                                process.StartInfo.Arguments = string.Empty;
                                process.StartInfo.Verb = "";
                                process.Start();
                                process.WaitForExit();
                                Thread.Sleep(100);

                                if (File.Exists(installerPath))
                                {
                                    File.Delete(installerPath);
                                }
                            }
                        }

                        report("");
                        return true;
                    }
                }
            }
        }
        finally
        {
            IsUpdating = false;
            LauncherApp.RefreshStatus();
        }
    }

    public static void InstallPackage(VersionRange range)
    {
        InstallPackage(range.Minimum, range.Maximum);
    }

    /// <summary>
    /// 	Rebuilds the local cache without the package for the given versions.
    /// </summary>
    /// <param name="from">From version.</param>
    /// <param name="to">To version.</param>
    public static void InstallPackage(Version from, Version to)
    {
        if (from == null)
        {
            throw new ArgumentNullException("");
        }

        if (to == null)
        {
            throw new ArgumentNullException("");
        }

        if (!ContainsVersionPair(from, to))
        {
            return;
        }

        bool removeCache = false;
        string tempDirectory = LauncherApp.CreateTempDirectory();

        using (Archive cache = Archive.Open(RPHCacheZipPath))
        {
            ArchiveEntry package = cache.Entries.FirstOrDefault(entry => entry.Name == from.ToString() + "," + to.ToString());
            ArchiveEntry[] entries = cache.Entries;
            for (int i = 0; i < entries.Length; i++)
            {
                ArchiveEntry entry = entries[i];
                if (!ReferenceEquals(entry, package))
                {
                    entry.WriteToFile(Path.Combine(tempDirectory, entry.Name));
                }
            }
        }

        string[] files = Directory.GetFiles(tempDirectory);
        if (files.Length == 0)
        {
            removeCache = true;
        }
        else
        {
            Archive.Unpack(RPHCacheZipPath, tempDirectory, files);
        }

        if (removeCache && File.Exists(RPHCacheZipPath))
        {
            File.Delete(RPHCacheZipPath);
        }
    }

    /// <summary>
    /// 	Writes the entry to the output file.
    /// </summary>
    /// <param name="entry">The entry to write.</param>
    /// <param name="outPut">The output file.</param>
    [Obsolete("call entry.Extract() directly.")]
    public static void ExtractEntry(ArchiveEntry entry, string outPut)
    {
        entry.WriteToFile(outPut);
    }

    [Obsolete]
    public static void ExtractEntry(ZipEntry entry, string outPut)
    {
        using (Stream output = new FileStream(outPut, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
        {
            Stream stream = entry.OpenReader();
            try
            {
                output.SetLength(0L);

                var buffer = new byte[10 * 1024 * 1024];
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                }
            }
            finally
            {
                stream?.Dispose();
            }
        }
    }

    public static VersionRange[] GetVersionPairs()
    {
        if (!File.Exists(RPHCacheZipPath))
        {
            return new VersionRange[0];
        }

        using (Archive zipArchive = Archive.Open(RPHCacheZipPath))
        {
            List<VersionRange> list = new List<VersionRange>();
            ArchiveEntry[] archive = zipArchive.Entries;
            int num = 0;
            while (num < archive.Length)
            {
                string[] array = archive[num].Name.Split(new[]
                {
                    ','
                });
                string fileName = array[0];
                string s;
                if (array.Length > 1)
                {
                    s = array[1];
                }
                else
                {
                    s = fileName;
                }

                list.Add(new VersionRange(Version.Parse(fileName), Version.Parse(s)));
                num++;
            }

            return list.ToArray();
        }
    }

    public static bool ContainsVersionPair(Version from, Version to)
    {
        if (from == null && to == null)
        {
            throw new ArgumentException("");
        }

        return GetVersionPairs().Any(range => (from == null || range.Minimum == from) && (to == null || range.Maximum == to));
    }

    /// <summary>
    /// 	Downloads the latest package for the configured version and stores it in the local cache.
    /// </summary>
    /// <param name="action">The callback</param>
    public static void CheckForUpdates(Action<string> action = null)
    {
        Action<string> report = text => action?.Invoke(text);
        report("Download latest core files. Checking for updates...");

        Version currentVersion = LauncherApp.ConfiguredVersion;
        if (currentVersion == null)
        {
            return;
        }

        Version targetVersion = LauncherApp.ConfiguredLauncherVersion;
        string rphPath = Path.Combine(Environment.CurrentDirectory, "RAGEPluginHook.exe");
        string secondPath = Path.Combine(Environment.CurrentDirectory, "");
        string optionalPath = Path.Combine(Environment.CurrentDirectory, "");
        string corePath = Path.Combine(Environment.CurrentDirectory, "");
        string downloadPath = null;

        while (!LauncherApp.CheckServerReachable(false))
        {
            report("");
            string message = LauncherApp.IsHostReachable ? "" : "";
            int choice = DialogHelper.ShowCustomMessage(message, "", "", "", "", MessageBoxImage.Exclamation, 1, true);
            if (choice == 1)
            {
                CheckForUpdates(action);
                return;
            }

            if (choice != 2)
            {
                return;
            }

            targetVersion = LauncherApp.ConfiguredLauncherVersion;
            if (ContainsVersionPair(currentVersion, targetVersion))
            {
                return;
            }
        }

        string downloadUrl = FetchDownloadUrl(currentVersion);
        if (downloadUrl != null)
        {
            string fileName = Path.GetFileName(downloadUrl);
            downloadPath = Path.Combine(LauncherApp.CreateTempDirectory(), fileName);

            report("");
            try
            {
                HttpWebResponse response = (HttpWebResponse)((HttpWebRequest)WebRequest.Create(downloadUrl)).GetResponse();
                using (Stream stream = response.GetResponseStream())
                using (FileStream fileStream = new FileStream(downloadPath, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    fileStream.SetLength(0L);
                    byte[] buffer = new byte[0x10000];
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        fileStream.Write(buffer, 0, read);
                        double percentage = fileStream.Length / (double)response.ContentLength * 100d;
                        report
                        (
                            string.Format("Download is in progress {0}% [{1}/{2}]MB", percentage, fileStream.Length / 1024d / 1024d, response.ContentLength / 1024d / 1024d)
                        );
                    }
                }
            }
            catch
            {
                if (!LauncherApp.CheckServerReachable(false))
                {
                    DialogHelper.ShowCustomMessage("", "", "", null, null, MessageBoxImage.Hand, 0, false);
                }
                else
                {
                    DialogHelper.ShowCustomMessage("", "", "", null, null, MessageBoxImage.Hand, 0, false);
                }

                CheckForUpdates(action);
                return;
            }
        }

        report("");
        string tempDirectory = LauncherApp.CreateTempDirectory();
        if (!File.Exists(RPHCacheZipPath))
        {
            Archive.Unpack(RPHCacheZipPath);
        }

        using (Archive cache = Archive.Open(RPHCacheZipPath))
        {
            ArchiveEntry[] entries = cache.Entries;
            for (int i = 0; i < entries.Length; i++)
            {
                entries[i].ExtractTo(tempDirectory);
            }
        }

        report("");
        string packagePath = Path.Combine(tempDirectory, currentVersion.ToString() + "," + targetVersion.ToString());
        string[] files = { rphPath, secondPath, corePath, optionalPath, downloadPath };
        files = files.Where(File.Exists).ToArray();
        report("");
        Archive.Unpack(packagePath, null, files);
        Archive.Unpack(RPHCacheZipPath, null, Directory.GetFiles(tempDirectory));
        report("");
        LauncherApp.DeleteDirectory(tempDirectory, false);
    }

    internal static string FetchDownloadUrl(Version version)
    {
        string content = null;
        try
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("");
            request.Timeout = 10000;
            using (Stream stream = ((HttpWebResponse)request.GetResponse()).GetResponseStream())
            using (StreamReader reader = new StreamReader(stream))
            {
                content = reader.ReadToEnd();
            }
        }
        catch
        {
        }

        if (content == null)
        {
            return null;
        }

        try
        {
            XmlDocument document = new XmlDocument { XmlResolver = null };
            document.LoadXml(content);
            if (document.DocumentElement.Name != "")
            {
                return null;
            }

            foreach (XmlElement element in document.DocumentElement.ChildNodes.OfType<XmlElement>().Where(node => node.Name == ""))
            {
                if (Version.Parse(element.GetAttribute("")).Build != version.Build)
                {
                    continue;
                }

                XmlElement link = element.ChildNodes.Cast<XmlElement>().FirstOrDefault(node => node.Name == "");
                if (link == null)
                {
                    continue;
                }

                return link.GetAttribute("");
            }
        }
        catch
        {
        }

        return null;
    }

    private static void ClearPassword(ZipFile zipFile)
    {
        zipFile.Password = null;
    }

    /// <summary>
    /// 	Opens the local cache using <see cref="ZipFile.Read(string)"/> with <see cref="Zip64Option.AsNecessary"/>.
    /// </summary>
    /// <returns>The opened cache.</returns>
    [Obsolete]
    internal static ZipFile BuildArchive()
    {
        string cacheZipPath = RPHCacheZipPath;
        if (File.Exists(cacheZipPath))
        {
            ZipFile zipFile = ZipFile.Read(cacheZipPath);
            zipFile.UseZip64WhenSaving = Zip64Option.AsNecessary;
            ClearPassword(zipFile);
            zipFile.CompressionLevel = CompressionLevel.None;
            zipFile.CompressionMethod = CompressionMethod.None;
            return zipFile;
        }

        // Make a new zip file in memory, will not have a name
        using (ZipFile newZipFile = new ZipFile())
        {
            newZipFile.UseZip64WhenSaving = Zip64Option.AsNecessary;
            newZipFile.Save(cacheZipPath);
        }

        // Try again now that the file has been saved
        return BuildArchive();
    }
}
