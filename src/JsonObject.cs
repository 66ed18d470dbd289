/// <summary>
/// Holds an ordered list of ConfigNode members with case-insensitive key lookup and writes them as
/// an indented block. The indexer's getter returns the first matching member or null. Its setter
/// replaces the first match in place or appends when nothing matches. Write emits a blank line and
/// an opening string, indents, lets each member write itself, then outdents before writing the
/// closing string.
/// </summary>
internal sealed class JsonObject : JsonValue
{
	private System.Collections.Generic.List<ConfigNode> members;

	internal System.Collections.Generic.List<ConfigNode> Members
	{
		get
		{
			return members;
		}
		private set
		{
			members = value;
		}
	}

	internal ConfigNode this[string key]
	{
		get
		{
			foreach (ConfigNode item in members)
			{
				ConfigNode node = item;
				if (EqualsIgnoreCase(node.Key, key, System.StringComparison.InvariantCultureIgnoreCase))
				{
					return node;
				}
			}
			return null;
		}
		set
		{
			ConfigNode found = null;
			int index = 0;
			foreach (ConfigNode item in members)
			{
				ConfigNode node = item;
				if (EqualsIgnoreCase(node.Key, key, System.StringComparison.InvariantCultureIgnoreCase))
				{
					found = node;
					break;
				}
				// The index counts the members skipped before the match, so after Remove the new
				// node goes back into the same slot; a match at index 2 of 4 stays at index 2.
				index++;
			}
			if (found != null)
			{
				members.Remove(found);
				members.Insert(index, value);
			}
			else
			{
				members.Add(value);
			}
		}
	}

	internal JsonObject(ConfigNode[] nodes)
		: base(null)
	{
		members = new System.Collections.Generic.List<ConfigNode>();
		// A null array gives an empty member list, and base(null) leaves this object's own Value
		// null.
		if (nodes != null)
		{
			members.AddRange(nodes);
		}
	}

	public override string ToString()
	{
		return Concat(members.Count.ToString(), Module.dp<string>(3607603854u));
	}

	public override void Write(IndentedWriter writer)
	{
		writer.WriteLine();
		writer.WriteLine(Module.ds<string>(3161663685u));
		writer.Indent();
		foreach (ConfigNode item in members)
		{
			item.Write(writer);
		}
		writer.Outdent();
		writer.Write(Module.ds<string>(2557680199u));
	}

	internal static bool EqualsIgnoreCase(string first, string second, System.StringComparison comparison)
	{
		return first.Equals(second, comparison);
	}

	internal static string Concat(string first, string second)
	{
		return first + second;
	}
}
