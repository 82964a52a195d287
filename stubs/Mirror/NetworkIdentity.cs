// Stand-in for Mirror (networking library): NetworkIdentity — an object's netId, owner connection and its
// NetworkBehaviours; runs their start/stop callbacks as NetworkServer spawns and destroys it (host mode).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public sealed class NetworkIdentity : MonoBehaviour
    {
        [NonSerialized] public uint netId;
        [NonSerialized] public NetworkConnectionToClient connectionToClient;
        [NonSerialized] internal bool serverStarted;
        [NonSerialized] internal bool clientStarted;
        [NonSerialized] internal bool authorityStarted;
        [NonSerialized] internal bool localPlayerStarted;
        [NonSerialized] internal bool destroyCalled;
        [NonSerialized] NetworkBehaviour[] behaviours;
        [NonSerialized] GameObject behavioursOwner;

        [SerializeField] uint m_AssetId;

        /// <summary>Prefab id; the same for a prefab and its copies (taken from the prefab's name).</summary>
        public uint assetId
        {
            get
            {
                if (m_AssetId == 0)
                {
                    // Mirror assigns assetId in the editor from the prefab's asset GUID. This stub
                    // hashes the object's name with "(Clone)" removed instead, so two different
                    // prefabs with the same name get the same id, and a renamed instance gets a
                    // different one.
                    string n = gameObject.name.Replace("(Clone)", "").Trim();
                    uint hash = 2166136261;
                    foreach (char c in n) hash = (hash ^ c) * 16777619;
                    m_AssetId = hash == 0 ? 1 : hash;
                }
                return m_AssetId;
            }
            set { m_AssetId = value; }
        }

        public bool isServer { get { return NetworkServer.active && netId != 0; } }
        public bool isClient { get { return NetworkClient.active && netId != 0; } }
        public bool isLocalPlayer { get { return NetworkClient.localPlayer == this; } }
        public bool isOwned { get { return netId != 0 && connectionToClient != null && connectionToClient == NetworkServer.localConnection; } }

        public NetworkBehaviour[] NetworkBehaviours
        {
            get
            {
                if (behaviours == null || behavioursOwner != gameObject)
                {
                    behaviours = GetComponentsInChildren<NetworkBehaviour>(true);
                    behavioursOwner = gameObject;
                    for (int i = 0; i < behaviours.Length; i++) behaviours[i].ComponentIndex = (byte)i;
                }
                return behaviours;
            }
        }

        void Each(Action<NetworkBehaviour> callback, string name)
        {
            foreach (NetworkBehaviour comp in NetworkBehaviours)
            {
                try { callback(comp); }
                catch (Exception e) { Debug.LogException(new Exception($"{name} of {comp.GetType()} on {this.name} threw: {e.Message}", e)); }
            }
        }

        internal void OnStartServer() { if (serverStarted) return; serverStarted = true; Each(c => c.OnStartServer(), "OnStartServer"); }
        internal void OnStopServer() { if (!serverStarted) return; serverStarted = false; Each(c => c.OnStopServer(), "OnStopServer"); }

        /// <summary>The host's client side: OnStartAuthority, OnStartClient, then OnStartLocalPlayer.</summary>
        internal void StartClientSide()
        {
            if (!authorityStarted && isOwned) { authorityStarted = true; Each(c => c.OnStartAuthority(), "OnStartAuthority"); }
            if (!clientStarted) { clientStarted = true; Each(c => c.OnStartClient(), "OnStartClient"); }
            if (!localPlayerStarted && isLocalPlayer) { localPlayerStarted = true; Each(c => c.OnStartLocalPlayer(), "OnStartLocalPlayer"); }
        }

        internal void StopClientSide()
        {
            if (localPlayerStarted) { localPlayerStarted = false; Each(c => c.OnStopLocalPlayer(), "OnStopLocalPlayer"); }
            if (authorityStarted) { authorityStarted = false; Each(c => c.OnStopAuthority(), "OnStopAuthority"); }
            if (clientStarted) { clientStarted = false; Each(c => c.OnStopClient(), "OnStopClient"); }
        }

        /// <summary>Destroying a spawned object with Object.Destroy unspawns it, as NetworkServer.Destroy would.</summary>
        void OnDestroy()
        {
            if (netId != 0 && !destroyCalled) NetworkServer.DestroyObject(this, false);
        }
    }
}
