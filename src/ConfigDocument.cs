/*
 * Holds a parsed config tree and moves it between disk and memory. Load hands the file to
 * ConfigParser with UTF-8 and wraps the returned root node. Save renders the root through an
 * IndentedWriter and writes the trimmed text back as UTF-8. The small static helpers each wrap one
 * library call used by these two paths.
 */
using System;
using System.IO;
using System.Text;

internal sealed class ConfigDocument
{
	private string text;

	private ConfigNode root;

	internal string Text
	{
		get { return this.text; }
		set { this.text = value; }
	}

	internal ConfigNode Root
	{
		get { return this.root; }
		set { this.root = value; }
	}

	internal ConfigDocument(string text,
		ConfigNode root)
	{
		this.text = text;
		this.Root = root;
	}

	internal static ConfigDocument Load(string path)
	{
		ConfigParser parser = new ConfigParser();
		ConfigNode
			node = parser
			.Parse(path, ConfigDocument.GetUtf8());
		return new ConfigDocument(path, node);
	}

	/// <summary>
	/// Save replaces the whole file: OpenOrCreate does not truncate, so SetLength(0) is what
	/// removes leftover bytes when the new text is shorter than the old.
	/// </summary>
	internal void Save(string path)
	{
		ConfigNode
			node = this.root;
		IndentedWriter writer = new IndentedWriter();
		node.Write(writer);
		// Trim drops leading and trailing whitespace, including the line break that the root
		// node's Write ends with.
		string content = ConfigDocument.TrimText(ConfigDocument.ToText(writer));
		using (FileStream stream = ConfigDocument.OpenWriteStream(path, FileMode.OpenOrCreate,
			       FileAccess.Write))
		{
			using (StreamWriter streamWriter = ConfigDocument.CreateWriter(stream, ConfigDocument
				       .GetUtf8()))
			{
				ConfigDocument.SetLength(stream, 0L);
				ConfigDocument.WriteText(streamWriter, content);
			}
		}
	}

	internal static Encoding GetUtf8()
	{
		return Encoding.UTF8;
	}

	internal static string ToText(object value)
	{
		return value.ToString();
	}

	internal static string TrimText(string value)
	{
		return value.Trim();
	}

	internal static FileStream OpenWriteStream(string path, FileMode mode,
		FileAccess access)
	{
		return new FileStream(path, mode, access);
	}

	internal static StreamWriter CreateWriter(Stream stream,
		Encoding encoding)
	{
		return new StreamWriter(stream, encoding);
	}

	internal static void SetLength(Stream stream, long length)
	{
		stream.SetLength(length);
	}

	internal static void WriteText(TextWriter writer, string value)
	{
		writer.Write(value);
	}

	internal static void ReleaseResource(IDisposable resource)
	{
		resource.Dispose();
	}
}
