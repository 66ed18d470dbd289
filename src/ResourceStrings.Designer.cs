using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
[DebuggerNonUserCode]
internal class ResourceStrings
{
	private static ResourceManager _resourceMan;

	private static CultureInfo _resourceCulture;

	internal ResourceStrings()
	{
	}

	[EditorBrowsable(EditorBrowsableState.Advanced)]
	internal static ResourceManager ResourceManager
	{
		get
		{
			if (_resourceMan == null)
			{
				_resourceMan = new ResourceManager(Module.ds<string>(3154540485u), typeof(ResourceStrings).Assembly);
			}
			return _resourceMan;
		}
	}

	[EditorBrowsable(EditorBrowsableState.Advanced)]
	internal static CultureInfo Culture
	{
		get
		{
			return _resourceCulture;
		}
		set
		{
			_resourceCulture = value;
		}
	}
}
