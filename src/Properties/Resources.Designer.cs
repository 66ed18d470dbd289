using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Resources;

namespace Properties
{
	/// <summary>
	/// The strings of Resources.resx.
	/// </summary>
	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
	[DebuggerNonUserCode]
	internal class Resources
	{
		private static ResourceManager _resourceMan;

		internal static ResourceManager ResourceManager
		{
			get
			{
				if (_resourceMan == null)
				{
					_resourceMan = new ResourceManager("Launcher.Properties.Resources", typeof(Resources).Assembly);
				}
				return _resourceMan;
			}
		}

		internal static string DataLoadingWindow_CheckPleaseWait0 => ResourceManager.GetString("DataLoadingWindow_CheckPleaseWait0");

		internal static string DataLoadingWindow_Description0 => ResourceManager.GetString("DataLoadingWindow_Description0");

		internal static string DataLoadingWindow_Downloading0 => ResourceManager.GetString("DataLoadingWindow_Downloading0");

		internal static string DataLoadingWindow_ExceptionWhenLoadingTitle0 => ResourceManager.GetString("DataLoadingWindow_ExceptionWhenLoadingTitle0");

		internal static string DataLoadingWindow_FailedConnectToServerError => ResourceManager.GetString("DataLoadingWindow_FailedConnectToServerError");

		internal static string DataLoadingWindow_UpdaterUpdateAvailable0 => ResourceManager.GetString("DataLoadingWindow_UpdaterUpdateAvailable0");

		internal static string DataLoadingWindow_WindowTitle0 => ResourceManager.GetString("DataLoadingWindow_WindowTitle0");

		internal static string LoginWindowModel_AutomaticLogin => ResourceManager.GetString("LoginWindowModel_AutomaticLogin");

		internal static string LoginWindowModel_PleaseTypePassword => ResourceManager.GetString("LoginWindowModel_PleaseTypePassword");
	}
}
