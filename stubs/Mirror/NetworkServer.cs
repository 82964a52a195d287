// Stand-in for Mirror (networking library): NetworkServer, NetworkClient, NetworkTime in host mode — the server
// and its one local client live in this process. Spawn assigns netIds and runs the NetworkBehaviours' start
// callbacks (server side, then the host client's side once it is ready); messages go to registered handlers.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public static class NetworkServer
    {
        static uint nextNetworkId = 1;
        static readonly Dictionary<Type, Action<NetworkConnectionToClient, object>> handlers = new Dictionary<Type, Action<NetworkConnectionToClient, object>>();
        static readonly Dictionary<Type, bool> handlerNeedsAuth = new Dictionary<Type, bool>();

        public static bool active { get; internal set; }
        public static int maxConnections;
        public static NetworkConnectionToClient localConnection { get; internal set; }
        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();

        static NetworkServer() { EngineLoop.OnReset += Shutdown; }

        internal static void Listen(int maxConns)
        {
            // Mirror's Listen also starts the transport listening. Here it only records the limit
            // and sets active, and nothing in this method enforces the limit.
            maxConnections = maxConns;
            active = true;
        }

        public static void RegisterHandler<T>(Action<NetworkConnectionToClient, T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage
        {
            handlers[typeof(T)] = (conn, msg) => handler(conn, (T)msg);
            handlerNeedsAuth[typeof(T)] = requireAuthentication;
        }

        internal static void Deliver<T>(NetworkConnectionToClient conn, T message)
        {
            if (!handlers.TryGetValue(typeof(T), out var handler)) { Debug.LogWarning($"Unknown message id: {typeof(T)} for connection: {conn}."); return; }
            if (handlerNeedsAuth[typeof(T)] && !conn.isAuthenticated) { Debug.LogWarning($"Disconnecting connection: {conn}. Received message {typeof(T)} that required authentication, but the user has not authenticated yet"); conn.Disconnect(); return; }
            handler(conn, message);
        }

        /// <summary>The host's local client connects: the connection is added and authentication starts.</summary>
        internal static void SetLocalConnection(LocalConnectionToClient conn)
        {
            localConnection = conn;
            connections[conn.connectionId] = conn;
        }

        public static void Spawn(GameObject obj, GameObject ownerPlayer)
        {
            NetworkIdentity owner = ownerPlayer ? ownerPlayer.GetComponent<NetworkIdentity>() : null;
            if (ownerPlayer && owner == null) { Debug.LogError("Player object has no NetworkIdentity"); return; }
            if (owner != null && owner.connectionToClient == null) { Debug.LogError("Player object is not a player."); return; }
            Spawn(obj, owner != null ? owner.connectionToClient : null);
        }

        public static void Spawn(GameObject obj, NetworkConnection ownerConnection = null)
        {
            // Mirror also refuses to spawn a prefab asset, as opposed to an instance, and sends
            // spawn messages to observers. This stub has no prefab check, and the host client,
            // started directly, is its only observer.
            if (!active) { Debug.LogError($"SpawnObject for {obj}, NetworkServer is not active. Cannot spawn objects without an active server."); return; }
            if (!obj) { Debug.LogError("SpawnObject called with a null object"); return; }
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity == null) { Debug.LogError($"SpawnObject {obj} has no NetworkIdentity. Please add a NetworkIdentity to {obj}"); return; }
            if (identity.netId != 0 && spawned.ContainsKey(identity.netId)) { Debug.LogWarning($"{identity} with netId={identity.netId} was already spawned."); return; }

            identity.destroyCalled = false;
            identity.netId = nextNetworkId++;
            identity.connectionToClient = ownerConnection as NetworkConnectionToClient;
            identity.connectionToClient?.owned.Add(identity);
            spawned[identity.netId] = identity;

            identity.OnStartServer();
            if (NetworkClient.active && localConnection != null && localConnection.isReady) identity.StartClientSide();
        }

        public static bool AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            NetworkIdentity identity = player ? player.GetComponent<NetworkIdentity>() : null;
            if (identity == null) { Debug.LogWarning($"AddPlayer: player GameObject has no NetworkIdentity. Please add a NetworkIdentity to {player}"); return false; }
            if (conn.identity != null) { Debug.Log("AddPlayer: player object already exists"); return false; }
            conn.identity = identity;
            identity.connectionToClient = conn;
            if (conn == localConnection) NetworkClient.localPlayer = identity;
            SetClientReady(conn);
            Spawn(player, conn);
            return true;
        }

        /// <summary>Marks the connection ready; the host's client then starts every object already spawned.</summary>
        public static void SetClientReady(NetworkConnectionToClient conn)
        {
            if (conn.isReady) return;
            conn.isReady = true;
            // There is no interest management here, so every spawned object is started for the
            // host client. Mirror spawns only the objects the connection observes.
            if (conn == localConnection && NetworkClient.active)
                foreach (NetworkIdentity identity in new List<NetworkIdentity>(spawned.Values))
                    if (identity) identity.StartClientSide();
        }

        /// <summary>Spawns the NetworkIdentity objects already standing in the loaded scene (active ones).</summary>
        public static void SpawnObjects()
        {
            // Mirror also finds inactive scene objects, including children of active parents, and
            // activates them before spawning. This stub sees only active root objects, so an
            // object disabled in the scene or nested under another stays unspawned.
            if (!active) return;
            foreach (NetworkIdentity identity in UnityEngine.Object.FindObjectsOfType<NetworkIdentity>())
                if (identity.netId == 0 && identity.transform.parent == null) Spawn(identity.gameObject);
        }

        public static void Destroy(GameObject obj)
        {
            if (!obj) return;
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity == null || identity.netId == 0) { UnityEngine.Object.Destroy(obj); return; }
            DestroyObject(identity, true);
        }

        internal static void DestroyObject(NetworkIdentity identity, bool destroyGameObject)
        {
            if (identity.destroyCalled) return;
            identity.destroyCalled = true;
            Unregister(identity);
            if (destroyGameObject) UnityEngine.Object.Destroy(identity.gameObject);
        }

        static void Unregister(NetworkIdentity identity)
        {
            spawned.Remove(identity.netId);
            identity.connectionToClient?.owned.Remove(identity);
            if (NetworkClient.localPlayer == identity) NetworkClient.localPlayer = null;
            identity.StopClientSide();
            identity.OnStopServer();
            if (identity.connectionToClient != null && identity.connectionToClient.identity == identity) identity.connectionToClient.identity = null;
        }

        public static void DestroyPlayerForConnection(NetworkConnectionToClient conn)
        {
            foreach (NetworkIdentity identity in new List<NetworkIdentity>(conn.owned))
                if (identity) Destroy(identity.gameObject);
            if (conn.identity != null) Destroy(conn.identity.gameObject);
            conn.identity = null;
        }

        internal static void OnDisconnected(NetworkConnectionToClient conn)
        {
            if (!connections.Remove(conn.connectionId)) return;
            if (NetworkManager.singleton) NetworkManager.singleton.OnServerDisconnect(conn);
            else DestroyPlayerForConnection(conn);
            if (conn == localConnection) localConnection = null;
        }

        /// <summary>Disconnects everyone, destroys the spawned objects and stops listening.</summary>
        public static void Shutdown()
        {
            // Mirror resets and deactivates scene objects on shutdown and destroys only spawned
            // prefab instances. This stub destroys every spawned object, scene objects included.
            foreach (NetworkConnectionToClient conn in new List<NetworkConnectionToClient>(connections.Values)) conn.Disconnect();
            foreach (NetworkIdentity identity in new List<NetworkIdentity>(spawned.Values))
                if (identity) DestroyObject(identity, true);
            spawned.Clear();
            connections.Clear();
            handlers.Clear();
            handlerNeedsAuth.Clear();
            localConnection = null;
            active = false;
            nextNetworkId = 1;
            LocalObjects.Clear();
        }
    }

    public static class NetworkClient
    {
        static readonly Dictionary<Type, Action<object>> handlers = new Dictionary<Type, Action<object>>();
        static readonly Dictionary<Type, bool> handlerNeedsAuth = new Dictionary<Type, bool>();

        public static bool active { get; internal set; }
        public static NetworkConnection connection { get; internal set; }
        public static NetworkIdentity localPlayer { get; internal set; }
        public static bool ready { get { return connection != null && connection.isReady; } }

        static NetworkClient() { EngineLoop.OnReset += Shutdown; }

        public static void RegisterHandler<T>(Action<T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage
        {
            handlers[typeof(T)] = msg => handler((T)msg);
            handlerNeedsAuth[typeof(T)] = requireAuthentication;
        }

        public static void Send<T>(T message, int channelId = Channels.Reliable) where T : struct, NetworkMessage
        {
            if (connection == null) { Debug.LogError("NetworkClient Send when not connected to a server"); return; }
            connection.Send(message, channelId);
        }

        internal static void Deliver<T>(T message)
        {
            if (!handlers.TryGetValue(typeof(T), out var handler)) { Debug.LogWarning($"Unknown message id: {typeof(T)}."); return; }
            if (handlerNeedsAuth[typeof(T)] && (connection == null || !connection.isAuthenticated)) { Debug.LogWarning($"Message {typeof(T)} requires an authenticated connection."); return; }
            handler(message);
        }

        /// <summary>Host mode: the client side connects to the server in this process.</summary>
        internal static void ConnectHost()
        {
            active = true;
            connection = new LocalConnectionToServer();
            NetworkServer.SetLocalConnection(new LocalConnectionToClient());
        }

        /// <summary>Tells the server this client has loaded its scene; the server starts the spawned objects for it.</summary>
        public static bool Ready()
        {
            if (connection == null) { Debug.LogError("Ready() called with invalid connection object: conn=null"); return false; }
            if (connection.isReady) return false;
            // Mirror sends a ReadyMessage for the server to handle later. Here OnServerReady runs
            // at once inside this call, and with no NetworkManager nothing marks the server side
            // of the connection ready.
            connection.isReady = true;
            if (NetworkManager.singleton && NetworkServer.localConnection != null) NetworkManager.singleton.OnServerReady(NetworkServer.localConnection);
            return true;
        }

        /// <summary>Asks the server for this client's player object.</summary>
        public static bool AddPlayer()
        {
            if (connection == null || !connection.isReady) { Debug.LogError("AddPlayer requires a ready NetworkClient."); return false; }
            if (NetworkServer.localConnection == null || NetworkServer.localConnection.identity != null) return false;
            // Mirror sends an AddPlayerMessage and logs an error if a player already exists. Here
            // OnServerAddPlayer runs immediately, and an existing player just returns false
            // without logging.
            if (NetworkManager.singleton) NetworkManager.singleton.OnServerAddPlayer(NetworkServer.localConnection);
            return true;
        }

        static bool disconnecting;

        internal static void Disconnect()
        {
            if (!active || disconnecting) return;
            disconnecting = true;
            try
            {
                if (NetworkServer.localConnection != null) NetworkServer.OnDisconnected(NetworkServer.localConnection);
                if (NetworkManager.singleton) NetworkManager.singleton.OnClientDisconnect();
                Shutdown();
            }
            finally { disconnecting = false; }
        }

        public static void Shutdown()
        {
            foreach (NetworkIdentity identity in new List<NetworkIdentity>(NetworkServer.spawned.Values))
                if (identity) identity.StopClientSide();
            handlers.Clear();
            handlerNeedsAuth.Clear();
            connection = null;
            localPlayer = null;
            active = false;
        }
    }

    /// <summary>
    /// time reads Time.unscaledTime, a float, where Mirror's local time uses a double, so precision
    /// drops the longer the session runs.
    /// </summary>
    public static class NetworkTime
    {
        /// <summary>Server time in seconds; on the host it is the local clock.</summary>
        public static double time { get { return Time.unscaledTime; } }

        /// <summary>Round trip time to the server; zero for the host's own client.</summary>
        public static double rtt { get { return 0; } }
    }
}
