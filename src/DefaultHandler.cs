using System;
using System.Diagnostics;
using System.IO;

/// <summary>
/// The one product the launcher serves: the game in the working folder. Company and Product are
/// the files of the game's executable and of its launcher, which that folder must hold.
/// </summary>
internal sealed class DefaultHandler : ProductInfoBase
{
    public override string Name => "Grand Theft Auto V";

    public override int MajorVersion => GetAssemblyVersion().Major;

    public override int MinorVersion => GetAssemblyVersion().Minor;

    public override string Company => "GTA5.exe";

    public override string Product => "PlayGTAV.exe";

    public override string Copyright => FileVersionInfo.GetVersionInfo(Path.Combine(Environment.CurrentDirectory, Company)).LegalCopyright;

    public override System.Drawing.Color BrandColor => System.Drawing.Color.Empty;

    public override int[] Sizes => Array.Empty<int>();

    /// <summary>
    /// The store edition, as the views name it.
    /// </summary>
    public override string InternalDRMName => LauncherApp.IsHostAllowed ? "Steam" : "Epic";

    public override string UpdateChannel => "live";
}
