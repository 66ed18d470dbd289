using System.IO;
using System.Linq;

public partial class DependencyCheckViewModel
{
    /// <summary>
    /// The package list holds one path a line, relative to the working folder; blank lines are
    /// left out.
    /// </summary>
    private static PackageInfo[] ReadPackageItems(string path)
    {
        return File.ReadAllLines(path)
            .Where(line => !string.IsNullOrWhiteSpace(line))
            .Select(line => new PackageInfo(line.Trim()))
            .ToArray();
    }

    private static string ResolveFilePath(string filePath, string basePath)
    {
        return Path.Combine(basePath, filePath);
    }

    /// <summary>
    /// An empty file counts as broken, as a download that was cut short leaves it.
    /// </summary>
    private static bool IsFileValid(string path)
    {
        return new FileInfo(path).Length > 0;
    }
}
