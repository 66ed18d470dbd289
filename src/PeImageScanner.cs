/*
 * Classifies a folder by probing its top-level files in a fixed order and returning the first kind
 * that matches, or None. ClassifyAssemblyFolder lists files through thin wrappers around
 * Directory, Path and File. It then checks each candidate's name, the section names
 * GetSectionNames reads from its PE headers, and finally a byte search of its whole content done
 * by IndexOfPattern. The arrays at the top are lookup tables that are only read. Any exception
 * during the scan ends it with None.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

public static class PeImageScanner
{
    /// <summary>
    /// Names checked case-insensitively against the first listing; a hit returns MarkerFile before
    /// any candidate is examined.
    /// </summary>
    private static string[] _excludeDLLs = new string[]
    {
        "MapLauncher.dll"
    };
    /// <summary>
    /// File names that make a candidate KnownExecutable, compared ignoring case.
    /// </summary>
    private static string[] _rpfDlLs = new String[]
    {
        "RagePluginHook.exe",
    };

    /// <summary>
    /// Section names compared with a case-sensitive invariant comparer, so a differently cased name
    /// does not match.
    /// </summary>
    private static String[] _mod_folders = new string[]
    {
        "x86",
        "x64",
        "SECTION_3",
    };

    /// <summary>
    /// Texts searched for as raw bytes in the default encoding; the first one found returns
    /// EmbeddedSignature.
    /// </summary>
    private static string[] _game_versions = new string[]
{
        "5.0",
        "4.6",
        "4.0"
};

    /// <summary>
    /// Checks run in order: exclusion names, then for each candidate its name, its section names
    /// and its embedded text. A later check on a file runs only if the earlier ones missed, and the
    /// next file only if the whole file missed.
    /// </summary>
    internal static ImageKind ClassifyAssemblyFolder(string path)
    {
        try
        {
            // Only the top directory is listed, so subfolders are never scanned.
            string[] files = GetFiles(path, "Mods", SearchOption.TopDirectoryOnly);

            for (int i = 0; i < files.Length; i++)
            {
                if (_excludeDLLs.Contains(GetFileName(files[i]), IgnoreCaseComparer()))
                    return ImageKind.MarkerFile;
            }

            // Each listing is narrowed by extension, ignoring case, and the two are concatenated
            // with first-listing files ahead, which sets the order candidates are tried in.
            string[] firstFiles = GetFiles(path, "SuppressPlugins.txt*", SearchOption.TopDirectoryOnly)
                .Where(file => Path.GetExtension(file).Equals("EXTENSION_1", StringComparison.InvariantCultureIgnoreCase))
                .ToArray();
            string[] secondFiles = GetFiles(path, "SEARCH_PATTERN_2", SearchOption.TopDirectoryOnly)
                .Where(file => Path.GetExtension(file).Equals("EXTENSION_2", StringComparison.InvariantCultureIgnoreCase))
                .ToArray();

            string[] candidates = new string[firstFiles.Length + secondFiles.Length];
            CopyArray(firstFiles, candidates, 0);
            CopyArray(secondFiles, candidates, firstFiles.Length);
            files = candidates;

            for (int i = 0; i < files.Length; i++)
            {
                string file = files[i];
                string fileName = GetFileName(file);

                if (_rpfDlLs.Contains(fileName, IgnoreCaseComparer()))
                    return ImageKind.KnownExecutable;

                // A file whose PE signature or optional header magic doesn't fit yields null,
                // treated as no sections so the content search still runs.
                string[] sectionNames = GetSectionNames(file) ?? new string[0];
                for (int j = 0; j < sectionNames.Length; j++)
                {
                    if (_mod_folders.Contains(sectionNames[j], InvariantComparer()))
                        return ImageKind.KnownSection;
                }

                // The whole file is loaded, so memory use grows with the largest candidate.
                byte[] content = ReadAllBytes(file);
                for (int j = 0; j < _game_versions.Length; j++)
                {
                    byte[] pattern = GetBytesOf(DefaultEncoding(), _game_versions[j]);
                    if (IndexOfPattern(content, pattern) != -1)
                        return ImageKind.EmbeddedSignature;
                }

                // Dropping the reference and forcing a collection lets this file's buffer be
                // reclaimed before the next file is read.
                content = null;
                CollectGarbage();
            }
        }
        catch (Exception)
        {}

        // Also reached after any exception, since the empty catch discards it, so an unreadable
        // folder or file reads as None.
        return ImageKind.None;
    }

    /// <summary>
    /// Boyer-Moore-Horspool search returning the offset of the first occurrence or -1. The table
    /// holds, per byte value, how far the window may slide when that byte ends it. For pattern
    /// "4.6" the shifts are '4' 2, '.' 1, others 3. In data "x4.6", index starts at 2, '.' slides
    /// it to 3, the last byte matches, the rest verifies, and 1 is returned.
    /// </summary>
    private static int IndexOfPattern(byte[] data, byte[] pattern)
    {
        int[] array = new int[256];

        for (int i = 0; i < array.Length; i++)
        {
            array[i] = pattern.Length;
        }

        for (int i = 0; i < pattern.Length; i++)
        {
            // Later positions overwrite earlier ones, so a repeated byte keeps its shortest
            // distance to the end; the last byte's zero entry is never used for a slide, because
            // the else branch only sees other bytes.
            array[pattern[i]] = pattern.Length - i - 1;
        }

        // Index marks the window's last byte, so data shorter than the pattern skips the loop and
        // returns -1.
        int index = pattern.Length - 1;
        byte lastPatternByte = pattern.Last();

        while (index < data.Length)
        {
            byte searchByte = data[index];
            if (data[index] == lastPatternByte)
            {
                bool match = true;

                // Compares the remaining pattern bytes right to left against the window ending at
                // index.
                for (int i = pattern.Length - 2; i >= 0; i--)
                {
                    if (data[index - pattern.Length + 1 + i] != pattern[i])
                    {
                        match = false;
                        break;
                    }
                }

                if (match)
                {
                    return index - pattern.Length + 1;
                }
                else
                {
                    // After a partial match the window moves by one only, so no overlapping
                    // occurrence is skipped.
                    index++;
                }
            }
            else
            {
                index += array[searchByte];
            }
        }

        return -1;
    }

    /// <summary>
    /// Walks PE/COFF headers: header offset at 60, then the signature, section count at +6,
    /// optional header size at +20 and optional header at +24. Returns null if the signature or
    /// magic doesn't fit, otherwise one name per section header in file order.
    /// </summary>
    private static string[] GetSectionNames(string path)
    {
        byte[] buffer = new byte[8];

        List<string> file_names = new List<string>();

        var stream = OpenFileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        try
        {
            SeekTo(stream, 60);
            ReadBytes(stream, buffer, 0, 4);
            uint peHeaderOffset = ReadUInt32(buffer, 0);

            SeekTo(stream, peHeaderOffset);
            ReadBytes(stream, buffer, 0, buffer.Length);
            // 17744 is the first two signature bytes, 'P' then 'E', read little-endian.
            if (ReadUInt16(buffer, 0) != 17744)
                return null;

            SeekTo(stream, peHeaderOffset + 6u);
            ReadBytes(stream, buffer, 0, 4);
            ushort sectionCount = ReadUInt16(buffer, 0);

            SeekTo(stream, peHeaderOffset + 20u);
            ReadBytes(stream, buffer, 0, 4);
            ushort optionalHeaderSize = ReadUInt16(buffer, 0);
            uint optionalHeaderOffset = peHeaderOffset + 24u;

            SeekTo(stream, optionalHeaderOffset);
            ReadBytes(stream, buffer, 0, buffer.Length);
            ushort magic = ReadUInt16(buffer, 0);

            // 267 and 523 are the PE32 and PE32+ optional header magics; anything else returns
            // null.
            bool isPe32 = false;
            bool isPe32Plus = false;
            if (magic == 267)
                isPe32 = true;
            else if (magic == 523)
                isPe32Plus = true;

            if (!isPe32 && !isPe32Plus)
                return null;

            // Section headers follow the optional header, whose size is read from the COFF header,
            // so both formats share this path.
            uint sectionOffset = optionalHeaderOffset + optionalHeaderSize;

            for (int i = 0; i < sectionCount; i++)
            {
                SeekTo(stream, sectionOffset);
                ReadBytes(stream, buffer, 0, buffer.Length);

                // Section names fill 8 bytes, padded with NUL when shorter; the text is cut at the
                // first NUL, and a full 8-byte name keeps all eight.
                string file_name = DecodeString(Utf8Encoding(), buffer);
                int find = IndexOfChar(file_name, '\0');
                if (find > -1)
                    file_name = Substring(file_name, 0, find);

                file_names.Add(file_name);
                // Each section header is 40 bytes long.
                sectionOffset += 40u;
            }
        }
        finally
        {
            // Runs on the null returns and on exceptions too; exceptions then reach the caller's
            // catch.
            if (stream != null)
            {
                DisposeResource(stream);
            }
        }

        return file_names.ToArray();
    }


    /// <summary>
    /// The members below are one-line pass-throughs that behave exactly as the framework calls they
    /// wrap.
    /// </summary>
    internal static string[] GetFiles(string path, string searchPattern, SearchOption searchOption)
    {
        return Directory.GetFiles(path, searchPattern, searchOption);
    }

    internal static string GetFileName(string path)
    {
        return Path.GetFileName(path);
    }

    internal static StringComparer IgnoreCaseComparer()
    {
        return StringComparer.InvariantCultureIgnoreCase;
    }

    internal static void CopyArray(Array source, Array destination, int index)
    {
        source.CopyTo(destination, index);
    }

    internal static StringComparer InvariantComparer()
    {
        return StringComparer.InvariantCulture;
    }

    internal static byte[] ReadAllBytes(string path)
    {
        return File.ReadAllBytes(path);
    }

    internal static System.Text.Encoding DefaultEncoding()
    {
        return System.Text.Encoding.Default;
    }

    internal static byte[] GetBytesOf(Encoding encoding, string text)
    {
        return encoding.GetBytes(text);
    }

    internal static void CollectGarbage()
    {
        GC.Collect();
    }

    internal static FileStream OpenFileStream(string path, FileMode mode, FileAccess access, FileShare share)
    {
        return new FileStream(path, mode, access, share);
    }

    internal static void SeekTo(Stream stream, long position)
    {
        // Setting Position past the end is allowed; a later Read returns 0 and leaves the buffer's
        // previous bytes in place.
        stream.Position = position;
    }

    internal static int ReadBytes(Stream stream, byte[] buffer, int offset, int count)
    {
        return stream.Read(buffer, offset, count);
    }

    internal static UInt32 ReadUInt32(byte[] value, int startIndex)
    {
        return BitConverter.ToUInt32(value, startIndex);
    }

    internal static UInt16 ReadUInt16(byte[] value, int startIndex)
    {
        return BitConverter.ToUInt16(value, startIndex);
    }

    internal static System.Text.Encoding Utf8Encoding()
    {
        return System.Text.Encoding.UTF8;
    }

    internal static string DecodeString(System.Text.Encoding encoding, byte[] bytes)
    {
        return encoding.GetString(bytes);
    }

    internal static int IndexOfChar(string text, char value)
    {
        return text.IndexOf(value);
    }

    internal static string Substring(string text, int startIndex, int length)
    {
        return text.Substring(startIndex, length);
    }

    internal static void DisposeResource(System.IDisposable resource)
    {
        resource.Dispose();
    }
}
