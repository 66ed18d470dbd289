/// <summary>
/// Declares abstract, read-only product details, such as names, version numbers, branding, sizes
/// and the update channel, that subclasses must supply; only the assembly version has a default,
/// taken from LauncherApp.ConfiguredVersion, and subclasses may override it.
/// </summary>
internal abstract class ProductInfoBase
{
	public abstract string Name { get; }

	public abstract int MajorVersion { get; }

	public abstract int MinorVersion { get; }

	public abstract string Company { get; }

	public abstract string Product { get; }

	public abstract string Copyright { get; }

	public abstract System.Drawing.Color BrandColor { get; }

	public abstract int[] Sizes { get; }

	public abstract string InternalDRMName { get; }

	/// <summary>
	/// The channel that the launcher's own updates come from.
	/// </summary>
	public abstract string UpdateChannel { get; }

	internal virtual System.Version GetAssemblyVersion()
	{
		return LauncherApp.ConfiguredVersion;
	}
}
