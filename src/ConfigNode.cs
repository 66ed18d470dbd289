/// <summary>
/// A named entry in the config tree whose content is either a plain JsonValue or a JsonObject of
/// child nodes. Write emits the key between fixed strings, then the content, then a line break, and
/// the IVersionProcessor hook just forwards to Write.
/// </summary>
internal class ConfigNode : IVersionProcessor
{
	private string key;

	private JsonValue content;

	public string Key
	{
		get { return this.key; }
		set { this.key = value; }
	}

	internal JsonValue Content
	{
		get { return this.content; }
		set { this.content = value; }
	}

	public ConfigNode(string key,
		JsonValue content)
	{
		this.key = key;
		this.content = content;
	}

	public override string ToString()
	{
		return ConfigNode
			.JoinFour(Module.dr<string>(584156982u),
				this.key,
				Module.dp<string>(3326614274u),
				ConfigNode
					.ObjectToString(this.content));
	}

	internal ConfigNode
		this[string name]
	{
		get
		{
			// The cast assumes an object node; on a leaf it throws InvalidCastException, so a
			// chain of lookups fails at the first leaf in its path.
			return ((JsonObject)this.content)[name];
		}
	}

	public void Write(IndentedWriter writer)
	{
		writer.Write(ConfigNode.JoinThree(Module
			.dr<string>(2657220633u),
			this.key,
			Module.dq<string>(648408386u)));
		writer.Write(Module
			.ds<string>(1885664059u));

		this.content.Write(writer);
		writer.WriteLine();
	}

	void IVersionProcessor.Process(IndentedWriter writer)
	{
		this.Write(writer);
	}

	internal static string ObjectToString(object value)
	{
		return value.ToString();
	}

	internal static string JoinFour(string first, string second, string third, string fourth)
	{
		return first + second + third + fourth;
	}

	internal static string JoinThree(string first, string second, string third)
	{
		return first + second + third;
	}
}
