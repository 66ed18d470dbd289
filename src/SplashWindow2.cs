/*
 * Splash window that starts hidden and offset, can be dragged by its drag area, and plays an
 * embedded sound when its slide animation starts. The sound is skipped when an INI file in the
 * working directory yields true for its setting or fails to parse; if the file is missing, the
 * sound plays.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Media;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

public partial class SplashWindow2 : Window
{
	public SplashWindow2()
	{
		InitializeComponent();
		// Starts fully transparent and 1000 units to the left, so whatever reveals the window must
		// change both values.
		SetOpacity(RootGrid, 0.0);
		SetTranslateX(SlideTransform, -1000.0);
	}

	private void DragArea_PreviewMouseDown(object sender, MouseButtonEventArgs e)
	{
		// DragMove throws InvalidOperationException unless the left button is down, so this check
		// guards the call.
		if (GetLeftButtonState(e) == MouseButtonState.Pressed)
		{
			DragWindow(this);
		}
	}

	private void SlideAnimation_CurrentStateInvalidated(object sender, EventArgs e)
	{
		// The clock also raises this event when it stops or fills, so only the change into Active,
		// at the start of the slide, leads on to the sound.
		if (GetClockState((AnimationClock)sender) != ClockState.Active)
		{
			return;
		}
		bool flag = false;
		// The path is resolved against the working directory, not the executable's folder, so a
		// launch from elsewhere finds no file and the sound plays.
		string text = CombinePath(GetCurrentDirectory(), Module.dp<string>(2812975827u));
		if (FileExists(text))
		{
			IniFile iniFile = new IniFile(text);
			// Convert.ToBoolean accepts only "True" or "False" in any case; for any other text the
			// sound is skipped.
			try
			{
				flag = ToBool(iniFile.ReadValue(Module.ds<string>(2385461604u), Module.dp<string>(260852069u), Module.ds<string>(2649994140u)));
			}
			catch (FormatException)
			{
				flag = true;
			}
		}
		if (flag)
		{
			return;
		}
		// The sound is read from the assembly that holds LauncherApp; the using block disposes the
		// stream, and the player is disposed right after Play is called.
		using (Stream stream = GetResourceStream(GetAssembly(GetTypeFromHandle(typeof(LauncherApp).TypeHandle)), Module.ds<string>(3791827978u)))
		{
			SoundPlayer component = CreateSoundPlayer(stream);
			PlaySound(component);
			DisposeComponent(component);
		}
	}

	internal static void SetOpacity(UIElement element, double value)
	{
		element.Opacity = value;
	}

	internal static void SetTranslateX(TranslateTransform transform, double value)
	{
		transform.X = value;
	}

	internal static ClockState GetClockState(Clock clock)
	{
		return clock.CurrentState;
	}

	internal static string GetCurrentDirectory()
	{
		return Environment.CurrentDirectory;
	}

	internal static string CombinePath(string path1, string path2)
	{
		return Path.Combine(path1, path2);
	}

	internal static bool FileExists(string path)
	{
		return File.Exists(path);
	}

	internal static bool ToBool(string value)
	{
		return Convert.ToBoolean(value);
	}

	internal static Type GetTypeFromHandle(RuntimeTypeHandle handle)
	{
		return Type.GetTypeFromHandle(handle);
	}

	internal static Assembly GetAssembly(Type type)
	{
		return type.Assembly;
	}

	internal static Stream GetResourceStream(Assembly assembly, string name)
	{
		return assembly.GetManifestResourceStream(name);
	}

	internal static SoundPlayer CreateSoundPlayer(Stream stream)
	{
		return new SoundPlayer(stream);
	}

	internal static void PlaySound(SoundPlayer player)
	{
		player.Play();
	}

	internal static void DisposeComponent(Component component)
	{
		component.Dispose();
	}

	internal static MouseButtonState GetLeftButtonState(MouseEventArgs e)
	{
		return e.LeftButton;
	}

	internal static void DragWindow(Window window)
	{
		window.DragMove();
	}
}
