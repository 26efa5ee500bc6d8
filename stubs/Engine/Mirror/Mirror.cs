// Stand-in for the Mirror networking library (Mirror, Mirror.SimpleWeb), in one process as Mirror's
// host mode: the server and its one client live in this process, messages reach the registered
// handlers on the next frame, and [Command]/[ClientRpc] methods are plain calls (there is no weaver).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mirror
{
    public interface NetworkMessage { }

    [AttributeUsage(AttributeTargets.Field)] public class SyncVarAttribute : Attribute { public string hook; }
    [AttributeUsage(AttributeTargets.Method)] public class CommandAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ServerAttribute : Attribute { }

    public static class NetworkLoop
    {
        internal static readonly List<Action> queue = new List<Action>();

        internal static void Tick()
        {
            var now = queue.ToList();
            queue.Clear();
            foreach (Action deliver in now)
            {
                try { deliver(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void Reset()
        {
            queue.Clear();
            NetworkServer.Clear();
            NetworkClient.Clear();
        }
    }

    public class NetworkConnection
    {
        public NetworkIdentity identity { get; internal set; }
        public string address => "localhost";
    }

    public class NetworkConnectionToClient : NetworkConnection
    {
        /// <summary>
        /// Unlike Mirror, nothing goes through a transport: the message is queued for the next
        /// NetworkLoop tick and reaches only this process's client, and only if it is still
        /// connected through this connection.
        /// </summary>
        public void Send<T>(T message) where T : struct, NetworkMessage =>
            NetworkLoop.queue.Add(() => { if (NetworkClient.connection == this) NetworkClient.Deliver(message); });
    }

    public class NetworkIdentity : MonoBehaviour
    {
        public bool isServer { get; internal set; }
        public bool isClient { get; internal set; }
        public bool isLocalPlayer { get; internal set; }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkIdentity netIdentity => GetComponent<NetworkIdentity>();
        public bool isServer => netIdentity ? netIdentity.isServer : NetworkServer.active;
        public bool isClient => netIdentity ? netIdentity.isClient : NetworkClient.active;
        public bool isLocalPlayer => netIdentity && netIdentity.isLocalPlayer;
    }

    public static class NetworkServer
    {
        static readonly Dictionary<Type, Action<NetworkConnectionToClient, object>> handlers = new Dictionary<Type, Action<NetworkConnectionToClient, object>>();
        internal static readonly List<NetworkConnectionToClient> connections = new List<NetworkConnectionToClient>();
        public static bool active { get; internal set; }

        internal static void Clear()
        {
            handlers.Clear();
            connections.Clear();
            active = false;
        }

        public static void RegisterHandler<T>(Action<NetworkConnectionToClient, T> handler) where T : struct, NetworkMessage =>
            handlers[typeof(T)] = (conn, msg) => handler(conn, (T)msg);

        public static void RegisterHandler<T>(Action<NetworkConnection, T> handler) where T : struct, NetworkMessage =>
            handlers[typeof(T)] = (conn, msg) => handler(conn, (T)msg);

        public static void UnregisterHandler<T>() where T : struct, NetworkMessage => handlers.Remove(typeof(T));

        internal static void Deliver(NetworkConnectionToClient conn, object message)
        {
            if (active && handlers.TryGetValue(message.GetType(), out var handler)) handler(conn, message);
        }

        public static void SendToAll<T>(T message) where T : struct, NetworkMessage
        {
            foreach (NetworkConnectionToClient conn in connections) conn.Send(message);
        }

        /// <summary>
        /// Readiness is ignored here, so every connection gets the message, whereas Mirror's
        /// SendToReady skips connections that are not ready.
        /// </summary>
        public static void SendToReady<T>(T message) where T : struct, NetworkMessage => SendToAll(message);

        /// <summary>
        /// Unlike Mirror, nothing is spawned for clients; the player's NetworkIdentity only gets
        /// its server, client and local-player flags set here.
        /// </summary>
        public static bool AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            NetworkIdentity identity = player.GetComponent<NetworkIdentity>();
            if (!identity) return false;
            conn.identity = identity;
            identity.isServer = true;
            identity.isClient = NetworkClient.connection == conn;
            identity.isLocalPlayer = identity.isClient;
            if (identity.isLocalPlayer) NetworkClient.localPlayer = identity;
            return true;
        }
    }

    public static class NetworkClient
    {
        static readonly Dictionary<Type, Action<object>> handlers = new Dictionary<Type, Action<object>>();
        internal static NetworkConnectionToClient connection;
        public static bool active { get; internal set; }
        public static bool isConnected { get; internal set; }
        public static NetworkIdentity localPlayer { get; internal set; }

        internal static void Clear()
        {
            handlers.Clear();
            connection = null;
            active = isConnected = false;
            localPlayer = null;
        }

        public static void RegisterHandler<T>(Action<T> handler) where T : struct, NetworkMessage =>
            handlers[typeof(T)] = msg => handler((T)msg);

        public static void UnregisterHandler<T>() where T : struct, NetworkMessage => handlers.Remove(typeof(T));

        internal static void Deliver(object message)
        {
            if (handlers.TryGetValue(message.GetType(), out var handler)) handler(message);
        }

        public static void Send<T>(T message) where T : struct, NetworkMessage
        {
            NetworkConnectionToClient conn = connection;
            NetworkLoop.queue.Add(() => { if (conn != null && connection == conn) NetworkServer.Deliver(conn, message); });
        }
    }

    public abstract class Transport : MonoBehaviour { }

    public class NetworkManager : MonoBehaviour
    {
        public virtual void Start() { }
        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStopClient() { }
        public virtual void OnServerConnect(NetworkConnectionToClient conn) { }
        public virtual void OnClientConnect() { }

        public void StartServer()
        {
            if (NetworkServer.active) return;
            NetworkServer.active = true;
            OnStartServer();
        }

        /// <summary>Joins the server running in this process; with none, the connection fails.</summary>
        public void StartClient(Uri uri)
        {
            if (!NetworkServer.active)
            {
                Debug.Log("Client failed to connect to " + uri + ": no server running");
                return;
            }
            var conn = new NetworkConnectionToClient();
            NetworkClient.active = true;
            NetworkClient.connection = conn;
            NetworkLoop.queue.Add(() =>
            {
                if (NetworkClient.connection != conn || !NetworkServer.active) return;
                NetworkServer.connections.Add(conn);
                NetworkClient.isConnected = true;
                OnServerConnect(conn);
                OnClientConnect();
            });
        }

        public void StopClient()
        {
            if (!NetworkClient.active) return;
            NetworkConnectionToClient conn = NetworkClient.connection;
            NetworkServer.connections.Remove(conn);
            NetworkClient.active = NetworkClient.isConnected = false;
            NetworkClient.connection = null;
            NetworkClient.localPlayer = null;
            if (conn?.identity) Destroy(conn.identity.gameObject);
            OnStopClient();
        }

        /// <summary>Stops the server; as in Mirror's host mode, this process's client is disconnected with it.</summary>
        public void StopServer()
        {
            if (!NetworkServer.active) return;
            StopClient();
            foreach (NetworkConnectionToClient conn in NetworkServer.connections.ToList())
                if (conn.identity) Destroy(conn.identity.gameObject);
            NetworkServer.connections.Clear();
            NetworkServer.active = false;
            OnStopServer();
        }
    }
}

namespace Mirror.SimpleWeb
{
    public class SimpleWebTransport : Transport
    {
        public ushort port = 7778;
        public bool clientUseWss;
        /// <summary>
        /// This always gives ws on localhost and leaves clientUseWss unused, whereas the library's
        /// ServerUri takes its scheme from its SSL setting and uses the machine's host name.
        /// </summary>
        public Uri ServerUri() => new UriBuilder("ws", "localhost", port).Uri;
    }
}
