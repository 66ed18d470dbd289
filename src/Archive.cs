/*
 * Reads and writes a single-file package made of a header, then a table of entries, then the raw
 * file bytes. The header holds a signature, a version and an entry count. Each table record holds
 * a name, an absolute data offset and a size. The Open overloads parse the header and table into
 * ArchiveEntry objects, which point back to the archive and read their bytes later through its
 * shared stream. Unpack builds such a package from files on disk, and ExtractFile copies every
 * entry out in one pass without keeping an Archive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

internal sealed partial class Archive : IDisposable
{
    /// <summary>
    /// Compared against the first four bytes read; a mismatch makes Open and ExtractFile throw
    /// ArgumentException.
    /// </summary>
    internal const uint Signature = 0x415353;
    /// <summary>
    /// Written into every package Unpack builds; the readers skip over this field without checking
    /// it.
    /// </summary>
    internal const int Version = 1;
    private readonly string m_filePath;
    /// <summary>
    /// Left open after Open returns so entries can seek into it, and every entry of one archive
    /// moves this same position.
    /// </summary>
    private Stream m_stream;
    /// <summary>
    /// Filled in one step from the parsed table, with the index order matching the record order in
    /// the file.
    /// </summary>
    private ArchiveEntry[] m_entries;

    private Archive(string path, ArchiveEntry[] entries)
    {
        this.m_filePath = path;
        this.m_entries = entries;
    }

    public string FilePath
    {
        get
        {
            return this.m_filePath;
        }
    }

    public ArchiveEntry[] Entries
    {
        get
        {
            return this.m_entries;
        }
        private set
        {
            this.m_entries = value;
        }
    }

    public Stream BaseStream
    {
        get
        {
            return this.m_stream;
        }
        private set
        {
            this.m_stream = value;
        }
    }

    /// <summary>
    /// Parses the header and table from the file at path and keeps the file open for later entry
    /// reads, so the caller must dispose the archive to close it.
    /// </summary>
    internal static Archive Open(string path)
    {
        if (path == null)
        {
            throw CreateArgumentNull("path");
        }
        // The archive is created before the table is read because each entry is built with a
        // reference to it.
        Archive archive = new Archive(path, null);
        List<ArchiveEntry> list = new List<ArchiveEntry>();
        // If the header is invalid the stream is closed before the exception leaves, because the
        // archive is never returned for disposal.
        FileStream stream = OpenFileStream(path, FileMode.Open, FileAccess.Read);
        archive.m_stream = stream;
        // leaveOpen is true so that disposing the reader at the end does not close the file the
        // entries still need.
        BinaryReader reader = CreateReader(stream, CreateUtf8Encoding(), true);
        try
        {
            if (ReadUInt32(reader) != Signature)
            {
                throw CreateArgumentException("Not a valid package!", "path");
            }
            // The version field is read only to move past it; its value is not checked.
            ReadInt32(reader);
            int num = ReadInt32(reader);
            for (int i = 0; i < num; i++)
            {
                string str = reader.ReadPackString();
                long offset = ReadInt64(reader);
                long dataSize = ReadInt64(reader);
                // The offset is an absolute position from the start of the stream, not one
                // relative to the data section.
                list.Add(new ArchiveEntry(archive, str, offset, dataSize));
            }
        }
        catch
        {
            DisposeReader(stream);
            throw;
        }
        finally
        {
            if (reader != null)
            {
                DisposeReader(reader);
            }
        }
        archive.Entries = list.ToArray();
        return archive;
    }

    /// <summary>
    /// Parses the same way as the path overload, but over a caller's MemoryStream; because FilePath
    /// stays null, Dispose leaves this stream open and the caller keeps ownership of it.
    /// </summary>
    internal static Archive Open(MemoryStream stream)
    {
        if (stream == null)
        {
            throw CreateArgumentNull("stream");
        }
        Archive archive = new Archive(null, null);
        List<ArchiveEntry> list = new List<ArchiveEntry>();
        archive.m_stream = stream;
        BinaryReader reader = CreateReader(stream, CreateUtf8Encoding(), true);
        try
        {
            if (ReadUInt32(reader) != Signature)
            {
                throw CreateArgumentException("Not a valid package!", "stream");
            }
            ReadInt32(reader);
            int num = ReadInt32(reader);
            for (int i = 0; i < num; i++)
            {
                string str = reader.ReadPackString();
                long offset = ReadInt64(reader);
                long dataSize = ReadInt64(reader);
                list.Add(new ArchiveEntry(archive, str, offset, dataSize));
            }
        }
        finally
        {
            if (reader != null)
            {
                DisposeReader(reader);
            }
        }
        archive.Entries = list.ToArray();
        return archive;
    }

    /// <summary>
    /// Writes each entry under path in table order. ExtractTo rejects names that resolve outside
    /// path, and an exception stops the loop with the earlier entries already written.
    /// </summary>
    internal void ExtractAll(string path)
    {
        int index = 0;
        ArchiveEntry[] m_entries = this.m_entries;
        while (index < m_entries.Length)
        {
            m_entries[index].ExtractTo(path);
            index++;
        }
    }

    /// <summary>
    /// Reads the table and copies each entry's bytes right away, moving between the table and the
    /// data on one stream instead of building an Archive.
    /// </summary>
    [Obsolete]
    internal static void ExtractFile(string path, string dir)
    {
        if (path == null)
        {
            throw CreateArgumentNull("path");
        }
        if (dir == null)
        {
            throw CreateArgumentNull("dir");
        }
        if (!DirectoryExistsPath(dir))
        {
            CreateDirectoryPath(dir);
        }
        byte[] buffer = new byte[0x100000];
        FileStream stream = OpenFileStream(path, FileMode.Open, FileAccess.Read);
        try
        {
            BinaryReader reader = CreateReader(stream, CreateUtf8Encoding(), true);
            try
            {
                if (ReadUInt32(reader) != Signature)
                {
                    throw CreateArgumentException("Not a valid package!", "path");
                }
                ReadInt32(reader);
                int num = ReadInt32(reader);
                for (int num2 = 0; num2 < num; num2++)
                {
                    string str = reader.ReadPackString();
                    long position = ReadInt64(reader);
                    long num3 = ReadInt64(reader);
                    // Remembers the position just after this table record so the next record can
                    // be read once the data copy is done.
                    long num4 = GetStreamPosition(stream);
                    SetStreamPosition(stream, position);
                    // CombineInside throws InvalidDataException for names that resolve outside
                    // dir, such as ones climbing with "..".
                    string target = CombineInside(dir, str);
                    CreateDirectoryPath(Path.GetDirectoryName(target));
                    FileStream stream2 = OpenFileStream(target, FileMode.Create, FileAccess.Write);
                    try
                    {
                        while (true)
                        {
                            // Bytes left are the entry end minus the current position. For a 2.5
                            // MiB entry the passes copy 1 MiB, 1 MiB and 0.5 MiB, then the count
                            // reaches 0 and the loop ends. The minimum never exceeds the buffer
                            // length, so the cast to int fits.
                            int count = (int) MinOfLengths(buffer.Length, (position + num3) - GetStreamPosition(stream));
                            if (count <= 0)
                            {
                                break;
                            }
                            int read = ReadChunk(stream, buffer, 0, count);
                            // A zero read means the package ended early, and the output file then
                            // stays shorter than the recorded size.
                            if (read <= 0)
                            {
                                break;
                            }
                            WriteChunk(stream2, buffer, 0, read);
                        }
                    }
                    finally
                    {
                        if (stream2 != null)
                        {
                            DisposeReader(stream2);
                        }
                    }
                    // Without this seek the next ReadPackString would read file data instead of
                    // the next table record.
                    SetStreamPosition(stream, num4);
                }
            }
            finally
            {
                if (reader != null)
                {
                    DisposeReader(reader);
                }
            }
        }
        finally
        {
            if (stream != null)
            {
                DisposeReader(stream);
            }
        }
    }

    /// <summary>
    /// Writes a package at path that holds no files: just the signature, version and a count of 0,
    /// 12 bytes in all.
    /// </summary>
    internal static void Unpack(string path)
    {
        Unpack(path, (string) null, new string[0]);
    }

    /// <summary>
    /// Writes a package at path that holds the files in the given order. An entry is named by the
    /// file's path relative to dir, or by the bare file name when dir is null. The table is written
    /// with empty offsets first to reserve its room, then again once the data is in place.
    /// </summary>
    internal static void Unpack(string path, string dir, string[] files)
    {
        string[] names = new string[files.Length];
        long[] offsets = new long[files.Length];
        long[] sizes = new long[files.Length];
        for (int i = 0; i < files.Length; i++)
        {
            // With dir "C:\in" and file "C:\in\sub\a.txt", the substring after the 5 characters of
            // dir is "\sub\a.txt", and trimming separators gives "sub\a.txt". Each file is
            // expected to start with dir.
            names[i] = dir == null
                ? GetFileNameOnly(files[i])
                : TrimChars(Substring(files[i], GetStringLength(dir)), new char[] { '\\', '/' });
        }
        FileStream stream = OpenFileStream(path, FileMode.OpenOrCreate, FileAccess.Write);
        BinaryWriter writer = CreateWriter(stream);
        try
        {
            // OpenOrCreate keeps an existing file's bytes, so the length is cut to 0 to drop
            // anything that would be left past the new package.
            SetStreamLength(stream, 0L);
            WriteUInt32(writer, Signature);
            WriteInt32(writer, Version);
            WriteInt32(writer, files.Length);
            long tablePosition = GetStreamPosition(stream);
            WriteTable(writer, names, offsets, sizes);
            for (int i = 0; i < files.Length; i++)
            {
                // Each offset is the position where that file's bytes will start, recorded before
                // the copy.
                offsets[i] = GetStreamPosition(stream);
                FileStream source = OpenFileStream(files[i], FileMode.Open, FileAccess.Read);
                try
                {
                    source.CopyTo(stream);
                    sizes[i] = GetStreamLength(source);
                }
                finally
                {
                    DisposeStream(source);
                }
            }
            // The second table has the same names, so its encoded strings are byte-for-byte the
            // same length. Together with the fixed 8-byte numbers, it lies exactly over the first
            // table without touching the data after it.
            SetStreamPosition(stream, tablePosition);
            WriteTable(writer, names, offsets, sizes);
        }
        finally
        {
            // Disposing the BinaryWriter also closes the package stream, since the writer was
            // created without leaveOpen.
            DisposeReader(writer);
        }
    }

    /// <summary>
    /// Writes one record per name: the encoded name, then its offset and size as 8-byte integers,
    /// the layout Open reads back.
    /// </summary>
    private static void WriteTable(BinaryWriter writer, string[] names, long[] offsets, long[] sizes)
    {
        for (int i = 0; i < names.Length; i++)
        {
            writer.WritePackString(names[i]);
            WriteInt64(writer, offsets[i]);
            WriteInt64(writer, sizes[i]);
        }
    }

    /// <summary>
    /// Closes the stream only for archives opened from a path and then clears it. Later entry file
    /// writes then throw InvalidOperationException, and a second call does nothing.
    /// </summary>
    public void Dispose()
    {
        if (this.m_filePath != null)
        {
            if (this.m_stream != null)
            {
                DisposeStream(this.m_stream);
                this.m_stream = null;
            }
        }
    }

    internal static ArgumentNullException CreateArgumentNull(string paramName)
    {
        return new ArgumentNullException(paramName);
    }

    internal static FileStream OpenFileStream(string path, FileMode mode, FileAccess access)
    {
        return new FileStream(path, mode, access);
    }

    internal static UTF8Encoding CreateUtf8Encoding()
    {
        return new UTF8Encoding();
    }

    internal static BinaryReader CreateReader(Stream stream, Encoding encoding, bool leaveOpen)
    {
        return new BinaryReader(stream, encoding, leaveOpen);
    }

    internal static uint ReadUInt32(BinaryReader reader)
    {
        return reader.ReadUInt32();
    }

    internal static ArgumentException CreateArgumentException(string message, string paramName)
    {
        return new ArgumentException(message, paramName);
    }

    internal static int ReadInt32(BinaryReader reader)
    {
        return reader.ReadInt32();
    }

    internal static long ReadInt64(BinaryReader reader)
    {
        return reader.ReadInt64();
    }

    /// <summary>
    /// Takes any IDisposable, so it also closes streams and writers, not only readers.
    /// </summary>
    internal static void DisposeReader(IDisposable disposable)
    {
        disposable.Dispose();
    }

    internal static bool DirectoryExistsPath(string path)
    {
        return Directory.Exists(path);
    }

    internal static DirectoryInfo CreateDirectoryPath(string path)
    {
        return Directory.CreateDirectory(path);
    }

    internal static long GetStreamPosition(Stream stream)
    {
        return stream.Position;
    }

    internal static void SetStreamPosition(Stream stream, long position)
    {
        stream.Position = position;
    }

    internal static string CombineFilePath(string path1, string path2)
    {
        return Path.Combine(path1, path2);
    }

    /// <summary>
    /// Resolves the root and the combined name to full paths and accepts the name only if the
    /// result lies under the root. The trailing separator on prefix stops "C:\out" from accepting
    /// "C:\outside\x", and "..\x" resolves above the root and throws. The returned path is the
    /// plain combination of baseDir and name, not the resolved one.
    /// </summary>
    private static string CombineInside(string baseDir, string name)
    {
        string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
        string prefix = root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? root : root + Path.DirectorySeparatorChar;
        string full = Path.GetFullPath(Path.Combine(root, name));
        if (!full.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidDataException("Package entry name points outside the extraction folder: " + name);
        }
        return CombineFilePath(baseDir, name);
    }

    internal static long MinOfLengths(long value1, long value2)
    {
        return Math.Min(value1, value2);
    }

    internal static int ReadChunk(Stream stream, byte[] buffer, int offset, int count)
    {
        return stream.Read(buffer, offset, count);
    }

    internal static void WriteChunk(Stream stream, byte[] buffer, int offset, int count)
    {
        stream.Write(buffer, offset, count);
    }

    internal static void InitializeArray(Array array, RuntimeFieldHandle fieldHandle)
    {
        RuntimeHelpers.InitializeArray(array, fieldHandle);
    }

    internal static void WriteAllBytes(string path, byte[] bytes)
    {
        File.WriteAllBytes(path, bytes);
    }

    /// <summary>
    /// The writer uses the default UTF-8 encoding, matching the UTF8Encoding the readers use for
    /// names.
    /// </summary>
    internal static BinaryWriter CreateWriter(Stream stream)
    {
        return new BinaryWriter(stream);
    }

    internal static void SetStreamLength(Stream stream, long length)
    {
        stream.SetLength(length);
    }

    internal static void WriteUInt32(BinaryWriter writer, uint value)
    {
        writer.Write(value);
    }

    internal static void WriteInt32(BinaryWriter writer, int value)
    {
        writer.Write(value);
    }

    internal static int GetStringLength(string value)
    {
        return value.Length;
    }

    internal static string Substring(string value, int startIndex)
    {
        return value.Substring(startIndex);
    }

    internal static string TrimChars(string value, char[] trimChars)
    {
        return value.Trim(trimChars);
    }

    internal static string GetFileNameOnly(string path)
    {
        return Path.GetFileName(path);
    }

    internal static void WriteInt64(BinaryWriter writer, long value)
    {
        writer.Write(value);
    }

    internal static long GetStreamLength(Stream stream)
    {
        return stream.Length;
    }

    internal static void DisposeStream(Stream stream)
    {
        stream.Dispose();
    }
}
