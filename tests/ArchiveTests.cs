using System;
using System.IO;
using System.Text;
using Xunit;

public class ArchiveTests
{
    internal static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        return folder;
    }

    [Fact]
    public void PackageWrittenByUnpackIsReadBackAndExtractedOverLongerFiles()
    {
        string folder = NewFolder();
        Directory.CreateDirectory(Path.Combine(folder, "sub"));
        File.WriteAllText(Path.Combine(folder, "a.txt"), "hello");
        File.WriteAllBytes(Path.Combine(folder, "sub", "b.bin"), new byte[] { 1, 2, 3 });
        string package = Path.Combine(NewFolder(), "p.pak");

        Archive.Unpack(package, folder, new[] { Path.Combine(folder, "a.txt"), Path.Combine(folder, "sub", "b.bin") });

        using (Archive archive = Archive.Open(package))
        {
            Assert.Equal(new[] { "a.txt", Path.Combine("sub", "b.bin") }, Array.ConvertAll(archive.Entries, e => e.Name));
            Assert.Equal(new long[] { 5, 3 }, Array.ConvertAll(archive.Entries, e => e.Size));
            string target = Path.Combine(folder, "out");
            Directory.CreateDirectory(target);
            File.WriteAllText(Path.Combine(target, "a.txt"), "a longer file already there");
            archive.ExtractAll(target);
            Assert.Equal("hello", File.ReadAllText(Path.Combine(target, "a.txt")));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(target, "sub", "b.bin")));
        }
    }

    [Fact]
    public void StreamingExtractionCreatesSubfoldersAndReplacesLongerFiles()
    {
        string folder = NewFolder();
        Directory.CreateDirectory(Path.Combine(folder, "sub"));
        File.WriteAllText(Path.Combine(folder, "a.txt"), "hello");
        File.WriteAllText(Path.Combine(folder, "sub", "b.txt"), "bye");
        string package = Path.Combine(NewFolder(), "p.pak");
        Archive.Unpack(package, folder, new[] { Path.Combine(folder, "a.txt"), Path.Combine(folder, "sub", "b.txt") });
        string target = NewFolder();
        File.WriteAllText(Path.Combine(target, "a.txt"), "a longer file already there");

#pragma warning disable 612
        Archive.ExtractFile(package, target);
#pragma warning restore 612

        Assert.Equal("hello", File.ReadAllText(Path.Combine(target, "a.txt")));
        Assert.Equal("bye", File.ReadAllText(Path.Combine(target, "sub", "b.txt")));
    }

    [Fact]
    public void UnpackWithoutFolderNamesEntriesByFileAndWithoutFilesWritesAnEmptyPackage()
    {
        string folder = NewFolder();
        string file = Path.Combine(folder, "c.dll");
        File.WriteAllText(file, "x");
        string named = Path.Combine(folder, "named.pak");
        string empty = Path.Combine(folder, "empty.pak");

        Archive.Unpack(named, null, new[] { file });
        Archive.Unpack(empty);

        using (Archive archive = Archive.Open(named))
        {
            Assert.Equal("c.dll", Assert.Single(archive.Entries).Name);
        }
        using (Archive archive = Archive.Open(empty))
        {
            Assert.Empty(archive.Entries);
        }
    }

    [Fact]
    public void FileWithoutTheSignatureIsRefused()
    {
        string file = Path.Combine(NewFolder(), "plain.zip");
        File.WriteAllText(file, "PK not a package");

        ArgumentException error = Assert.Throws<ArgumentException>(() => Archive.Open(file).Dispose());
        Assert.Equal("path", error.ParamName);
    }

    [Fact]
    public void EntryWhoseNameLeavesTheTargetFolderIsRefused()
    {
        string folder = NewFolder();
        string target = Path.Combine(folder, "out");
        using (MemoryStream stream = new MemoryStream())
        {
            using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                writer.Write(Archive.Signature);
                writer.Write(Archive.Version);
                writer.Write(1);
                writer.WritePackString(Path.Combine("..", "escaped.txt"));
                writer.Write(0L);
                writer.Write(0L);
            }
            stream.Position = 0;
            using (Archive archive = Archive.Open(stream))
            {
                Assert.Throws<InvalidDataException>(() => archive.ExtractAll(target));
            }
        }
        Assert.False(File.Exists(Path.Combine(folder, "escaped.txt")));
    }

    [Fact]
    public void NamesAreStoredScrambledWithLengthPlusIndex()
    {
        using (MemoryStream stream = new MemoryStream())
        {
            using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                writer.WritePackString("ab");
            }
            stream.Position = 0;
            using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                Assert.Equal(new string(new[] { (char)('a' ^ 2), (char)('b' ^ 3) }), reader.ReadString());
                stream.Position = 0;
                Assert.Equal("ab", reader.ReadPackString());
            }
        }
    }
}
