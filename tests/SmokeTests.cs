using Mirror;
using Xunit;

public class SmokeTests : EngineTest
{
    [Fact]
    public void WorldSceneHostsItself()
    {
        LogIn("alice");
        Load("World");
        Until(() => NetworkClient.localPlayer);
        Assert.NotNull(WorldBuilder.getInstance.currentBiome);
    }
}
