/// <summary>
/// One file that the installed package holds.
/// </summary>
public sealed class PackageInfo
{
    /// <summary>
    /// The file's path relative to the working folder.
    /// </summary>
    public string Name { get; }

    internal PackageInfo(string name)
    {
        Name = name;
    }
}
