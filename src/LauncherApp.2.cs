/*
 * Handles the launcher's startup chores: finishing a pending update, a one-time loading pass,
 * checking for a newer server version, logging in against a license endpoint, validating the
 * working directory and showing the main dialog. A marker file in the current directory drives
 * RunLauncherProcesses. Staged files are handed to a hidden external process and the launcher
 * restarts. Once the staging folder holds no matching files, the files listed in the marker are
 * deleted. TryLoginOrChangePassword hashes passwords with MD5 and passes them to
 * SendLicenseRequest, which succeeds only when the server echoes the machine signature hash.
 * GetFlag and SetFlag values gate the one-time work and record acceptance of the main dialog.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;

public partial class LauncherApp : Application
{
    private static void RunLauncherProcesses()
    {
        // The marker is resolved against the process's current directory, not the executable's
        // folder. Without it the whole method is a no-op.
        string pendingFile = Path.Combine(Directory.GetCurrentDirectory(), Module.dr<string>(4012836494u));
        if (!File.Exists(pendingFile))
            return;

        Log(Module.dq<string>(4075610131u));

        string updateFolder = NormalizePath(Path.Combine(Directory.GetCurrentDirectory(), Module.ds<string>(3058664944u)));
        if (Directory.Exists(updateFolder))
        {
            string[] updateFiles = Directory.GetFiles(updateFolder, Module.dn<string>(3621202826u), SearchOption.AllDirectories);
            if (updateFiles.Length != 0)
            {
                // One external process handles every staged file; the loop builds a single command
                // line with fragments for each file.
                Process process = new Process();
                process.StartInfo.FileName = Module.dp<string>(1725184524u);
                StringBuilder arguments = new StringBuilder();
                arguments.Append(Module.dn<string>(3699527446u));
                for (int i = 0; i < updateFiles.Length; i++)
                {
                    string source = updateFiles[i];
                    string target = source.Substring(updateFolder.Length);
                    target = Path.Combine(Directory.GetCurrentDirectory(), target.TrimStart(new char[] { '\\' }));
                    arguments.Append(string.Concat(new string[]
                    {
                        Module.dq<string>(2589949842u), source, Module.dr<string>(919792117u), target, Module.dn<string>(1577351246u)
                    }));
                    arguments.Append(Module.ds<string>(3757099331u) + source + Module.ds<string>(2619776853u));
                }

                process.StartInfo.Arguments = arguments.ToString();
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.WorkingDirectory = Directory.GetCurrentDirectory();
                // The process is not awaited, and the marker file is kept. The next start runs
                // this method again and reaches the cleanup below once the staged files are no
                // longer found.
                process.Start();
                Restart("", false, 1u, null);
                return;
            }

            // Reached only when the folder exists but contains no matching files; the recursive
            // delete also removes empty subfolders.
            Directory.Delete(updateFolder, true);
        }

        // Each line is treated as a path to delete. Lines with the skipped prefix are ignored, and
        // so are paths that do not exist.
        string[] lines = File.ReadAllLines(pendingFile, Encoding.UTF8);
        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i];
            if (line.StartsWith(Module.ds<string>(133198415u)))
                continue;
            if (File.Exists(line))
                File.Delete(line);
        }

        // The marker is deleted only after cleanup, so an exception above leaves it for another
        // pass on the next start.
        File.Delete(pendingFile);
        DialogHelper.ShowConfirmation(
            string.Concat(Module.dr<string>(377909405u), Config.Name, Module.dp<string>(3018090663u), AssemblyVersionText),
            Module.ds<string>(3253740186u), MessageBoxButton.OK, MessageBoxImage.Asterisk, 0, false);
    }

    /// <summary>
    /// The loading work runs only while a flag is unset. A separate thread runs the progress loop
    /// while RunWithProgress runs the loading method, both on the same LoadingState. Afterwards the
    /// installed result is stored and the gating flag is set so the work does not repeat.
    /// </summary>
    private static void StartWorkerAndReport()
    {
        LoadingState state = new LoadingState();
        state.IsInstalled = GetFlag(Module.dr<string>(3453640599u));
        if (!GetFlag(Module.dn<string>(2750740011u)))
        {
            // Reset before the progress thread starts, because that thread reads the same state
            // object.
            state.Dialog = null;
            state.IsLoaded = false;
            new Thread(new ThreadStart(state.RunProgressLoop)).Start();
            ProgressDialog.RunWithProgress(Module.ds<string>(3287281633u), Module.dp<string>(4231867778u), state.RunLoading);
            SetFlag(Module.dn<string>(92293468u), state.IsInstalled);
            SetFlag(Module.dq<string>(3311607349u), true);
        }

        int installed = state.IsInstalled ? 1 : 0;
        Log(Module.dq<string>(253599998u) + installed.ToString());
    }

    private static void CheckForUpdates(bool forceReinstall)
    {
        ServerSession session = new ServerSession();
        // Every failure here returns silently, without prompting the user.
        if (!CheckServerReachable(false))
            return;

        session.UpdateSource = CreateResultCode(Config.UpdateChannel);
        if (session.UpdateSource == null)
            return;

        session.LocalVersion = AssemblyFileVersion;
        session.RemoteVersion = ParseVersion(ReadRemoteVersion(session.UpdateSource));

        if (forceReinstall)
        {
            if (DialogHelper.ShowConfirmation(Module.dn<string>(1084963916u), Module.ds<string>(2884309389u),
                    MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, 0, false))
            {
                // Clearing the local version means DownloadUpdate runs without the installed
                // version in the session.
                session.LocalVersion = null;
                ProgressDialog.RunWithProgress(Module.ds<string>(1642800970u), Module.dr<string>(3545982091u), session.DownloadUpdate);
            }
            return;
        }

        // Equal or newer local versions skip the prompt entirely.
        if (IsVersionAtLeast(session.LocalVersion, session.RemoteVersion))
            return;

        // Only a return value of 1 proceeds to the download; any other choice ends the check.
        if (DialogHelper.ShowCustomMessage(
                string.Format(Module.dr<string>(4083305850u), session.LocalVersion, session.RemoteVersion),
                Module.dn<string>(1850789073u), Module.ds<string>(2683060707u), Module.ds<string>(3354127087u), (string)null,
                MessageBoxImage.Asterisk, 0, false) != 1)
            return;

        ProgressDialog.RunWithProgress(Module.ds<string>(1642800970u), Module.dr<string>(3545982091u), session.DownloadUpdate);
    }

    private bool TryLoginOrChangePassword()
    {
        IniFile settings = new IniFile(Path.Combine(Directory.GetCurrentDirectory(), Module.dn<string>(657819153u)));
        string savedUserName = settings.ReadValue(Module.dr<string>(1955869402u), Module.dp<string>(898705973u), null);
        string savedPasswordHash = settings.ReadValue(Module.ds<string>(3521834322u), Module.ds<string>(2347408797u), null);

        if (!string.IsNullOrWhiteSpace(savedUserName) && !string.IsNullOrWhiteSpace(savedPasswordHash))
        {
            // Saved credentials are sent with an empty new-password hash. On failure an error is
            // shown and the interactive login follows.
            string savedMachineHash = RagePluginHookLauncher.MachineSignature.GetMachineSignatureHash();
            if (SendLicenseRequest(savedUserName, savedPasswordHash, string.Empty, savedMachineHash))
                return true;
            DialogHelper.ShowConfirmation(Module.ds<string>(1105900378u), Module.dp<string>(2575656396u),
                MessageBoxButton.OK, MessageBoxImage.Hand, 2, false);
        }

        LoginWindow window = new LoginWindow();
        LoginViewModel viewModel = new LoginViewModel(window);
        window.DataContext = viewModel;
        viewModel.ShowDialog();
        if (!viewModel.Accepted)
            return false;

        string userName = (viewModel.Username ?? string.Empty).Trim();
        string password = (viewModel.Password ?? string.Empty).Trim();
        string newPassword = (viewModel.NewPassword ?? string.Empty).Trim();
        string newPasswordRepeat = (viewModel.NewPassword2 ?? string.Empty).Trim();

        if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrWhiteSpace(password))
        {
            DialogHelper.ShowConfirmation(Module.ds<string>(1810508205u), Module.dr<string>(3821174857u),
                MessageBoxButton.OK, MessageBoxImage.Hand, 0, false);
            // Retrying by recursion re-reads the settings and may try the saved credentials again;
            // each empty submission adds a stack frame.
            return TryLoginOrChangePassword();
        }

        if (!string.IsNullOrWhiteSpace(newPassword) || !string.IsNullOrWhiteSpace(newPasswordRepeat))
        {
            // A mismatch ends the attempt with false instead of reopening the window.
            if (!string.Equals(newPassword, newPasswordRepeat))
            {
                DialogHelper.ShowConfirmation(Module.dq<string>(2155481832u), Module.dp<string>(2575656396u),
                    MessageBoxButton.OK, MessageBoxImage.Hand, 0, false);
                return false;
            }
            newPasswordRepeat = null;
        }

        string passwordHash = string.Empty;
        // The MD5 input is the Encoding.Default bytes of the trimmed password. Each byte is
        // formatted separately and appended in order.
        byte[] hash = MD5.Create().ComputeHash(Encoding.Default.GetBytes(password));
        for (int i = 0; i < hash.Length; i++)
            passwordHash += hash[i].ToString(Module.dr<string>(1095357195u));

        string newPasswordHash = string.Empty;
        // Without a new password this hash stays empty, and an empty new-password field is what
        // SendLicenseRequest sends.
        if (!string.IsNullOrWhiteSpace(newPassword))
        {
            hash = MD5.Create().ComputeHash(Encoding.Default.GetBytes(newPassword));
            for (int i = 0; i < hash.Length; i++)
                newPasswordHash += hash[i].ToString(Module.ds<string>(669624127u));
        }

        password = null;
        newPassword = null;
        GC.Collect();
        string machineHash = RagePluginHookLauncher.MachineSignature.GetMachineSignatureHash();

        // Only the user name and hash are stored, never the plain password. They are written
        // before the server check, so credentials that fail are still saved.
        if (viewModel.AutoLogin)
        {
            settings.WriteValue(Module.dn<string>(2270270829u), Module.dr<string>(1820398724u), userName);
            settings.WriteValue(Module.ds<string>(3521834322u), Module.dn<string>(2075157622u), passwordHash);
        }

        return SendLicenseRequest(userName, passwordHash, newPasswordHash, machineHash);
    }

    /// <summary>
    /// Posts a form body, with the machine hash unlike the other fields not URL-encoded. Success
    /// requires the response to equal machineHash exactly, with no trimming. Any exception,
    /// including an HTTP error status, is shown in a dialog and returns false.
    /// </summary>
    private static bool SendLicenseRequest(string userName, string passwordHash, string newPasswordHash, string machineHash)
    {
        bool result;
        try
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Module.dq<string>(1548466030u));
            request.Method = Module.dq<string>(4068242602u);
            string body = string.Concat(new string[]
            {
                Module.dq<string>(3461226800u), UrlEncodeText(userName),
                Module.dn<string>(3033619244u), UrlEncodeText(passwordHash),
                Module.dq<string>(1033163592u), UrlEncodeText(newPasswordHash),
                Module.dp<string>(3174510715u), machineHash
            });
            byte[] data = Encoding.Default.GetBytes(body);
            request.ContentType = Module.dp<string>(2718132397u);
            // The length comes from the encoded bytes, not the string, because multi-byte
            // characters would make them differ.
            request.ContentLength = data.Length;

            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(data, 0, data.Length);
            }

            using (Stream responseStream = ((HttpWebResponse)request.GetResponse()).GetResponseStream())
            using (StreamReader reader = new StreamReader(responseStream))
            {
                string response = reader.ReadToEnd();
                result = !string.IsNullOrWhiteSpace(response) && string.Equals(response, machineHash);
            }
        }
        catch (Exception ex)
        {
            DialogHelper.ShowConfirmation(ex.Message, Module.dr<string>(3821174857u),
                MessageBoxButton.OK, MessageBoxImage.Hand, 0, false);
            result = false;
        }
        return result;
    }

    public static void CheckSystemAndReport()
    {
        string reason = null;
        // Validation success returns immediately; the reason is used only on failure.
        if (ValidateWorkingDirectory(out reason))
            return;

        DialogHelper.ShowConfirmation(
            string.Concat(new string[]
            {
                Module.dr<string>(4193869606u), Environment.NewLine, Environment.NewLine, Module.dp<string>(3805923700u), reason
            }),
            Module.dn<string>(1501968930u), MessageBoxButton.OK, MessageBoxImage.Hand, 0, false);
        // Runs after the user dismisses the error dialog.
        ExitLauncher();
    }

    internal static void ShowMainWindow()
    {
        MainWindow4 view = new MainWindow4();
        CountdownDialog dialog = new CountdownDialog(view);
        view.DataContext = dialog;
        dialog.View.ShowDialog();
        // Acceptance records a flag and returns to the caller; closing without accepting exits the
        // launcher.
        if (dialog.HasAccepted)
        {
            SetFlag(Module.ds<string>(1342827467u));
            return;
        }
        ExitLauncher();
    }
}
