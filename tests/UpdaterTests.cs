using System;
using System.IO;
using Xunit;

/// <summary>
/// The backup cache lies at Updater.RPHCacheZipPath, in the folder the tests run in; each test
/// writes its own cache there and removes it again.
/// </summary>
public sealed class UpdaterTests : IDisposable
{
    private static void WriteCache(params string[] entryFiles)
    {
        Archive.Unpack(Updater.RPHCacheZipPath, null, entryFiles);
    }

    private static string WritePackage(string folder, string name, string fileName, string content)
    {
        string file = Path.Combine(folder, fileName);
        File.WriteAllText(file, content);
        string package = Path.Combine(folder, name);
        Archive.Unpack(package, null, new[] { file });
        return package;
    }

    public void Dispose()
    {
        File.Delete(Updater.RPHCacheZipPath);
    }

    [Fact]
    public void VersionPairsAreReadFromTheCacheEntryNames()
    {
        string folder = ArchiveTests.NewFolder();
        WriteCache(WritePackage(folder, "1.0.0.0,2.0.0.0", "a.dll", "a"), WritePackage(folder, "3.0.0.0", "b.dll", "b"));

        VersionRange[] pairs = Updater.GetVersionPairs();

        Assert.Equal(2, pairs.Length);
        Assert.Equal(new Version(1, 0, 0, 0), pairs[0].Minimum);
        Assert.Equal(new Version(2, 0, 0, 0), pairs[0].Maximum);
        Assert.Equal(new Version(3, 0, 0, 0), pairs[1].Minimum);
        Assert.Equal(new Version(3, 0, 0, 0), pairs[1].Maximum);
    }

    [Fact]
    public void PairsOrderByTheirFirstVersionWithAnOpenOneFirst()
    {
        VersionRange open = VersionRange.Empty;
        VersionRange first = new VersionRange(new Version(1, 0), new Version(3, 0));

        Assert.True(open.CompareTo(first) < 0);
        Assert.True(first.CompareTo(open) > 0);
        Assert.Equal(0, open.CompareTo(VersionRange.Empty));
    }

    [Fact]
    public void WithoutACacheThereAreNoVersionPairs()
    {
        Assert.Empty(Updater.GetVersionPairs());
        Assert.False(Updater.ContainsVersionPair(new Version(1, 0), null));
    }

    [Fact]
    public void ContainsVersionPairMatchesEachBoundOrLeavesItOpen()
    {
        WriteCache(WritePackage(ArchiveTests.NewFolder(), "1.0.0.0,2.0.0.0", "a.dll", "a"));
        Version from = new Version(1, 0, 0, 0);
        Version to = new Version(2, 0, 0, 0);

        Assert.True(Updater.ContainsVersionPair(from, to));
        Assert.True(Updater.ContainsVersionPair(from, null));
        Assert.True(Updater.ContainsVersionPair(null, to));
        Assert.False(Updater.ContainsVersionPair(from, from));
        Assert.False(Updater.ContainsVersionPair(to, null));
        Assert.Throws<ArgumentException>(() => Updater.ContainsVersionPair(null, null));
    }

    [Fact]
    public void ExtractArchiveUnpacksEachNestedPackageIntoItsOwnFolder()
    {
        string folder = ArchiveTests.NewFolder();
        WriteCache(WritePackage(folder, "1.0.0.0,2.0.0.0", "a.dll", "first"), WritePackage(folder, "3.0.0.0", "b.dll", "second"));
        string target = Path.Combine(folder, "out");

        Updater.ExtractArchive(target);

        Assert.Equal("first", File.ReadAllText(Path.Combine(target, "1.0.0.0,2.0.0.0", "a.dll")));
        Assert.Equal("second", File.ReadAllText(Path.Combine(target, "3.0.0.0", "b.dll")));
    }
}
