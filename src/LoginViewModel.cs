/*
 * Backs a modal login dialog. The window binds to the username, the auto-login flag and two
 * commands, but the three password boxes are passed to the accept command as a parameter array
 * instead of being bound. Accepting copies the boxes' text into private fields, marks the dialog
 * accepted and closes the view. Cancelling only clears the flag and closes. Once the dialog has
 * closed, the caller reads Accepted and then each password property, and each of those hands out
 * its value only once.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

public sealed class LoginViewModel : DialogWindowBase
{
    private string username;

    private string password;

    private string newPassword;

    private string newPassword2;

    private bool autoLogin;

    private bool accepted;

    private ICommand acceptCommand;

    private ICommand cancelCommand;

    public LoginViewModel(Window window)
        : base(window)
    {
        this.accepted = false;
        this.acceptCommand = new RelayCommand(this.AcceptProcedure);
        this.cancelCommand = new RelayCommand(this.CancelProcedure);
    }

    public string Username
    {
        get => this.username;

        set
        {
            this.username = value;
            this.RaisePropertyChanged("Username");
        }
    }

    /// <summary>
    /// Reading returns the stored value and clears the field, so a second read gets null.
    /// NewPassword and NewPassword2 follow the same read-once rule.
    /// </summary>
    public string Password
    {
        get
        {
            var result = this.password;
            this.password = null;
            return result;
        }

        private set
        {
            this.password = value;
            this.RaisePropertyChanged("Password");
        }
    }

    public string NewPassword
    {
        get
        {
            var result = this.newPassword;
            this.newPassword = null;
            return result;
        }

        private set
        {
            this.newPassword = value;
            this.RaisePropertyChanged("NewPassword");
        }
    }

    public string NewPassword2
    {
        get
        {
            var result = this.newPassword2;
            this.newPassword2 = null;
            return result;
        }

        private set
        {
            this.newPassword2 = value;
            this.RaisePropertyChanged("NewPassword2");
        }
    }

    public bool AutoLogin
    {
        get => this.autoLogin;

        set
        {
            this.autoLogin = value;
            this.RaisePropertyChanged("AutoLogin");
        }
    }

    public bool Accepted
    {
        get => this.accepted;

        private set
        {
            this.accepted = value;
            this.RaisePropertyChanged("Accepted");
        }
    }

    public ICommand AcceptCommand
    {
        get => this.acceptCommand;

        private set
        {
            this.acceptCommand = value;
            this.RaisePropertyChanged("AcceptCommand");
        }
    }

    public ICommand CancelCommand
    {
        get => this.cancelCommand;

        private set
        {
            this.cancelCommand = value;
            this.RaisePropertyChanged("CancelCommand");
        }
    }

    private void AcceptProcedure(object passwordStackPanelObject)
    {
        // When auto-login is on, the user must confirm it. Declining turns the option off and
        // returns without closing, so the dialog stays open.
        if (this.AutoLogin
            && !DialogHelper.ShowConfirmation(Properties.Resources.LoginWindowModel_AutomaticLogin, Properties.Resources.LoginWindowModel_PleaseTypePassword, MessageBoxButton.OKCancel, MessageBoxImage.Hand, 3, true))
        {
            this.AutoLogin = false;
            return;
        }

        // The parameter must be an object array whose first three items are PasswordBox controls,
        // taken in order as password, new password and repeated new password. Anything else fails
        // the cast or the indexing.
        var item = ((object[])passwordStackPanelObject).Cast<PasswordBox>().ToArray();
        var passBox = item[0];
        var passBox2 = item[1];
        var passBox3 = item[2];

        // The fields are written directly, so no PropertyChanged is raised for these values or for
        // Accepted.
        this.password = passBox.Password;
        this.newPassword = passBox2.Password;
        this.newPassword2 = passBox3.Password;
        this.accepted = true;

        this.View.Close();
    }

    private void CancelProcedure(object obj)
    {
        this.accepted = false;
        this.View.Close();
    }
}
