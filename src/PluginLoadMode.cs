/// <summary>
/// Which plugins the startup script loads. Unknown means no load directive has been read yet.
/// </summary>
public enum PluginLoadMode : int
{
    Unknown = 0,
    LoadNoPlugins = 1,
    LoadAllPlugins = 2,
    LoadSpecificPlugins = 3,
}
