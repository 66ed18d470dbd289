using System;

/// <summary>
/// The launcher's update source on one channel of its update server, the one that
/// FetchLatestVersion(int) asks: the version that the channel offers and the package that holds it.
/// </summary>
internal sealed class ResultCode
{
    private readonly string channelUri;

    internal ResultCode(string channel)
    {
        channelUri = "https://updates.example/launcher/" + channel + "/";
    }

    internal Uri VersionUri => new Uri(channelUri + "version.txt");

    internal Uri PackageUri => new Uri(channelUri + "launcher.pak");
}
