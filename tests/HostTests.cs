using System.IO;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class HostTests : EngineTest
{
    static string Run(string[] args, string commands)
    {
        var output = new StringWriter();
        Program.Run(args, new StringReader(commands + "\nquit\n"), output, realTime: false);
        return output.ToString();
    }

    [Fact]
    public void HeadlessWorldServesABuiltForest()
    {
        EngineLoop.NoGraphics = true;
        Run(new[] { "-batchmode", "-nographics", "--scene", "World" }, "frames 10");
        Assert.True(NetworkServer.active);
        Assert.False(NetworkClient.active);
        Assert.NotNull(WorldBuilder.getInstance.currentBiome?.baseMap);
        Assert.Contains("Logged in", EngineLoop.Logs);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void WindowedLoginCreatorWorldSpawnsThePlayer()
    {
        StartWebServices();
        string output = Run(new string[0], "type Username alice\ntype Password secret\nclick LoginButton\nframes 5\nclick LoadWorld\nframes 20\nshow Player(Clone)");
        Assert.Equal("World", SceneManager.GetActiveScene().name);
        Assert.Contains("Player(Clone): active=True", output);
        Assert.Equal("alice", NetworkClient.localPlayer.GetComponent<Player>().displayName);
        Assert.Empty(EngineLoop.Exceptions);
    }
}
