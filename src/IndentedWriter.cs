/// <summary>
/// Builds indented text in a string buffer: callers raise and lower a tab depth with Indent and
/// Outdent, and a Write that begins right after a newline first gets that many tabs. Tabs are added
/// at the start of the next write, not when a line ends. So the depth in effect when the next text
/// arrives is the one used, and an Outdent just before a closing line still applies to that line.
/// </summary>
internal sealed class IndentedWriter
{
	private const int IndentSize = 1;

	private const char IndentChar = '\t';

	private int indentLevel;

	private System.Text.StringBuilder buffer;

	internal int IndentLevel
	{
		get
		{
			return indentLevel;
		}
		set
		{
			indentLevel = value;
		}
	}

	internal IndentedWriter()
	{
		buffer = CreateBuffer();
	}

	internal void Indent()
	{
		indentLevel += IndentSize;
	}

	internal void Outdent()
	{
		indentLevel -= IndentSize;
		// Outdent stops at zero, so extra calls have no effect; Indent has no upper bound.
		if (indentLevel < 0)
		{
			indentLevel = 0;
		}
	}

	internal void Write(string text)
	{
		// Tabs are only added when the buffer is longer than one character and ends in '\n', so
		// the very first write is never indented; Environment.NewLine ends in '\n', so WriteLine
		// always sets this up.
		if (GetLength(buffer) > 1 && CharAt(buffer, GetLength(buffer) - 1) == '\n')
		{
			AppendText(buffer, Repeat(IndentChar, indentLevel));
		}
		AppendText(buffer, text);
	}

	internal void WriteLine()
	{
		WriteLine(string.Empty);
	}

	internal void WriteLine(string text)
	{
		Write(Concat(text, NewLine()));
	}

	public override string ToString()
	{
		return ToText(buffer);
	}

	internal static System.Text.StringBuilder CreateBuffer()
	{
		return new System.Text.StringBuilder();
	}

	internal static int GetLength(System.Text.StringBuilder builder)
	{
		return builder.Length;
	}

	internal static char CharAt(System.Text.StringBuilder builder, int index)
	{
		return builder[index];
	}

	internal static string Repeat(char value, int count)
	{
		return new string(value, count);
	}

	internal static System.Text.StringBuilder AppendText(System.Text.StringBuilder builder, string text)
	{
		return builder.Append(text);
	}

	internal static string NewLine()
	{
		return System.Environment.NewLine;
	}

	internal static string Concat(string first, string second)
	{
		return first + second;
	}

	internal static string ToText(object value)
	{
		return value.ToString();
	}
}
