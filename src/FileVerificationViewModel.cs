/*
 * Holds the bindable display state of one file verification entry: a title, a VerificationState, a
 * text and optional link for missing content, and a command that opens that link. Setting Status
 * raises notifications for every flag computed from it, so bound views refresh together. The
 * command can run only while a link is present, and running it passes the link to Process.Start. A
 * caller-supplied delegate, read through GetIsUpdatingClient, reports whether the client is being
 * updated.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

public class FileVerificationViewModel : ObservableBase
{
    private string _title;
    private VerificationState _status;
    private readonly Func<bool> _getIsUserUdatingClient;
    private string _missingText;
    private string _missingLink;
    private ICommand _openMissingLinkCommand;
    public string Title { get { return _title; } set { _title = value; RaisePropertyChanged(nameof(Title)); } }
    /// <summary>
    /// Each flag below is computed from _status, so the setter notifies all of them; a new derived
    /// flag needs its notification added here too.
    /// </summary>
    public VerificationState Status
    {
        get { return _status; }
        set
        {
            _status = value;
            RaisePropertyChanged(nameof(Status));
            RaisePropertyChanged(nameof(IsStatusVerifiedOrFailed));
            RaisePropertyChanged(nameof(IsStatusNotVerifiedOrFailed));
            RaisePropertyChanged(nameof(IsVerifying));
            RaisePropertyChanged(nameof(HasFailed));
            RaisePropertyChanged(nameof(HasNotFailed));
        }
    }
    /// <summary>
    /// True only for Verified or Failed; None and Verifying give false.
    /// </summary>
    public bool IsStatusVerifiedOrFailed
    {
        get
        {
            switch (_status)
            {
                case VerificationState.Verified:
                case VerificationState.Failed:
                    return true;
                default:
                    return false;
            }
        }
    }
    public bool IsStatusNotVerifiedOrFailed => !IsStatusVerifiedOrFailed;
    public bool IsVerifying => _status == VerificationState.Verifying;
    public bool HasFailed => Status == VerificationState.Failed;
    public bool HasNotFailed => !HasFailed;
    public string MissingText
    {
        get {return _missingText; }
        set { _missingText = value; RaisePropertyChanged(nameof(MissingText)); }
    }
    public string MissingLink
    {
        get { return _missingLink; }
        // Also notifies HasMissingLink, which the open command's can-execute check reads.
        private set
        { _missingLink = value; RaisePropertyChanged(nameof(MissingLink)); RaisePropertyChanged(nameof(HasMissingLink)); }
    }
    /// <summary>
    /// Null means no link; any other value enables the command.
    /// </summary>
    public bool HasMissingLink => _missingLink != null;
    private void Button_Click_Show_Available_Downloads()
    {
        // Checked again here so a direct call with no link starts no process.
        if(HasMissingLink)
        {
            Process.Start(MissingLink);
        }
    }
    private bool Button_CanClick_Show_Available_Downloads(object arg)
    {
        return HasMissingLink;
    }
    public FileVerificationViewModel(string title, string missingText, string missingLink, Func<bool> isUpdatingClient)
    {
        _title = title;
        _missingText = missingText;
        _missingLink = missingLink;
        _status = VerificationState.None;
        _getIsUserUdatingClient = isUpdatingClient;
        // The can-execute delegate is Button_CanClick_Show_Available_Downloads, so the command
        // stays disabled when the constructor receives a null link.
        _openMissingLinkCommand = new RelayCommand(
            _ => Button_Click_Show_Available_Downloads(),
            Button_CanClick_Show_Available_Downloads,
            null,
            Array.Empty<string>()
        );
    }
    public string DefaultBrowserName => LauncherApp.InstallPath;
    public ICommand OpenMissingLinkCommand
    {
        get { return _openMissingLinkCommand; }
        set { _openMissingLinkCommand = value; RaisePropertyChanged(nameof(OpenMissingLinkCommand)); }
    }
    public bool GetIsUpdatingClient()
    {
        // With no delegate supplied, the client is treated as not updating.
        if (_getIsUserUdatingClient == null)
        {
            return false;
        }
        return _getIsUserUdatingClient.Invoke();
    }
}
