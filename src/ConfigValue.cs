/// <summary>
/// Wraps one element's text; ToString returns a fixed string in place of null text.
/// </summary>
internal class ConfigValue
{
	private string text;

	public string Text
	{
		get { return this.text; }
		set { this.text = value; }
	}

	public override string ToString()
	{
		string result = this.text;
		if (result == null)
		{
			result = Module.dr<string>(3605515379u);
		}
		return result;
	}

	internal ConfigValue(string text)
	{
		this.text = text;
	}
}
