/*
 * Describes one packaged file by its name, absolute data offset and size, and copies its bytes out
 * of the owning archive's shared stream to a file or a MemoryStream. Every copy first seeks that
 * shared stream, so copies from one archive must not run at the same time.
 */
using System;
using System.IO;

internal sealed class ArchiveEntry
{
    /// <summary>
    /// Source of BaseStream; the entry holds no stream of its own.
    /// </summary>
    private Archive m_owner;
    private string m_name;
    private long m_dataStart;
    private long m_dataSize;

    public ArchiveEntry(Archive owner, string name, long dataStart, long dataSize)
    {
        this.m_owner = owner;
        this.m_name = name;
        this.m_dataStart = dataStart;
        this.m_dataSize = dataSize;
    }

    public string Name
    {
        get
        {
            return this.m_name;
        }
        set
        {
            this.m_name = value;
        }
    }

    public long Size
    {
        get
        {
            return this.m_dataSize;
        }
        set
        {
            this.m_dataSize = value;
        }
    }

    public override string ToString()
    {
        // Shows the size in MiB with two decimals, so 3145728 bytes prints as "3.00mb".
        return string.Format("Entry {0} -> {1:0.00}mb", this.m_name, ((float) this.m_dataSize) / 1024f / 1024f);
    }

    public void WriteToFile(string path)
    {
        Stream m_stream = this.m_owner.BaseStream;
        if (m_stream == null)
        {
            throw new InvalidOperationException("The package stream is not open.");
        }
        string directory = Path.GetDirectoryName(path);
        // GetDirectoryName returns an empty string for a bare file name, which is then written to
        // the current directory without creating any folder.
        if (directory != string.Empty && !Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
        byte[] buffer = new byte[0x100000];
        long dataStart = this.m_dataStart;
        long dataSize = this.m_dataSize;
        FileStream stream = File.Open(path, FileMode.Create, FileAccess.Write);
        try
        {
            m_stream.Position = dataStart;
            while (true)
            {
                // Uses the same chunking as the other copy loops: at most 1 MiB per pass, until
                // the entry end is reached or a read returns nothing.
                int count = (int) Math.Min((long) buffer.Length, (dataSize + dataStart) - m_stream.Position);
                if (count <= 0)
                {
                    return;
                }
                int read = m_stream.Read(buffer, 0, count);
                if (read <= 0)
                {
                    return;
                }
                stream.Write(buffer, 0, read);
            }
        }
        finally
        {
            if (stream != null)
            {
                stream.Dispose();
            }
        }
    }

    /// <summary>
    /// Appends the entry bytes at the target's current position, reading through the shared stream
    /// as WriteToFile does.
    /// </summary>
    internal void CopyDataTo(MemoryStream target)
    {
        long dataStart = this.m_dataStart;
        long dataSize = this.m_dataSize;
        byte[] buffer = new byte[0x100000];
        Stream m_stream = this.m_owner.BaseStream;
        m_stream.Position = dataStart;
        while (true)
        {
            int count = (int) Math.Min((long) buffer.Length, (dataSize + dataStart) - m_stream.Position);
            if (count <= 0)
            {
                return;
            }
            int read = m_stream.Read(buffer, 0, count);
            if (read <= 0)
            {
                return;
            }
            target.Write(buffer, 0, read);
        }
    }

    internal void ExtractTo(string path)
    {
        // Names that resolve outside path throw InvalidDataException before any file is created.
        this.WriteToFile(CombineInside(path, this.Name));
    }

    /// <summary>
    /// Performs the same containment check as Archive's own copy. An empty baseDir is checked
    /// against the current directory, and the name is returned as given.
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
        return Path.Combine(baseDir, name);
    }
}
