using System.CodeDom.Compiler;
using System.Configuration;

namespace RagePluginHookLauncher.Properties
{
	[GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.2.0.0")]
	internal sealed class Settings : ApplicationSettingsBase
	{
		private static Settings _defaultInstance = (Settings)(object)SettingsBase.Synchronized(new Settings());

		public static Settings Default => _defaultInstance;

		public Settings()
		{
		}
	}
}
