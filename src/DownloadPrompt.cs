/*
 * View model for a prompt telling the user that a dependency is needed, with commands to open its
 * download link, continue or quit the launcher. Create builds the window, binds a new instance as
 * its DataContext and fills in the name, link, extra text and continue flag. Opening the link
 * starts it as a process and then exits the launcher. Continue only closes this window, and Exit
 * ends the launcher without opening anything.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

public sealed class DownloadPrompt : DialogWindowBase
{
    public static DownloadPrompt Create(string dependencyName, string downloadLink, string extendedText = null, bool canContinue = false)
    {
        var window = new MainWindow3();
        var viewModel = new DownloadPrompt(window);
        window.DataContext = viewModel;

        viewModel.DependencyName = dependencyName;
        viewModel.DownloadLink = downloadLink;

        var str = Environment.NewLine;
        if (extendedText != null)
        {
            // A null extendedText leaves Text as the constructor set it; otherwise the extra text
            // follows two line breaks, so a blank line separates it.
            viewModel.Text = viewModel.Text + str + str + extendedText;
        }

        // ContinueCommand's CanExecute reads this property each time it is evaluated, so false
        // keeps Continue disabled.
        viewModel.CanContinue = canContinue;

        return viewModel;
    }

    public DownloadPrompt(Window window) : base(window)
    {
        this._Text = "" + Environment.NewLine + "";
        // The open-link command is enabled only while DownloadLink is non-null.
        this._OpenDownloadLinkCommand = new RelayCommand(parameter => this.OpenDownloadLink(), this.OpenDownloadLinkCommand_CanExecute, null, Array.Empty<string>());
        this.ContinueCommand = new RelayCommand(this.ContinueCommand_Execute, parameter => this.CanContinue, null, Array.Empty<string>());
        this._ExitCommand = new RelayCommand(parameter => LauncherApp.ExitLauncher());
    }
    /// <summary>
    /// The launcher exits right after starting the link, so the caller never regains control after
    /// this path.
    /// </summary>
    private void OpenDownloadLink()
    {
        // The link string is handed to Process.Start as is, so the system decides what opens it.
        Process.Start(this.DownloadLink);
        LauncherApp.ExitLauncher();
    }
    private void CloseView()
    {
        View.Close();
    }


    private bool OpenDownloadLinkCommand_CanExecute(object parameter)
    {
        return DownloadLink != null;
    }
    /// <summary>
    /// Continuing closes the view and leaves the launcher running, unlike the open-link and exit
    /// commands.
    /// </summary>
    private void ContinueCommand_Execute(object parameter)
    {
        CloseView();
    }

    private string _DependencyName;
    public string DependencyName
    {
        get { return this._DependencyName; }
        set
        {
            this._DependencyName = value;
            this.RaisePropertyChanged(nameof(DependencyName));
        }
    }

    private string _DownloadLink;
    public string DownloadLink
    {
        get { return this._DownloadLink; }
        set
        {
            this._DownloadLink = value;
            this.RaisePropertyChanged(nameof(DownloadLink));
            // HasDownloadLink is computed from DownloadLink, so its notification must be raised
            // here as well for bindings on it to refresh.
            this.RaisePropertyChanged(nameof(HasDownloadLink));
        }
    }
    /// <summary>
    /// Bindings can use this to show or hide link controls without converting null themselves.
    /// </summary>
    public bool HasDownloadLink => this.DownloadLink != null;

    private bool _CanContinue;
    public bool CanContinue
    {
        get { return this._CanContinue; }
        set
        {
            _CanContinue = value;
            RaisePropertyChanged(nameof(CanContinue));
        }
    }

    private string _Text;
    public string Text
    {
        get { return _Text; }
        set
        {
            this._Text = value;
            RaisePropertyChanged(nameof(Text));
        }
    }

    private ICommand _OpenDownloadLinkCommand;
    public ICommand OpenDownloadLinkCommand
    {
        get { return _OpenDownloadLinkCommand; }
        set
        {
            this._OpenDownloadLinkCommand = value;
            this.RaisePropertyChanged(nameof(OpenDownloadLinkCommand));
        }
    }

    private ICommand _ExitCommand;
    public ICommand ExitCommand
    {
        get { return _ExitCommand; }
        set
        {
            this._ExitCommand = value;
            this.RaisePropertyChanged(nameof(ExitCommand));
        }
    }

    private ICommand _ContinueCommand;
    public ICommand ContinueCommand
    {
        get { return _ContinueCommand; }
        set
        {
            this._ContinueCommand = value;
            this.RaisePropertyChanged(nameof(ContinueCommand));
        }
    }
}
