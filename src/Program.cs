public partial class LauncherApp : System.Windows.Application
{
}
