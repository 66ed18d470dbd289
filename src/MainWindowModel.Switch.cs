/// <summary>
/// Holds one selectable launch option for binding: the switch argument text, a title and a
/// description to display, whether it is a Steam launch option, and whether the user has checked
/// it. Each settable property raises PropertyChanged under its own name when it is assigned.
/// IsNotSteamLaunchOption is computed from IsSteamLaunchOption and raises no notification of its
/// own, so a binding to it does not refresh when IsSteamLaunchOption changes.
/// </summary>
public class LaunchOptionItem : ObservableBase
{
    private string switchArgName;

    private string title;

    private string description;

    private bool isSteamLaunchOption;

    private bool isChecked;

    public LaunchOptionItem(string switchArgName, string title, string description, bool isSteamLaunchOption = false, bool isChecked = false)
    {
        this.switchArgName = switchArgName;
        this.title = title;
        this.description = description;
        this.isSteamLaunchOption = isSteamLaunchOption;
        this.isChecked = isChecked;
    }

    public string Switch
    {
        get => this.switchArgName;

        set
        {
            this.switchArgName = value;
            this.RaisePropertyChanged("Switch");
        }
    }

    public string Title
    {
        get => this.title;

        set
        {
            this.title = value;
            this.RaisePropertyChanged("Title");
        }
    }

    public string Description
    {
        get => this.description;

        set
        {
            this.description = value;
            this.RaisePropertyChanged("Description");
        }
    }

    public bool IsSteamLaunchOption
    {
        get => this.isSteamLaunchOption;

        set
        {
            this.isSteamLaunchOption = value;
            this.RaisePropertyChanged("IsSteamLaunchOption");
        }
    }

    public bool IsNotSteamLaunchOption => !this.IsSteamLaunchOption;

    public bool IsChecked
    {
        get => this.isChecked;

        set
        {
            this.isChecked = value;
            this.RaisePropertyChanged("IsChecked");
        }
    }
}
