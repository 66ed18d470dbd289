using System.IO;
using Xunit;

public class ArchiveTests
{
    [Fact]
    public void PackageWrittenByUnpackIsReadBackAndExtracted()
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        string file = Path.Combine(folder, "a.txt");
        File.WriteAllText(file, "hello");
        string package = Path.Combine(folder, "p.pak");
        Archive.Unpack(package, null, new[] { file });
        using (Archive archive = Archive.Open(package))
        {
            Assert.Equal("a.txt", archive.Entries[0].Name);
            archive.ExtractAll(Path.Combine(folder, "out"));
        }
        Assert.Equal("hello", File.ReadAllText(Path.Combine(folder, "out", "a.txt")));
    }
}
