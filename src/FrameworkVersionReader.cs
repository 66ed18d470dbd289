/*
 * Checks the machine for required runtimes and adds one text line per failed check, so callers get
 * either a trimmed report or null. The .NET check reads a release number from the 32-bit view of
 * the local machine registry and compares it with a fixed minimum per enum value. The Visual C++
 * and feature checks are delegated to LauncherApp, with version arguments 10 and 14.
 */
using System.Text;
using Microsoft.Win32;

internal static class FrameworkVersionReader
{
	/// <summary>
	/// Builds a list of the missing prerequisites, or returns null when nothing is missing.
	/// </summary>
	public static string GetFrameworkReport()
	{
		StringBuilder builder = new StringBuilder();

		// Only 4.7.2 is requested here, so the minimum is 461808, and any higher installed release
		// also passes.
		if (!IsNetFrameworkInstalled(NetFrameworkVersion.NETFramework472))
		{
			builder.AppendLine(Module.dr<string>(2087088670u));
		}

		if (!LauncherApp.IsVisualCppRuntimeInstalled(10f))
		{
			builder.AppendLine(Module.dp<string>(1362941494u));
		}

		if (!LauncherApp.IsVisualCppRuntimeInstalled(14f))
		{
			builder.AppendLine(Module.dq<string>(14952836u));
		}

		if (!LauncherApp.HasSystemFeature())
		{
			builder.AppendLine(Module.dn<string>(1975007886u));
		}

		// An empty builder means every check passed.
		if (builder.Length <= 0)
		{
			return null;
		}

		// Trim drops the line break that the last AppendLine adds.
		return builder.ToString().Trim();
	}

	static bool IsNetFrameworkInstalled(NetFrameworkVersion version)
	{
		int requiredRelease = 0;

		switch (version)
		{
			case NetFrameworkVersion.NETFramework45:
				requiredRelease = 378389;
				break;
			case NetFrameworkVersion.NETFramework451:
				requiredRelease = 378758;
				break;
			case NetFrameworkVersion.NETFramework452:
				requiredRelease = 379893;
				break;
			case NetFrameworkVersion.NETFramework46:
				requiredRelease = 393295;
				break;
			case NetFrameworkVersion.NETFramework461:
				requiredRelease = 394254;
				break;
			case NetFrameworkVersion.NETFramework462:
				requiredRelease = 394802;
				break;
			case NetFrameworkVersion.NETFramework47:
				requiredRelease = 460798;
				break;
			case NetFrameworkVersion.NETFramework471:
				requiredRelease = 461308;
				break;
			case NetFrameworkVersion.NETFramework472:
				requiredRelease = 461808;
				break;
			case NetFrameworkVersion.NETFramework48:
				requiredRelease = 528040;
				break;
		}

		// A value outside the listed cases leaves requiredRelease at 0, which yields false.
		if (requiredRelease > 0)
		{
			// The >= lets newer releases meet older minimums; for example, release 528040 passes
			// the 461808 check.
			return GetNetVersion() >= requiredRelease;
		}

		return false;
	}

	static int GetNetVersion()
	{
		// The 32-bit view is read whatever the bitness of the process.
		using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(Module.dp<string>(3388544967u)))
		{
			int? release = ndpKey.GetValue(Module.ds<string>(105118088u)) as int?;
			// A missing or non-integer value gives 0, which fails every minimum in the switch
			// above.
			return release.GetValueOrDefault();
		}
	}

	private enum NetFrameworkVersion
	{
		NETFramework45 = 0,
		NETFramework451 = 1,
		NETFramework452 = 2,
		NETFramework46 = 3,
		NETFramework461 = 4,
		NETFramework462 = 5,
		NETFramework47 = 6,
		NETFramework471 = 7,
		NETFramework472 = 8,
		NETFramework48 = 9,
	}
}
