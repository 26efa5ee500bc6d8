/*
 * Runs the game through Program.Run with command-line arguments and a scripted list of text
 * commands, then checks the scene, network and logged state afterwards. The scripts use commands
 * that step frames, print an object's state, type into fields, click buttons and send a string to
 * a method on a named object.
 */
using System.IO;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class HostTests : EngineTest
{
    /// <summary>
    /// Run appends a final quit so each script ends, and returns everything that Program.Run wrote
    /// to the writer.
    /// </summary>
    static string Run(string[] args, string commands)
    {
        var output = new StringWriter();
        Program.Run(args, new StringReader(commands + "\nquit\n"), output, realTime: false);
        return output.ToString();
    }

    [Fact]
    public void HeadlessWorldServesAForestWithAiTextures()
    {
        StartWebServices();
        EngineLoop.NoGraphics = true;
        // the server account's password comes from the setting
        System.Environment.SetEnvironmentVariable("SERVER_PASSWORD", "s3cret");
        LogIn("server-user", "s3cret");
        // Each "show" line prints an object's state; the tile counts listed for Layer 0 must equal
        // the numbers of code 2 and code 3 cells in the saved grid.
        string output = Run(new[] { "-batchmode", "-nographics", "--scene", "World" }, "frames 10\nshow Layer 0\nshow Tree 1(Clone)");
        // A batch run without graphics hosts a server only and starts no client.
        Assert.True(NetworkServer.active);
        Assert.False(NetworkClient.active);
        int[,] grid = ((TilePlacement)WorldBuilder.getInstance.currentBiome).SaveBiome().tileGrid;
        Assert.Contains(" dirt:" + grid.Cast<int>().Count(c => c == 2), output);
        Assert.Contains(" water collider:" + grid.Cast<int>().Count(c => c == 3), output);
        Assert.Contains("Tree 1(Clone): active=True sprite=", output);
        Assert.Contains("Logged in", EngineLoop.Logs);
        // the tree pool's textures come from the AI model, as the AI panel starts on
        Until(() => EngineLoop.Find("Tree 1(Clone)").GetComponent<SpriteRenderer>().sprite.texture.width != 16);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void WebPageGoogleTokenLogsIn()
    {
        StartWebServices();
        // The send command passes the token to LoginManager.ReceiveGoogleAuthToken, and that login
        // ends in the Creator scene.
        Run(new string[0], "send LoginManager ReceiveGoogleAuthToken tok-1\nframes 5");
        Assert.Equal("Creator", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void HudDrawsTheFrameRateAndTheSpinnerTurns()
    {
        string output = Run(new[] { "--scene", "Tavern" }, "frames 20\nshow FPS");
        // The label shows 60 or a value just under it.
        Assert.Matches("FPS: active=True label=\"FPS: (60|59\\.9+\\d*)\"", output);
        Transform spinner = new GameObject("Spinner", typeof(RectTransform)).AddComponent<LoadingSpinner>().transform;
        EngineLoop.Frame();
        float before = spinner.angle;
        EngineLoop.Frame();
        // Over one frame the spinner turns between 5.5 and 6.5 degrees (330/60 and 390/60), about
        // a full turn per 60 frames.
        Assert.InRange(spinner.angle - before, 330f / 60, 390f / 60);
    }

    [Fact]
    public void WindowedLoginCreatorWorldSpawnsThePlayer()
    {
        StartWebServices();
        // Types both credentials, logs in, then loads the world from Creator; the spawned player's
        // display name is the typed user name.
        string output = Run(new string[0], "type Username alice\ntype Password secret\nclick LoginButton\nframes 5\nclick LoadWorld\nframes 20\nshow Player(Clone)");
        Assert.Equal("World", SceneManager.GetActiveScene().name);
        Assert.Contains("Player(Clone): active=True", output);
        Assert.Equal("alice", NetworkClient.localPlayer.GetComponent<Player>().displayName);
        Assert.Empty(EngineLoop.Exceptions);
    }
}
