/*
 * Drives the launcher's loading and update steps in a progress dialog, and checks files on disk.
 * RunLoading assigns Dialog, and from then on RunProgressLoop nudges Progress upward until
 * RunLoading sets IsLoaded; both lock on the same dialog object. DownloadUpdate runs an update and
 * then restarts, while FileListCollector and NativeFile test paths with NativeMethods calls on the
 * path plus a fixed suffix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;

public partial class LauncherApp : Application
{
	private sealed partial class LoadingState
	{
		internal void RunProgressLoop()
		{
			// Repeats until RunLoading sets IsLoaded; nothing is incremented before Dialog is
			// assigned.
			while (!IsLoaded)
			{
				if (Dialog == null)
				{
					continue;
				}
				ProgressDialog dialog = Dialog;
				bool lockTaken = false;
				try
				{
					EnterLock(dialog, ref lockTaken);
					if (Dialog != null)
					{
						// Adding 0.01 about every 10 ms gives roughly one point per second, so the
						// bar creeps between RunLoading's fixed milestones.
						Dialog.Progress += 0.01;
					}
				}
				finally
				{
					if (lockTaken)
					{
						ExitLock(dialog);
					}
				}
				Pause(10);
			}
		}

		internal void RunLoading(ProgressDialog dialog)
		{
			// Assigning Dialog first lets RunProgressLoop start incrementing.
			Dialog = dialog;
			Pause(100);
			lock (dialog) dialog.Progress = 21.54985;
			dialog.SubTitle = Module.dn<string>(3001887160u);
			// Any nonzero classification of the working directory counts as installed.
			IsInstalled = PeImageScanner.ClassifyAssemblyFolder(GetCurrentDirectory()) != 0;
			lock (dialog) dialog.Progress = 66.54985;
			dialog.SubTitle = Module.dn<string>(899524896u);
			string prefix = Module.ds<string>(1710833624u);
			bool hostAllowed = LauncherApp.IsHostAllowed;
			LauncherApp.Log(AppendSuffix(prefix, hostAllowed.ToString()));
			ProgressDialog lockTarget = Dialog;
			bool lockTaken = false;
			try
			{
				// IsLoaded is set under the dialog lock, so it never changes while the loop is in
				// the middle of an increment.
				EnterLock(lockTarget, ref lockTaken);
				IsLoaded = true;
			}
			finally
			{
				if (lockTaken)
				{
					ExitLock(lockTarget);
				}
			}
			lock (dialog) dialog.Progress = 100.0;
			dialog.SubTitle = Module.dp<string>(3230354560u);
			Pause(100);
		}

		internal static void EnterLock(object target, ref bool lockTaken)
		{
			Monitor.Enter(target, ref lockTaken);
		}

		internal static void ExitLock(object target)
		{
			Monitor.Exit(target);
		}

		internal static void Pause(int milliseconds)
		{
			Thread.Sleep(milliseconds);
		}

		internal static string GetCurrentDirectory()
		{
			return Environment.CurrentDirectory;
		}

		internal static string AppendSuffix(string text, string suffix)
		{
			return text + suffix;
		}
	}

	private sealed class ServerSession
	{
		public ResultCode UpdateSource;

		public Version LocalVersion;

		public Version RemoteVersion;

		internal void DownloadUpdate(ProgressDialog dialog)
		{
			t progress = new t(dialog);
			dialog.Status = Module.dp<string>(1687955294u);
			Pause(500);
			// Progress goes back to 0 before aah runs, and the restart happens only after aah
			// returns.
			dialog.Progress = 0.0;
			dialog.Status = Module.ds<string>(2348358557u);
			aah(UpdateSource, LocalVersion, RemoteVersion, progress);
			LauncherApp.Restart(Module.dp<string>(3487704890u), false, 1u, null);
		}

		internal static void Pause(int milliseconds)
		{
			Thread.Sleep(milliseconds);
		}
	}

	private sealed class FileListCollector
	{
		public List<string> CollectedFiles;

		internal void AddIfExists(string path)
		{
			// A path is collected only when File.Exists and IsFilePresent both agree; any other
			// path is skipped without notice.
			if (FileExists(path) && NativeFile.IsFilePresent(path))
			{
				CollectedFiles.Add(path);
			}
		}

		internal static bool FileExists(string path)
		{
			return File.Exists(path);
		}
	}
}

public static class NativeFile
{
	public static bool IsFilePresent(string path)
	{
		// Checks the path plus a fixed suffix, not the path itself; only a result of -1 counts as
		// absent.
		return NativeMethods.aex(ConcatPath(path, Module.dq<string>(3448006926u))) != -1;
	}

	public static bool TryWriteFile(string path)
	{
		// Returns true without writing when the target already exists.
		if (IsFilePresent(path))
		{
			return true;
		}
		IntPtr handle = NativeMethods.aew(ConcatPath(path, Module.dr<string>(3308450477u)), FileAccess.Write, FileShare.None, IntPtr.Zero, FileMode.OpenOrCreate, FileAttributes.Normal, IntPtr.Zero);
		// The content is two fixed strings joined by the platform newline and encoded as UTF-8.
		byte[] data = EncodeText(GetUtf8(), ConcatThree(Module.dq<string>(1649887861u), GetNewLine(), Module.ds<string>(536408099u)));
		uint written;
		bool result = NativeMethods.aev(handle, data, (uint)data.Length, out written, IntPtr.Zero);
		NativeMethods.rK_PA9hEYMXy3UOVbORzTf8(handle);
		return result;
	}

	public static bool CheckMarker(string path)
	{
		bool result = false;
		if (IsFilePresent(path))
		{
			// False unless the suffixed target exists; otherwise the result comes from afa.
			result = NativeMethods.afa(ConcatPath(path, Module.dp<string>(760900536u)));
		}
		return result;
	}

	internal static string ConcatPath(string path, string suffix)
	{
		return path + suffix;
	}

	internal static Encoding GetUtf8()
	{
		return Encoding.UTF8;
	}

	internal static string GetNewLine()
	{
		return Environment.NewLine;
	}

	internal static string ConcatThree(string first, string second, string third)
	{
		return first + second + third;
	}

	internal static byte[] EncodeText(Encoding encoding, string text)
	{
		return encoding.GetBytes(text);
	}
}
