/*
 * Reads and acts on the store client's local data. Config files are located by a numeric index and
 * loaded as ConfigNode trees, and the install folder comes from a per-user registry value. A count
 * is parsed from a text file under that folder. RegisterFileType either opens a file through its
 * shell association or, if the handler key is missing, runs a tool from the install folder with
 * the file name as its argument. A missing registry value, file or match yields null or 0 rather
 * than an exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

internal static class ShellIntegration
{
	/// <summary>
	/// Writes to the same path that LoadConfigFile reads, so a document loaded by index can be
	/// saved back in place.
	/// </summary>
	private static void SaveConfigFile(int index, ConfigDocument document)
	{
		document.Save(ShellIntegration.BuildFilePath(index));
	}

	internal static ConfigDocument LoadConfigFile(int index)
	{
		return ConfigDocument.Load(ShellIntegration.BuildFilePath(index));
	}

	/// <summary>
	/// The launch options that the store client keeps for the app in the user's config file.
	/// </summary>
	internal static string ReadLaunchOptions(int user, int appId)
	{
		// A leaf anywhere along this path makes the next indexer throw InvalidCastException.
		ConfigNode apps = ShellIntegration.LoadConfigFile(user).Root["Software"]["Valve"]["Steam"]["apps"];
		// The app id is looked up by its decimal text, so 440 becomes "440".
		return apps[appId.ToString()]["LaunchOptions"].Content.Value;
	}

	/// <summary>
	/// Returns the path whether or not the file exists yet, so SaveConfigFile can create it.
	/// </summary>
	internal static string BuildFilePath(int index)
	{
		// The index is spliced between a fixed prefix and suffix, so index 3 gives prefix + "3" +
		// suffix.
		string path = ShellIntegration.Concat3(Module
			.dn<string>(3685365337u),
			index.ToString(), Module.dn<string>(2063472255u));
		return path;
	}

	internal static int ReadPageCount()
	{
		string installPath = ShellIntegration.GetInstallPath();
		// A missing install folder and a missing file both give 0, the same result as a file with
		// no matches.
		if (installPath == null)
		{
			return 0;
		}

		string path = ShellIntegration.CombinePath(installPath, Module.dr<string>(1444669189u));

		if (!ShellIntegration.FileExists(path))
		{
			return 0;
		}

		string text;
		// FileShare.ReadWrite lets the read succeed while another process holds the file open for
		// writing.
		using (FileStream stream = ShellIntegration.OpenFile(path, FileMode.Open,
			       FileAccess.Read, FileShare.ReadWrite))
		{
			using (StreamReader reader = ShellIntegration
				       .CreateReader(stream, ShellIntegration.GetUtf8()))
			{
				text = ShellIntegration.ReadAll(reader);
			}
		}

		string pattern = Module.dr<string>(2982534786u);
		// Singleline makes . match line breaks and Multiline lets ^ and $ match at each line, so
		// the pattern can span lines.
		MatchCollection matches = ShellIntegration
			.MatchAll(text, pattern,
				RegexOptions.Multiline |
				RegexOptions.Singleline);
		if (ShellIntegration.GetMatchCount(matches) <= 0)
		{
			return 0;
		}

		// Only the last match counts: if the pattern matches three times, group 1 of the third
		// match is parsed.
		Match match = ShellIntegration.GetMatch(matches, ShellIntegration.GetMatchCount(matches) - 1);
		if (match == null)
		{
			return 0;
		}

		if (!ShellIntegration.IsSuccess(match))
		{
			return 0;
		}

		int number;
		try
		{
			// Group 1 is the first capture group; int.Parse throws on non-digit or out-of-range
			// text such as 99999999999, and the catch turns that into 0.
			number = int.Parse(ShellIntegration.GetCaptureValue(ShellIntegration.GetGroup(ShellIntegration
				.GetGroups(match), 1)));
		}
		catch (Exception)
		{
			number = 0;
		}

		return number;
	}

	internal static string GetInstallPath()
	{
		string result = null;
		// Any failure leaves result null. A missing key makes OpenSubKey return null, so GetValue
		// throws, and a missing value makes GetFullPath throw on null.
		try
		{
			using (RegistryKey key = ShellIntegration.OpenSubKey(Registry.CurrentUser, Module
				       .dn<string>(1958601816u)))
			{
				result = ShellIntegration.GetFullPathOf((string) ShellIntegration.GetRegistryValue(key,
					Module.dq<string>(2429796170u)));
			}
		}
		catch (Exception)
		{
		}

		return result;
	}

	internal static void RegisterFileType(string fileName)
	{
		bool hasHandler = false;
		RegistryKey handlerKey = ShellIntegration
			.OpenSubKey(Registry.ClassesRoot, Module
				.dn<string>(3580494898u));
		if (handlerKey != null)
		{
			hasHandler = true;
			ShellIntegration.CloseKey(handlerKey);
		}

		if (hasHandler)
		{
			// Process.Start returns null when the shell reuses an existing process, so Dispose is
			// skipped in that case.
			ShellIntegration.StartProcess(fileName)?.Dispose();
			return;
		}

		string toolPath = ShellIntegration.CombinePath(ShellIntegration.GetInstallPath(), Module
			.ds<string>(2456106098u));
		Process process = ShellIntegration.NewProcess();
		ShellIntegration.SetFileName(ShellIntegration.GetStartInfo(process), toolPath);
		// The file name is wrapped between two fixed strings to form the tool's argument line.
		ShellIntegration.SetArguments(ShellIntegration.GetStartInfo(process),
			ShellIntegration.Concat3(Module
				.dr<string>(2657220633u),
				fileName,
				Module
					.ds<string>(2619776853u)));
		ShellIntegration.StartProcessInstance(process);
		// Disposing the Process object only releases its handle; the started tool keeps running.
		ShellIntegration.DisposeResource(process);
	}

	internal static NotImplementedException NewNotImplemented(string message)
	{
		return new NotImplementedException(message);
	}

	internal static string Concat3(string first, string second, string third)
	{
		return first + second + third;
	}

	internal static bool FileExists(string path)
	{
		return File.Exists(path);
	}

	internal static string CombinePath(string first, string second)
	{
		return Path.Combine(first, second);
	}

	internal static FileStream OpenFile(string path, FileMode mode, FileAccess access,
		FileShare share)
	{
		return new FileStream(path, mode, access, share);
	}

	internal static Encoding GetUtf8()
	{
		return Encoding.UTF8;
	}

	internal static StreamReader CreateReader(Stream stream, Encoding encoding)
	{
		return new StreamReader(stream, encoding);
	}

	internal static string ReadAll(TextReader reader)
	{
		return reader.ReadToEnd();
	}

	internal static void DisposeResource(IDisposable resource)
	{
		resource.Dispose();
	}

	internal static MatchCollection MatchAll(string input, string pattern,
		RegexOptions options)
	{
		return Regex.Matches(input, pattern, options);
	}

	internal static int GetMatchCount(MatchCollection matches)
	{
		return matches.Count;
	}

	internal static Match GetMatch(MatchCollection matches, int index)
	{
		return matches[index];
	}

	internal static bool IsSuccess(Group group)
	{
		return group.Success;
	}

	internal static GroupCollection GetGroups(Match match)
	{
		return match.Groups;
	}

	internal static Group GetGroup(GroupCollection groups, int index)
	{
		return groups[index];
	}

	internal static string GetCaptureValue(Capture capture)
	{
		return capture.Value;
	}

	internal static RegistryKey OpenSubKey(RegistryKey key, string name)
	{
		return key.OpenSubKey(name);
	}

	internal static object GetRegistryValue(RegistryKey key, string name)
	{
		return key.GetValue(name);
	}

	internal static string GetFullPathOf(string path)
	{
		return Path.GetFullPath(path);
	}

	internal static void CloseKey(RegistryKey key)
	{
		key.Dispose();
	}

	internal static Process StartProcess(string fileName)
	{
		return Process.Start(fileName);
	}

	internal static Process NewProcess()
	{
		return new Process();
	}

	internal static ProcessStartInfo GetStartInfo(Process process)
	{
		return process.StartInfo;
	}

	internal static void SetFileName(ProcessStartInfo startInfo, string fileName)
	{
		startInfo.FileName = fileName;
	}

	internal static void SetArguments(ProcessStartInfo startInfo, string arguments)
	{
		startInfo.Arguments = arguments;
	}

	internal static bool StartProcessInstance(Process process)
	{
		return process.Start();
	}
}
