/*
 * Runs host sessions in the World and Tavern scenes and checks spawning, map sync, chat, voice
 * relay, movement, health and the server-setup path. Join signs in, loads a scene and waits for
 * the local player. The instance Load overload registers one sceneLoaded handler per test that
 * builds the scene inside EngineLoop.BuildScene and then applies the current tweak to GameManager,
 * so a test can change components before their Awake. It runs two frames so that Start has also
 * run.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FrostweepGames.VoicePro.NetworkProviders.Mirror;
using Mirror;
using Mirror.SimpleWeb;
using PlayFab;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MultiplayerTests : EngineTest
{
    const string Avatar = "data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAAMAAAACCAYAAACddGYaAAAAEUlEQVR42mP4z8DwH4YZkDkAm34L9Q9fJiIAAAAASUVORK5CYII=";
    /// <summary>
    /// The handler reads this field each time it runs, so every Load call can swap in its own
    /// change while the handler stays registered only once.
    /// </summary>
    Action<GameObject> tweak;

    static Player Join(string scene)
    {
        LogIn("alice");
        Load(scene);
        Until(() => NetworkClient.localPlayer);
        return NetworkClient.localPlayer.GetComponent<Player>();
    }

    // Loads a scene as the host builds it, changed before its Awake, and runs its Start.
    void Load(string scene, Action<GameObject> change)
    {
        // A null tweak means this test instance has not registered the handler yet; once tweak is
        // set, later loads reuse the existing handler.
        if (tweak == null) SceneManager.sceneLoaded += (s, m) => EngineLoop.BuildScene(() => { Scenes.Build(s.name); tweak(EngineLoop.Find("GameManager")); });
        tweak = change;
        SceneManager.LoadScene(scene);
        EngineLoop.Frame();
        EngineLoop.Frame();
    }

    static void Chat(string text)
    {
        Find<TMP_InputField>("ChatInput").text = text;
        Find<Button>("ChatSend").onClick.Invoke();
    }

    static bool Logged(string line) => EngineLoop.Logs.Contains(line);

    [Fact]
    public void JoiningWorldSpawnsOnDryCellSendsMapAndShowsSavedAvatar()
    {
        StartWebServices();
        LogIn("alice");
        string id = null;
        var api = new GameObject().AddComponent<AvatarAPIHandler>();
        api.StartCoroutine(api.SaveAvatar("alice", Avatar, a => id = a.id));
        Until(() => id != null);
        // Stores the new avatar as SelectedAvatar so the player spawns wearing it; with null
        // callbacks the test does not wait for the update here.
        PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = new Dictionary<string, string> { ["SelectedAvatar"] = id } }, null, null);
        // AI off: AI textures arriving after the join would change the server's map from the one sent
        Load("World", gm => Find<Toggle>("AIEnable").isOn = false);
        byte[] map = null;
        Until(() => NetworkClient.isConnected);
        // The handler is registered only once connected; the received bytes are compressed, and
        // unzipping them must give the biome's current map JSON.
        NetworkClient.RegisterHandler<MapMessage>(m => map = m.mapArr);
        Until(() => map != null);
        Player p = NetworkClient.localPlayer.GetComponent<Player>();
        IBiome biome = WorldBuilder.getInstance.currentBiome;
        Assert.Equal(biome.GetMapJSON(), Utils.Unzip(map));
        // Dividing the position by TILE_SIZE gives the cell; the private waterGrid, read by
        // reflection under chunk key "0,0", must hold 0 there for a dry spawn.
        Vector3 cell = p.transform.position / ConstantVars.TILE_SIZE;
        var water = (Dictionary<string, List<List<int>>>)typeof(TilePlacement).GetField("waterGrid", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(biome);
        Assert.Equal(0, water["0,0"][Mathf.RoundToInt(cell.x)][Mathf.RoundToInt(cell.y)]);
        Assert.Equal("alice", Find<TMP_Text>("Username").text);
        Until(() => p.GetComponent<SpriteRenderer>().sprite.texture.width == 3);
        Assert.Equal(id, p.avatarId);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void JoiningTavernSpawnsAtSpawnPositionWithoutMap()
    {
        LogIn("bob");
        Load("Tavern");
        // Moving Spawn after the load still counts, because the player appears later; a Tavern
        // join sends no map message.
        EngineLoop.Find("Spawn").transform.position = new Vector3(3, 4, 0);
        bool map = false;
        Until(() => NetworkClient.isConnected);
        NetworkClient.RegisterHandler<MapMessage>(m => map = true);
        Until(() => NetworkClient.localPlayer);
        for (int i = 0; i < 5; i++) EngineLoop.Frame();
        Assert.Equal(new Vector3(3, 4, 0), NetworkClient.localPlayer.transform.position);
        Assert.Equal("bob", NetworkClient.localPlayer.GetComponent<Player>().displayName);
        Assert.False(map);
    }

    [Fact]
    public void HostKeepsItsLiveMapWhenTheMapArrives()
    {
        Join("World");
        var biome = (TilePlacement)WorldBuilder.getInstance.currentBiome;
        string sent = biome.GetMapJSON();
        // Editing the host's biome after the join must survive the frame in which the host's own
        // map message arrives.
        biome.SetTile(1, 0, 0, true);
        string edited = biome.GetMapJSON();
        EngineLoop.Frame();
        Assert.NotEqual(sent, edited);
        Assert.Equal(edited, biome.GetMapJSON());
    }

    [Fact]
    public void ChatShowsSenderNameStampedByServer()
    {
        Join("Tavern");
        Chat("hello");
        // The server puts the sender's display name in front of the text, and the input field is
        // cleared on send.
        Until(() => Find<TMP_Text>("ChatText").text == "alice: hello");
        Assert.Equal("", Find<TMP_InputField>("ChatInput").text);
    }

    [Fact]
    public void ChatFromConnectionWithoutPlayerIsNotRelayed()
    {
        // Loading without signing in connects a client that has no player, so its chat is dropped
        // and nothing is shown.
        Load("Tavern");
        Until(() => NetworkClient.isConnected);
        Chat("hi");
        for (int i = 0; i < 5; i++) EngineLoop.Frame();
        Assert.Null(NetworkClient.localPlayer);
        Assert.Equal("", Find<TMP_Text>("ChatText").text);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void TalkToggleShowsSpeaker()
    {
        Player p = Join("Tavern");
        GameObject speaker = EngineLoop.Find("Speaker");
        Find<Toggle>("Talk").isOn = true;
        // Talking shows the Speaker object and sets isTalking on the player; untalking hides it
        // again.
        Until(() => speaker.activeSelf && p.isTalking);
        Find<Toggle>("Talk").isOn = false;
        Until(() => !speaker.activeSelf);
    }

    [Fact]
    public void VoicePacketsAreRelayed()
    {
        Join("Tavern");
        byte[] got = null;
        NetworkClient.RegisterHandler<TransportVoiceMessage>(m => got = m.data);
        // The relay sends a voice packet's bytes back to this client unchanged.
        NetworkClient.Send(new TransportVoiceMessage { data = new byte[] { 1, 2 } });
        Until(() => got != null);
        Assert.Equal(new byte[] { 1, 2 }, got);
    }

    [Fact]
    public void PlayerMovesSprintsPetFollowsTakesDamageAndDies()
    {
        Player p = Join("World");
        var anim = p.GetComponent<Animator>();
        var rend = p.GetComponent<SpriteRenderer>();
        Animal pet = Find<Animal>("Pet(Clone)");
        float y = p.transform.position.y;
        EngineLoop.SetAxis("Vertical", 1);
        EngineLoop.Frame();
        // With the Vertical axis at 1, one frame moves the player by deltaTime, a speed of 1 unit
        // a second.
        Assert.Equal(y + Time.deltaTime, p.transform.position.y, 4);
        Assert.True(anim.GetBool("Moving"));
        Assert.Equal(1, anim.GetFloat("Speed"));
        Assert.Equal(1, anim.GetFloat("Horizontal")); // the code feeds y to "Horizontal"
        EngineLoop.HoldKey(KeyCode.LeftShift, true);
        for (int i = 0; i < 20; i++) EngineLoop.Frame();
        // The first frame moved by 1 deltaTime, so the 20 sprint frames add 50 more, a sprint
        // speed of 2.5 units a second.
        Assert.Equal(y + 51 * Time.deltaTime, p.transform.position.y, 4);
        EngineLoop.SetAxis("Vertical", 0);
        EngineLoop.Frame();
        Assert.False(anim.GetBool("Moving"));
        Until(() => !pet.GetComponent<Animator>().GetBool("Moving"));
        // The pet stops between 0.39 and 0.4 units from the player.
        Assert.InRange(Vector3.Distance(pet.transform.position, p.transform.position), 0.39f, 0.4f);
        int maxY = WorldBuilder.getInstance.currentBiome.getMaxY();
        // Sorting order is maxY minus the floored row; with maxY 50 and row 3 that gives 47, and
        // the pet's order is higher than the player's.
        Assert.Equal(maxY - Mathf.FloorToInt(p.transform.position.y / ConstantVars.TILE_SIZE), rend.sortingOrder);
        Assert.True(pet.GetComponent<SpriteRenderer>().sortingOrder > rend.sortingOrder);
        Assert.Equal("100/100", Find<Text>("HealthText").text);
        // Each K press takes 10 of 100 health, so the slider reads 0.9 after the first and ten
        // presses reach 0/100; after that, movement input no longer moves the player.
        for (int i = 0; i < 10; i++)
        {
            EngineLoop.PressKey(KeyCode.K);
            EngineLoop.Frame();
            if (i == 0) Assert.Equal(0.9f, Find<Slider>("HealthSlider").value, 4);
        }
        Assert.Equal("0/100", Find<Text>("HealthText").text);
        Vector3 dead = p.transform.position;
        EngineLoop.SetAxis("Horizontal", 1);
        EngineLoop.Frame();
        Assert.Equal(dead, p.transform.position);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void LeavingStopsClientAndServer()
    {
        Player p = Join("Tavern");
        Animal pet = Find<Animal>("Pet(Clone)");
        // DestroyClient stops the client and the server and removes both the player and the pet.
        GameManager.getInstance.DestroyClient();
        Until(() => !pet);
        Assert.False(NetworkClient.active || NetworkServer.active || p);
    }

    [Fact]
    public void NonHostStartsShowServerSetupOrJoinTheGameServer()
    {
        // With isTest off, World shows ServerSetup instead of hosting; Connect does nothing until
        // Url and Port are filled in, then hides the panel, sets the transport port and tries to
        // connect.
        Load("World", gm => gm.GetComponent<TestAssistant>().isTest = false);
        GameObject ui = EngineLoop.Find("ServerSetup");
        Button connect = Find<Button>("Connect");
        Assert.True(ui.activeSelf);
        connect.onClick.Invoke();
        Assert.True(ui.activeSelf);
        Find<TMP_InputField>("Url").text = "ws://127.0.0.1:9100/";
        Find<TMP_InputField>("Port").text = "9100";
        connect.onClick.Invoke();
        Assert.False(ui.activeSelf);
        Assert.Equal(9100, Find<SimpleWebTransport>("GameManager").port);
        Assert.True(Logged("Client failed to connect to ws://127.0.0.1:9100/: no server running"));
        // Tavern loaded the same way tries the default server address; after both loads exactly
        // one ArgumentReader exists.
        Load("Tavern", gm => gm.GetComponent<TestAssistant>().isTest = false);
        Assert.True(Logged("Client failed to connect to wss://multiplayer.game.example/: no server running"));
        Assert.False(NetworkServer.active || NetworkClient.active);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<ArgumentReader>());
    }

    [Fact]
    public void TestAssistantPortsPickTransportAndServerUrl()
    {
        // Builds a change that makes the scene a client with UI off and the ArgumentReader
        // disabled; a normal client connects on port, keeping wss, while a headless one connects
        // on gamePort without wss.
        Action<GameObject> client(bool headless) => gm =>
        {
            var t = gm.GetComponent<TestAssistant>();
            (t.editorIsHost, t.port, t.gamePort) = (false, 9001, 9002);
            if (headless) Scenes.Set(t, "clientType", ClientType.Headless);
            Scenes.Set(gm.GetComponent<GameManager>(), "useUI", false);
            gm.GetComponent<SimpleWebTransport>().clientUseWss = true;
            EngineLoop.Find("ArgumentReader").SetActive(false);
        };
        Load("Tavern", client(false));
        var transport = Find<SimpleWebTransport>("GameManager");
        Assert.Equal(9001, transport.port);
        Assert.True(transport.clientUseWss);
        Assert.True(Logged("Client failed to connect to ws://127.0.0.1:9001/: no server running"));
        Load("World", client(true));
        Assert.False(Find<SimpleWebTransport>("GameManager").clientUseWss);
        Assert.True(Logged("Client failed to connect to ws://127.0.0.1:9002/: no server running"));
        // With only editorIsHost off, the client connects on the ArgumentReader's port.
        Load("Tavern", gm => gm.GetComponent<TestAssistant>().editorIsHost = false);
        Assert.True(Logged($"Client failed to connect to ws://127.0.0.1:{ArgumentReader.getInstance.port}/: no server running"));
    }
}
