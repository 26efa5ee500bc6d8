/*
 * Exercises the avatar and sprite web calls end to end against services started for each test.
 * Each test gets a new Api and AIDB component on one GameObject. Wait turns a callback-style call
 * into a blocking one, and Run first starts an Api coroutine on the component. The tests cover
 * round trips, listing by owner, deletion, the useCors switch and sprite collection filtering.
 * They also check that unknown ids and an unreachable server come back as null or false, with
 * logged errors and no exceptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;
using Api = AvatarAPIHandler;

public class WebTests : EngineTest
{
    /// <summary>
    /// Both components live on the GameObject made in the constructor, and xUnit builds a new
    /// instance, and so a new pair, for every test.
    /// </summary>
    readonly Api api;
    readonly AIDB db;

    public WebTests()
    {
        // Started before any call is made, so every request below has a server to answer it.
        StartWebServices();
        var go = new GameObject("Web");
        api = go.AddComponent<Api>();
        db = go.AddComponent<AIDB>();
    }

    // Starts a call whose answer comes to a callback and waits for it.
    static T Wait<T>(Action<Action<T>> call)
    {
        // got stays default(T) unless the callback runs, so a failing call can still hand back
        // null or false.
        T got = default;
        bool done = false;
        call(r => { got = r; done = true; });
        // The result is read only after the callback has set done.
        Until(() => done);
        return got;
    }

    /// <summary>
    /// Api methods return coroutines that take the callback, and they only run once started on the
    /// component; Wait then blocks until the callback fires.
    /// </summary>
    T Run<T>(Func<Action<T>, IEnumerator> call) => Wait<T>(cb => api.StartCoroutine(call(cb)));
    /// <summary>
    /// Dereferences the result, so a null response would throw here; tests that expect a failed
    /// save call Run directly instead.
    /// </summary>
    string Save(string owner, string data) => Run<Api.AvatarId>(cb => api.SaveAvatar(owner, data, cb)).id;
    /// <summary>
    /// The null-conditional keeps a failed request as null rather than an empty list, which
    /// ServerDownGivesNull relies on.
    /// </summary>
    List<string> IdsOf(string owner) => Run<List<Api.AvatarId>>(cb => api.GetAvatarIdsOf(owner, cb))?.Select(x => x.id).ToList();

    [Fact]
    public void SavedAvatarComesBack()
    {
        string id = Save("web-a", "data:one");
        var got = Run<Api.AvatarData>(cb => api.GetAvatarData(id, cb));
        Assert.Equal(id, got.id);
        Assert.Equal("data:one", got.data);
    }

    [Fact]
    public void AvatarIdsOfAnOwnerAreOnlyTheirs()
    {
        string a = Save("web-b", "x"), b = Save("web-b", "y"), c = Save("web-c", "z");
        // The owner filter returns exactly the two web-b ids, in save order, and leaves out
        // web-c's.
        Assert.Equal(new[] { a, b }, IdsOf("web-b"));
        // GetAvatarIds answers with raw JSON text rather than a parsed list, so it is deserialized
        // here.
        var all = JsonConvert.DeserializeObject<List<Api.AvatarId>>(Run<string>(cb => api.GetAvatarIds(cb))).Select(x => x.id);
        // The full list may hold avatars saved by other tests, so the check only requires it to
        // contain the three new ids.
        Assert.Subset(all.ToHashSet(), new HashSet<string> { a, b, c });
    }

    [Fact]
    public void DeletedAvatarIsGone()
    {
        string id = Save("web-d", "x");
        Assert.True(Run<bool>(cb => api.DeleteAvatar(id, cb)));
        Assert.Null(Run<Api.AvatarData>(cb => api.GetAvatarData(id, cb)));
        // A second delete of the same id reports false instead of true.
        Assert.False(Run<bool>(cb => api.DeleteAvatar(id, cb)));
        Assert.Empty(IdsOf("web-d"));
    }

    [Fact]
    public void CorsProxyReachesTheStore()
    {
        // Scenes.Set switches the component's useCors field. The read after switching it back off
        // shows that the proxy wrote to the same store.
        Scenes.Set(api, "useCors", true);
        string id = Save("web-e", "data:cors");
        Assert.Equal("data:cors", Run<Api.AvatarData>(cb => api.GetAvatarData(id, cb)).data);
        Assert.Equal(new[] { id }, IdsOf("web-e"));
        Scenes.Set(api, "useCors", false);
        Assert.Equal("data:cors", Run<Api.AvatarData>(cb => api.GetAvatarData(id, cb)).data);
    }

    [Fact]
    public void SavedSpriteComesBack()
    {
        // The int after the data is saved as isInCollection, followed by width and height, as the
        // tuple check below shows.
        string id = Wait<SpriteId>(cb => db.SaveSprite("web-s", "data:sprite", 1, 16, 32, cb)).id;
        var got = Wait<SpriteData>(cb => db.GetSpriteData(id, cb));
        Assert.Equal((id, "data:sprite", 1, 16, 32), (got.id, got.data, got.isInCollection, got.width, got.height));
    }

    [Fact]
    public void SpriteIdsListOnlyTheCollection()
    {
        string kept = Wait<SpriteId>(cb => db.SaveSprite("web-s", "in", 1, 1, 1, cb)).id;
        // isInCollection 0 keeps this sprite out of the listing.
        string loose = Wait<SpriteId>(cb => db.SaveSprite("web-s", "out", 0, 1, 1, cb)).id;
        // GetSpriteIDs already has the callback shape Wait expects, so the method group is passed
        // in directly.
        var ids = Wait<List<SpriteId>>(db.GetSpriteIDs).Select(x => x.id).ToList();
        Assert.Contains(kept, ids);
        Assert.DoesNotContain(loose, ids);
    }

    [Fact]
    public void UnknownIdsGiveNull()
    {
        Assert.Null(Run<Api.AvatarData>(cb => api.GetAvatarData("none", cb)));
        Assert.Null(Wait<SpriteData>(cb => db.GetSpriteData("none", cb)));
        Assert.Empty(IdsOf("nobody"));
        // An unknown id shows up as a logged 404 error rather than a thrown exception.
        Assert.Contains(EngineLoop.Logs, l => l.StartsWith("Error: ") && l.Contains("404"));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void ServerDownGivesNull()
    {
        // Binding to port 0 lets the OS pick a free port, and stopping the listener leaves that
        // port closed, so requests to it are refused.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // Points the web calls at the closed port through this environment variable.
        Environment.SetEnvironmentVariable("WEB_STANDIN_URL", "http://127.0.0.1:" + port);
        Assert.Null(Run<Api.AvatarId>(cb => api.SaveAvatar("web-f", "x", cb)));
        Assert.Null(Run<Api.AvatarData>(cb => api.GetAvatarData("1", cb)));
        Assert.False(Run<bool>(cb => api.DeleteAvatar("1", cb)));
        Assert.Null(Run<string>(cb => api.GetAvatarIds(cb)));
        Assert.Null(IdsOf("web-f"));
        Assert.Null(Wait<SpriteId>(cb => db.SaveSprite("web-f", "x", 1, 1, 1, cb)));
        Assert.Null(Wait<SpriteData>(cb => db.GetSpriteData("1", cb)));
        Assert.Null(Wait<List<SpriteId>>(db.GetSpriteIDs));
        // One Error line for each of the eight failed calls above.
        Assert.Equal(8, EngineLoop.Logs.Count(l => l.StartsWith("Error: ")));
        Assert.Empty(EngineLoop.Exceptions);
    }
}
