using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using WebStandIn;
using Xunit;

// The game keeps static singletons, so tests run one at a time, each on a fresh engine.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class EngineTest
{
    static WebServer web;
    static bool scenesHooked;

    protected EngineTest()
    {
        EngineLoop.Reset();
        EngineLoop.EchoLogs = false;
        EngineLoop.NoGraphics = false;
        UnityEngine.Random.InitState(1);
        scenesHooked = false;
        web?.Stop();
        web = null;
        Environment.SetEnvironmentVariable("WEB_STANDIN_URL", null);
        Environment.SetEnvironmentVariable("SERVER_PASSWORD", null);
    }

    /// <summary>Points the game's web services at a fresh, empty replacement; without it they are offline.</summary>
    protected static string StartWebServices()
    {
        web?.Stop();
        web = new WebServer().Start();
        Environment.SetEnvironmentVariable("WEB_STANDIN_URL", web.Url);
        return web.Url;
    }

    /// <summary>Loads a scene as the host builds it (one handler a test, as the host has) and runs its first frame.</summary>
    protected static void Load(string scene)
    {
        if (!scenesHooked) SceneManager.sceneLoaded += (s, mode) => Scenes.Build(s.name);
        scenesHooked = true;
        SceneManager.LoadScene(scene);
        EngineLoop.Frame();
    }

    /// <summary>Signs in to the sign-in stand-in, as the Login scene does before any other scene.</summary>
    protected static void LogIn(string user, string password = "pw")
    {
        bool done = false;
        PlayFab.PlayFabClientAPI.LoginWithPlayFab(new PlayFab.ClientModels.LoginWithPlayFabRequest { Username = user, Password = password }, r => done = true, e => done = true);
        Until(() => done);
    }

    protected static void Until(Func<bool> condition, int frames = 600) => Assert.True(EngineLoop.RunUntil(condition, frames));

    protected static T Find<T>(string name) where T : Component =>
        EngineLoop.Objects.Where(g => g.name == name).Select(g => g.GetComponent<T>()).First(c => c);
}
