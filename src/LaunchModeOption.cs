public enum LaunchModeOption : int
{
    Automatic = 0,
}
