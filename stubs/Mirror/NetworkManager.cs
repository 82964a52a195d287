// Stand-in for Mirror (networking library): NetworkManager and NetworkAuthenticator. StartHost runs server and
// local client in this process and calls the virtuals in Mirror's order: OnStartServer, OnStartHost,
// OnStartClient, then the connection: authenticator OnServerAuthenticate -> ServerAccept -> OnServerConnect,
// OnClientAuthenticate -> ClientAccept -> OnClientConnect -> Ready (OnServerReady) -> AddPlayer (OnServerAddPlayer).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    /// <summary>
    /// Mirror's enum also has ClientOnly. With no such value here, StartClient never changes mode,
    /// so it stays Offline.
    /// </summary>
    public enum NetworkManagerMode { Offline, ServerOnly, Host }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton { get; internal set; }

        public bool dontDestroyOnLoad = true;
        public int maxConnections = 100;
        public NetworkAuthenticator authenticator;
        public GameObject playerPrefab;
        public bool autoCreatePlayer = true;
        public List<GameObject> spawnPrefabs = new List<GameObject>();

        [NonSerialized] public bool isNetworkActive;
        public NetworkManagerMode mode { get; private set; }

        public virtual void Awake()
        {
            if (singleton != null && singleton != this)
            {
                Debug.LogWarning("Multiple NetworkManagers detected in the scene. Only one NetworkManager can exist at a time. The duplicate NetworkManager will be destroyed.");
                Destroy(gameObject);
                return;
            }
            singleton = this;
            if (dontDestroyOnLoad && transform.parent == null) DontDestroyOnLoad(gameObject);
        }

        public virtual void OnDestroy()
        {
            if (singleton == this) singleton = null;
        }

        /// <summary>
        /// Mirror's StartHost also switches to onlineScene when one is set. This stub has no scene
        /// fields, so the host starts in whatever scene is already loaded.
        /// </summary>
        public void StartHost()
        {
            if (NetworkServer.active || NetworkClient.active) { Debug.LogWarning("Server or Client already started."); return; }
            if (authenticator == null) authenticator = GetComponent<NetworkAuthenticator>();
            mode = NetworkManagerMode.Host;

            // server
            if (authenticator != null) authenticator.OnStartServer();
            NetworkServer.Listen(maxConnections);
            isNetworkActive = true;
            OnStartServer();
            NetworkServer.SpawnObjects();

            // host client
            NetworkClient.ConnectHost();
            OnStartHost();
            if (authenticator != null) authenticator.OnStartClient();
            OnStartClient();

            // the local client connects to the server
            NetworkConnectionToClient conn = NetworkServer.localConnection;
            if (authenticator != null) authenticator.OnServerAuthenticate(conn);
            else OnServerAuthenticated(conn);
            if (NetworkClient.active)
            {
                if (authenticator != null) authenticator.OnClientAuthenticate();
                else OnClientAuthenticated();
            }
        }

        internal void OnServerAuthenticated(NetworkConnectionToClient conn)
        {
            conn.isAuthenticated = true;
            OnServerConnect(conn);
        }

        internal void OnClientAuthenticated()
        {
            if (NetworkClient.connection == null) return;
            NetworkClient.connection.isAuthenticated = true;
            OnClientConnect();
        }

        public string networkAddress = "localhost";

        /// <summary>Only host mode runs here: with no transport to reach another host the connection fails,
        /// reported from the next frame as Mirror reports its transport's events (OnClientDisconnect), and the manager
        /// stays offline.</summary>
        public void StartClient()
        {
            if (NetworkServer.active || NetworkClient.active) { Debug.LogWarning("Server or Client already started."); return; }
            if (authenticator != null) authenticator.OnStartClient();
            OnStartClient();
            StartCoroutine(FailConnect());
        }

        System.Collections.IEnumerator FailConnect()
        {
            yield return null;
            Debug.LogWarning("Cannot connect to " + networkAddress + ": no transport in this build.");
            OnClientDisconnect();
        }

        public void StopHost()
        {
            OnStopHost();
            StopClient();
            StopServer();
        }

        public void StopClient()
        {
            if (!NetworkClient.active) return;
            if (authenticator != null) authenticator.OnStopClient();
            OnStopClient();
            NetworkClient.Disconnect();
            mode = NetworkServer.active ? NetworkManagerMode.ServerOnly : NetworkManagerMode.Offline;
            isNetworkActive = NetworkServer.active;
        }

        public void StopServer()
        {
            if (!NetworkServer.active) return;
            if (authenticator != null) authenticator.OnStopServer();
            OnStopServer();
            NetworkServer.Shutdown();
            mode = NetworkManagerMode.Offline;
            isNetworkActive = false;
        }

        public virtual void OnApplicationQuit()
        {
            if (NetworkClient.active) StopClient();
            if (NetworkServer.active) StopServer();
        }

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartHost() { }
        public virtual void OnStopHost() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }

        public virtual void OnServerConnect(NetworkConnectionToClient conn) { }

        public virtual void OnServerDisconnect(NetworkConnectionToClient conn)
        {
            NetworkServer.DestroyPlayerForConnection(conn);
        }

        public virtual void OnServerReady(NetworkConnectionToClient conn)
        {
            if (conn.identity == null) Debug.Log("Ready with no player object");
            NetworkServer.SetClientReady(conn);
        }

        /// <summary>Creates the connection's player from playerPrefab and adds it for the connection.</summary>
        public virtual void OnServerAddPlayer(NetworkConnectionToClient conn)
        {
            if (playerPrefab == null) { Debug.LogError("The PlayerPrefab is empty on the NetworkManager. Please setup a PlayerPrefab object."); return; }
            // Mirror's default places the player at GetStartPosition() when start positions exist.
            // This stub always instantiates at the prefab's own position and rotation.
            GameObject player = Instantiate(playerPrefab);
            player.name = $"{playerPrefab.name} [connId={conn.connectionId}]";
            NetworkServer.AddPlayerForConnection(conn, player);
        }

        public virtual void OnClientConnect()
        {
            if (!NetworkClient.ready) NetworkClient.Ready();
            if (autoCreatePlayer) NetworkClient.AddPlayer();
        }

        public virtual void OnClientDisconnect() { }

        public virtual void OnServerSceneChanged(string sceneName) { }

        public virtual void OnClientSceneChanged()
        {
            if (NetworkClient.connection != null && NetworkClient.connection.isAuthenticated && !NetworkClient.ready) NetworkClient.Ready();
            if (autoCreatePlayer && NetworkClient.localPlayer == null) NetworkClient.AddPlayer();
        }
    }

    public abstract class NetworkAuthenticator : MonoBehaviour
    {
        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }

        public virtual void OnServerAuthenticate(NetworkConnectionToClient conn) { }
        public virtual void OnClientAuthenticate() { }

        protected void ServerAccept(NetworkConnectionToClient conn)
        {
            if (NetworkManager.singleton) NetworkManager.singleton.OnServerAuthenticated(conn);
            else conn.isAuthenticated = true;
        }

        protected void ServerReject(NetworkConnectionToClient conn) { conn.Disconnect(); }

        protected void ClientAccept()
        {
            if (NetworkManager.singleton) NetworkManager.singleton.OnClientAuthenticated();
            else if (NetworkClient.connection != null) NetworkClient.connection.isAuthenticated = true;
        }

        protected void ClientReject()
        {
            if (NetworkClient.connection == null) return;
            NetworkClient.connection.isAuthenticated = false;
            NetworkClient.connection.Disconnect();
        }
    }

    /// <summary>Syncs a Transform from its owner; in one process the Transform is already the same everywhere.</summary>
    public class NetworkTransformReliable : NetworkBehaviour { }
}
