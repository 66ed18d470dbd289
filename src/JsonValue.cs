/// <summary>
/// Wraps one string value, which can be converted to another type with Convert.ChangeType, cleaned
/// by four text replacements and written between a fixed prefix and suffix. The IVersionProcessor
/// entry point just forwards to the virtual Write, so a subclass such as JsonObject that overrides
/// Write also changes what Process emits.
/// </summary>
internal class JsonValue : IVersionProcessor
{
	private string value;

	public string Value
	{
		get
		{
			return value;
		}
		set
		{
			this.value = value;
		}
	}

	internal JsonValue(string value)
	{
		this.value = value;
	}

	public T GetValueAs<T>()
	{
		return (T)ChangeValueType(value, TypeOf(typeof(T).TypeHandle));
	}

	public string Normalize()
	{
		// The four replacements run in order, each on the result of the previous one, so a later
		// pair can act on text produced by an earlier one.
		return ReplaceText(ReplaceText(ReplaceText(ReplaceText(value, Module.ds<string>(2586947726u), Module.dn<string>(2165865952u)), Module.dp<string>(37830760u), Module.dp<string>(494209078u)), Module.dn<string>(2556092366u), Module.dr<string>(837785155u)), Module.dq<string>(648408386u), Module.dq<string>(1647891638u));
	}

	public override string ToString()
	{
		// A null value prints as a fixed fallback string instead.
		return value ?? Module.ds<string>(2552693959u);
	}

	public virtual void Write(IndentedWriter writer)
	{
		writer.Write(Join3(Module.ds<string>(2619776853u), Normalize(), Module.dq<string>(648408386u)));
	}

	void IVersionProcessor.Process(IndentedWriter writer)
	{
		Write(writer);
	}

	internal static System.Type TypeOf(System.RuntimeTypeHandle handle)
	{
		return System.Type.GetTypeFromHandle(handle);
	}

	internal static object ChangeValueType(object source, System.Type targetType)
	{
		return System.Convert.ChangeType(source, targetType);
	}

	internal static string ReplaceText(string text, string oldValue, string newValue)
	{
		return text.Replace(oldValue, newValue);
	}

	internal static string Join3(string first, string second, string third)
	{
		return first + second + third;
	}
}
