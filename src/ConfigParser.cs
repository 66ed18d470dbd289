/*
 * Turns a config file into a ConfigNode tree by recursive descent over elements from a
 * JsonTokenizer, after reading the whole file into memory. Each node is a key element, checked
 * against a fixed prefix and stripped of double quotes, followed by either a value element, which
 * becomes a leaf, or an opening marker followed by child nodes. Any element that fits neither
 * shape raises ArgumentException through ThrowMalformed.
 */
using System;
using System.IO;
using System.Text;

internal class ConfigParser
{
	internal ConfigParser()
	{
	}

	internal static string Identity(string value)
	{
		return value;
	}

	internal ConfigNode
		Parse(string path, Encoding encoding)
	{
		JsonTokenizer tokenizer = new JsonTokenizer(ConfigParser.Identity(
				ConfigParser.ReadAllText(path,
					encoding)),
			true);
		return this.ParseNode(tokenizer);
	}

	private ConfigNode
		ParseNode(JsonTokenizer tokenizer)
	{
		ConfigValue token = tokenizer.ParseElement();
		if (!ConfigParser.StartsWithText(token.Text,
			    Module
				    .dp<string>(1518653404u),
			    StringComparison.InvariantCulture))
		{
			ConfigParser.ThrowMalformed();
		}

		// Trim removes every leading and trailing double quote, so a key written as "apps" becomes
		// apps.
		string key = ConfigParser.TrimQuotes(token.Text,
			new char[]
			{
				'"'
			});

		token = tokenizer.ParseElement();
		bool isText = ConfigParser.StartsWithText(
			token.Text,
			Module.dq<string>(648408386u),
			StringComparison.InvariantCulture);
		bool isObject = ConfigParser.EqualsText(token.Text,
			Module
				.ds<string>(3161663685u));

		if (isText)
		{
			JsonValue value = new JsonValue(ConfigParser.TrimQuotes(token.Text,
				new char[]
				{
					'"'
				}));
			return new
				ConfigNode(
					key, value);
		}

		if (!isObject)
		{
			ConfigParser.ThrowMalformed();
		}

		JsonObject children = new JsonObject(null);
		// One fixed marker right after the opening means an object with no children; otherwise
		// each pass parses one child recursively, and the loop stops once ReadElement yields a
		// second fixed marker.
		if (ConfigParser.IsNotEqual(tokenizer.ReadElement()
			    .Text,
			    Module
				    .dq<string>(388003352u)))
		{
			do
			{
				ConfigNode child =
					this.ParseNode(tokenizer);
				children.Members.Add(
					child);
			}
			while (!ConfigParser.IsEqual(
				       tokenizer.ReadElement()
					       .Text,
				       Module
					       .ds<string>(2557680199u)));
		}

		// Consumes one more element after the children before the object node is returned.
		tokenizer.ParseElement();
		return
			new
				ConfigNode(
					key, children);
	}

	private static void ThrowMalformed()
	{
		throw ConfigParser.CreateArgumentError(Module.ds<string>(74663361u));
	}

	internal static string ReadAllText(string path, Encoding encoding)
	{
		return File.ReadAllText(path, encoding);
	}

	internal static bool StartsWithText(string value, string prefix,
		StringComparison comparison)
	{
		return value.StartsWith(prefix, comparison);
	}

	internal static string TrimQuotes(string value, char[] characters)
	{
		return value.Trim(characters);
	}

	internal static bool EqualsText(string value, string other)
	{
		return value.Equals(other);
	}

	internal static bool IsNotEqual(string value, string other)
	{
		return value != other;
	}

	internal static bool IsEqual(string value, string other)
	{
		return value == other;
	}

	internal static NotImplementedException NewNotImplemented()
	{
		return new NotImplementedException();
	}

	internal static ArgumentException CreateArgumentError(string message)
	{
		return new ArgumentException(message);
	}
}
