using Xunit;

public class ShellIntegrationTests
{
    [Fact]
    public void WithoutTheStoreClientsInstallPathThePageCountIsZero()
    {
        Assert.Null(ShellIntegration.GetInstallPath());
        Assert.Equal(0, ShellIntegration.ReadPageCount());
    }
}
