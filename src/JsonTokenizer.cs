using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Splits brace-and-quote settings text into tokens, one per call, appending each to Tokens in read
/// order.
/// </summary>
public sealed class JsonTokenizer
{
	private bool skipWhitespace;

	private List<ConfigValue> tokens;

	private StringBuilder buffer;

	private int tokenCount;

	private int position;

	internal List<ConfigValue> Tokens
	{
		get
		{
			return tokens;
		}
		private set
		{
			tokens = value;
		}
	}

	public JsonTokenizer(string text, bool skipWhitespace)
	{
		this.skipWhitespace = skipWhitespace;
		tokens = new List<ConfigValue>();
		buffer = CreateBuilder(text);
		tokenCount = 0;
		position = 0;
	}

	/// <summary>
	/// Peeks: parses one element, then restores the position and count. The token stays in Tokens,
	/// though.
	/// </summary>
	internal ConfigValue ReadElement()
	{
		int savedPosition = position;
		ConfigValue element = ParseElement();
		tokenCount--;
		position = savedPosition;
		return element;
	}

	internal ConfigValue ParseElement()
	{
		ConfigValue token = null;
		// Throws when the position is past the end of the text, so callers must stop at its
		// length.
		char current = CharAt(buffer, position);
		if (char.IsWhiteSpace(current))
		{
			// With skipWhitespace, blanks are consumed recursively and the next real token is
			// returned; otherwise, and for the last blank of the text, each blank is its own
			// one-char token.
			if (skipWhitespace && position + 1 < GetLength(buffer))
			{
				position++;
				return ParseElement();
			}
			token = new ConfigValue(current.ToString());
			position++;
		}
		else if (current == '"')
		{
			// The token keeps both surrounding quotes; e.g. "ab" yields the five characters "ab"
			// with quotes, and position advances by 4.
			StringBuilder text = NewBuffer();
			int consumed = 0;
			int offset = 0;
			while (position + offset < GetLength(buffer))
			{
				int index = position + offset;
				char c = CharAt(buffer, index);
				// Offset 0 is the opening quote, so only a later quote closes the string.
				if (offset > 0 && c == '"')
				{
					AppendChar(text, c);
					consumed++;
					break;
				}
				if (c == '\\')
				{
					char next = (index < GetLength(buffer) - 1) ? CharAt(buffer, index + 1) : '\0';
					// A recognised escape keeps the letter itself, not a control character: \n
					// becomes n, \" becomes a bare quote. Any other escape is dropped. Two
					// characters are consumed either way.
					if (next == '\\' || next == '"' || next == 't' || next == 'r' || next == 'n')
					{
						AppendChar(text, next);
					}
					offset++;
					consumed += 2;
				}
				else
				{
					AppendChar(text, c);
					consumed++;
				}
				offset++;
			}
			token = new ConfigValue(ToText(text));
			position += consumed;
		}
		else if (current == '{' || current == '}')
		{
			token = new ConfigValue(current.ToString());
			position++;
		}
		else
		{
			// Any character other than whitespace, a quote or a brace is rejected.
			throw NotImplementedError();
		}
		tokenCount++;
		tokens.Add(token);
		return token;
	}

	internal static StringBuilder CreateBuilder(string text)
	{
		return new StringBuilder(text);
	}

	internal static char CharAt(StringBuilder builder, int index)
	{
		return builder[index];
	}

	internal static StringBuilder NewBuffer()
	{
		return new StringBuilder();
	}

	internal static StringBuilder AppendChar(StringBuilder builder, char value)
	{
		return builder.Append(value);
	}

	internal static int GetLength(StringBuilder builder)
	{
		return builder.Length;
	}

	internal static string ToText(object value)
	{
		return value.ToString();
	}

	internal static NotImplementedException NotImplementedError()
	{
		return new NotImplementedException();
	}
}
