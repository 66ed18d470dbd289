/*
 * Wraps one INI file path and reads and writes its values through the Win32 private-profile string
 * functions. Every call passes the stored path, so each read sees what the file holds at that
 * moment, and HasValue is built on ReadValue.
 */
using System.Runtime.InteropServices;
using System.Text;

public class IniFile
{
	private string filePath;

	[DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
	private static extern long WritePrivateProfileString(string section, string key, string value, string fileName);

	[DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
	private static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder buffer, int size, string fileName);

	public IniFile(string path)
	{
		filePath = path;
	}

	public string ReadValue(string section, string key, string defaultValue)
	{
		// Values are read into a 255-character buffer, so longer values come back cut short.
		StringBuilder stringBuilder = CreateBuffer(255);
		GetPrivateProfileString(section, key, defaultValue, stringBuilder, 255, filePath);
		return ToText(stringBuilder);
	}

	public void WriteValue(string section, string key, string value)
	{
		WritePrivateProfileString(section, key, value, filePath);
	}

	public bool HasValue(string section, string key)
	{
		// Reads with an empty default, so a key whose value is empty counts as absent.
		return GetLength(ReadValue(section, key, string.Empty)) > 0;
	}

	internal static StringBuilder CreateBuffer(int capacity)
	{
		return new StringBuilder(capacity);
	}

	internal static string ToText(object value)
	{
		return value.ToString();
	}

	internal static int GetLength(string text)
	{
		return text.Length;
	}
}
