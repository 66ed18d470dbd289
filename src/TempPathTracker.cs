/*
 * Tracks temporary directories created through LauncherApp and deletes them when released or on
 * disposal. Paths are stored upper-cased, so matching ignores case, and release also trims leading
 * and trailing backslashes before comparing.
 */
using System;
using System.Collections.Generic;

internal sealed class TempPathTracker : IDisposable {
	private List<string> trackedPaths;

	internal TempPathTracker() {
		trackedPaths = new List<string>();
	}

	internal string CreateTrackedPath() {
		string path = LauncherApp.CreateTempDirectory();
		trackedPaths.Add(NormalizePath(path));
		return path;
	}

	internal void ReleasePath(string path) {
		path = NormalizePath(TrimPathChars(path, new char[1] { '\\' }));
		// Repeats until no copy of the path remains, so duplicate entries each get removed and
		// DeleteDirectory runs once per match.
		while (true) {
			if (!trackedPaths.Contains(path)) {
				break;
			}
			trackedPaths.Remove(path);
			LauncherApp.DeleteDirectory(path, false);
		}
	}

	public void Dispose() {
		if (trackedPaths == null) {
			return;
		}
		string[] array = trackedPaths.ToArray();
		foreach (string path in array) {
			ReleasePath(path);
		}
		// A null list makes later Dispose calls return at once.
		trackedPaths = null;
	}

	internal static string NormalizePath(string path) {
		return path.ToUpper();
	}

	internal static string TrimPathChars(string path, char[] chars) {
		return path.Trim(chars);
	}
}
