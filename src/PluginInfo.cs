using System.IO;

/// <summary>
/// One plugin file listed in the launch options, checked when the startup script loads it.
/// </summary>
public sealed class PluginInfo : ObservableBase
{
    private bool isChecked;

    public PluginInfo(MainWindowViewModel owner, string name, string version, string description, string filePath)
    {
        Name = name;
        Version = version;
        Description = description;
        PluginFileName = Path.GetFileName(filePath);
    }

    public string Name { get; }

    public string Version { get; }

    public string Description { get; }

    public string PluginFileName { get; }

    public bool IsChecked
    {
        get { return isChecked; }
        set
        {
            isChecked = value;
            RaisePropertyChanged(nameof(IsChecked));
        }
    }
}
