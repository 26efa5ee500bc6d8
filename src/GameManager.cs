/*
 * Acts as the game's Mirror network manager. At startup it runs as a headless server, as a browser
 * client that waits for a URL and port, or as a client that connects straight away. When a client
 * connects, it fetches the PlayFab account and asks the server for a character. The server spawns
 * that player and, in game-server scenes, also sends it the current biome map as compressed JSON,
 * which a pure client loads into its WorldBuilder. Message handlers are registered when the server
 * or client starts and are unregistered again when it stops.
 */
using Mirror;
using Mirror.SimpleWeb;
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameManager : NetworkManager
{
    /// <summary>
    /// Awake sets this to the most recent instance, and other scripts such as LevelSelector use it
    /// to reach DestroyClient.
    /// </summary>
    public static GameManager getInstance;
    /// <summary>
    /// This is the default port. Start overwrites it from test settings and then from
    /// ArgumentReader, and only then appends it to local_server_url.
    /// </summary>
    ushort port = 8080;

    string local_server_url = "ws://127.0.0.1";
    string server_url = "wss://multiplayer.game.example/";

    /// <summary>
    /// testLocal makes the plain client path use local_server_url, and testAsHost suppresses the
    /// connect UI.
    /// </summary>
    bool testLocal = false;
    bool testAsHost = false;

    [SerializeField] string serverUsername = "server-user";
    [SerializeField] string serverPassword = Environment.GetEnvironmentVariable("SERVER_PASSWORD");
    [SerializeField] GameObject prefab;
    [SerializeField] Transform[] spawnPositions;
    [SerializeField] SimpleWebTransport wbTransport;
    
    // for server setup
    [SerializeField] GameObject ui;
    [SerializeField] Button connectButton;
    [SerializeField] TMP_InputField urlInput;
    [SerializeField] TMP_InputField portInput;
    [SerializeField] bool useUI = true;

    private void Awake()
    {
        getInstance = this;
    }

    /// <summary>
    /// A Null graphics device means nothing is rendered, and Start uses that to choose the server
    /// path.
    /// </summary>
    public bool IsHeadless => SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null;

    /// <summary>
    /// Game-server mode depends only on the active scene's name. It decides the port choice, world
    /// generation, spawn position and map syncing.
    /// </summary>
    public bool IsGameServer => SceneManager.GetActiveScene().name == "EmptyWorld" || SceneManager.GetActiveScene().name == "World";

    public override void Start()
    {
        //for testing
        if (TestAssistant.getInstance && TestAssistant.getInstance.isTest)
        {
            ClientType type = TestAssistant.getInstance.getClientType;

            // Headless test clients connect over plain ws instead of wss.
            if (type == ClientType.Headless) wbTransport.clientUseWss = false; 

            wbTransport.port = TestAssistant.getInstance.port;
            // The transport port always takes the test port, while the local port field takes
            // gamePort in game-server scenes.
            port = IsGameServer ? TestAssistant.getInstance.gamePort : TestAssistant.getInstance.port;

            testLocal = true;

            if(type == ClientType.Editor && TestAssistant.getInstance.editorIsHost)
                testAsHost = true;
        }

        // This runs after the test block, so a command-line port overrides any test port.
        if (ArgumentReader.getInstance)
            port = ArgumentReader.getInstance.port;

        local_server_url += $":{port.ToString()}/";

        // if not headless, show browser the UI
        if(!IsHeadless && !testAsHost && IsGameServer && useUI && ui)
        {
            ui.SetActive(true);

            connectButton.onClick.AddListener(() =>
            {
                var url = urlInput.text;
                var port = portInput.text;

                // The fields are cleared before validation, so a rejected entry has to be typed
                // again.
                urlInput.text = portInput.text = "";

                // An empty field, a port outside 0–65535 such as "70000", or a relative URL makes
                // the click do nothing.
                if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(port) || !ushort.TryParse(port, out ushort s_port) || !Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
                    return;

                wbTransport.port = s_port;
                StartClient(uri);
                ui.SetActive(false);
            });
        }
        else if(IsHeadless)
        {
            // The server login is asynchronous, and StartServer below runs without waiting for it;
            // only the outcome is logged.
            if (IsGameServer)
            {
                LoginWithPlayFabRequest request = new LoginWithPlayFabRequest()
                {
                    Username = serverUsername,
                    Password = serverPassword,
                };

                PlayFabClientAPI.LoginWithPlayFab(request,
                result => {
                    Debug.Log("Logged in");
                },
                error => {
                    Debug.Log("Error on login");
                }
                );
            }

            Debug.Log($"launching server on port: {wbTransport.port.ToString()} uri: {wbTransport.ServerUri()}");
            StartServer();
        }
        else
        {
            StartClient(new Uri(testLocal ? local_server_url : server_url));
        }
    }

    #region Server

    // Run on Server
    public override void OnStartServer()
    {
        base.OnStartServer();
        // Each registration here has a matching unregistration in OnStopServer.
        NetworkServer.RegisterHandler<CreateCharacterMessage>(OnCreateCharacter);
        NetworkServer.RegisterHandler<ChatMessage>(OnChatMessage);
        NetworkServer.RegisterHandler<TalkMessage>(OnTalkMessage);
        NetworkServer.RegisterHandler<FrostweepGames.VoicePro.NetworkProviders.Mirror.TransportVoiceMessage>(OnTransportVoiceMessage);

        if (IsGameServer)
        {
            // World generation waits in a coroutine because WorldBuilder may not exist yet when
            // the server starts.
            StartCoroutine(buildServer());
        }
    }

    System.Collections.IEnumerator buildServer()
    {
        // Polls once per frame and logs on every frame until WorldBuilder.getInstance is set.
        while (!WorldBuilder.getInstance)
        {
            Debug.Log($"World builder is null");
            yield return null;
        }
        
        WorldBuilder.getInstance.generateForest();
    }
    
    public override void OnStopServer()
    {
        base.OnStopServer();
        NetworkServer.UnregisterHandler<CreateCharacterMessage>();
        NetworkServer.UnregisterHandler<ChatMessage>();
        NetworkServer.UnregisterHandler<TalkMessage>();
        NetworkServer.UnregisterHandler<FrostweepGames.VoicePro.NetworkProviders.Mirror.TransportVoiceMessage>();
    }

    #endregion

    public override void OnStopClient()
    {
        base.OnStopClient();
        // These undo the registrations made in OnClientConnect, so the next connect can register
        // them again.
        NetworkClient.UnregisterHandler<ChatMessage>();
        NetworkClient.UnregisterHandler<MapMessage>();
        NetworkClient.UnregisterHandler<TalkMessage>();
    }

    // Run on Server
    public void OnChatMessage(NetworkConnectionToClient conn, ChatMessage msg)
    {
        // Messages from connections that have no spawned player are dropped. The sender's name is
        // always replaced with the server-side displayName.
        if (conn.identity)
        {
            msg.userName = conn.identity.GetComponent<Player>().displayName;
            NetworkServer.SendToAll(msg);
        }
    }

    // Run on Server
    public void OnTalkMessage(NetworkConnectionToClient conn, TalkMessage msg)
    {
        if (conn.identity)
        {
            // The message gets the sender's Player attached before it is broadcast to everyone.
            msg.player = conn.identity.GetComponent<Player>();
            NetworkServer.SendToAll(msg);
        }
    }

    void OnTransportVoiceMessage(NetworkConnection connection, FrostweepGames.VoicePro.NetworkProviders.Mirror.TransportVoiceMessage message)
    {
        // Voice data is relayed to every ready client without checking the sender's identity.
        NetworkServer.SendToReady(message);
    }

    public override void OnServerConnect(NetworkConnectionToClient conn)
    {
        base.OnServerConnect(conn);
        Debug.Log($"new client connected: {conn.address}");
    }

    void OnServerActive()
    {
        Debug.Log("Server Started From Agent Activation");
    }

    #region Client

    // Run on Client
    public override void OnClientConnect()
    {
        base.OnClientConnect();
        Debug.Log("Connected to server: " + NetworkClient.isConnected);
        // ChatManager.Instance and VoiceManager.Instance must already exist when the connection is
        // made.
        NetworkClient.RegisterHandler<ChatMessage>(ChatManager.Instance.SetChatMessage);
        NetworkClient.RegisterHandler<TalkMessage>(VoiceManager.Instance.SetTalkMessage);
        NetworkClient.RegisterHandler<MapMessage>(OnMapArr);

        // On success this requests a character with an empty five-slot inventory. On failure it
        // only logs, so no player is spawned.
        PlayFabClientAPI.GetAccountInfo(new GetAccountInfoRequest(), result =>
        {
            CreateCharacterMessage msg = new CreateCharacterMessage() { playfabId = result.AccountInfo.PlayFabId, username = result.AccountInfo.Username, inventory = new int[5] };
            NetworkClient.Send(msg);
        }, error => {
            Debug.LogError(error.GenerateErrorReport());
        });
    }

    // Run on Server
    private void OnCreateCharacter(NetworkConnectionToClient conn, CreateCharacterMessage msg)
    {
        // Game-server scenes use a random point from the current biome. Otherwise one
        // spawnPositions entry is picked, with an index from 0 to Length-1.
        GameObject gameobject = Instantiate(prefab, IsGameServer ? WorldBuilder.getInstance.currentBiome.getRandomPosition() : spawnPositions[UnityEngine.Random.Range(0, spawnPositions.Length)].position, Quaternion.identity);
        // The object is added as the connection's player before RpcInit, so the RPC has a spawned
        // object to run on.
        NetworkServer.AddPlayerForConnection(conn, gameobject);
        Player p = gameobject.GetComponent<Player>();
        // This sets the World controller in the server
        p.Init(msg.playfabId, msg.username);

        // This sets the World controller in the client
        p.RpcInit(msg.playfabId, msg.username);

        // sending map json arr
        if (IsGameServer)
        {
            // The map goes only to the joining connection, and OnMapArr reverses this with
            // Utils.Unzip.
            string json = WorldBuilder.getInstance.currentBiome.GetMapJSON();
            byte[] compressed = Utils.Zip(json);
            conn.Send(new MapMessage { mapArr = compressed });
        }
    }

    private void OnMapArr(MapMessage msg)
    {
        string json = Utils.Unzip(msg.mapArr);

        if(IsGameServer)
        {
            // A host skips the load because its own server already built the world.
            if (NetworkClient.active && !NetworkServer.active) //!isServer
            {
                WorldBuilder.getInstance.LoadBiomeData(json);
            }
        }
    }

    #endregion

    /// <summary>
    /// For exiting Game
    /// </summary>
    public void DestroyClient()
    {
        // The client stops first, and in host mode the server in the same process stops too.
        StopClient();

        if (NetworkServer.active)
            StopServer();
    }
}
