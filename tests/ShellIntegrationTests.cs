using Xunit;

public class ShellIntegrationTests
{
    [Fact]
    public void WithoutTheStoreClientsInstallPathThePageCountIsZero()
    {
        Assert.Null(ShellIntegration.GetInstallPath());
        Assert.Equal(0, ShellIntegration.ReadPageCount());
    }

    [Fact]
    public void AConfigFileThatDoesNotExistYetStillHasAPathToBeSavedTo()
    {
        string path = ShellIntegration.BuildFilePath(424242);
        Assert.False(System.IO.File.Exists(path));
        Assert.NotNull(path);
    }
}
