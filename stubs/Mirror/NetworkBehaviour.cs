// Stand-in for Mirror (networking library): NetworkBehaviour — host-mode state (isServer/isClient/isOwned...),
// the start/stop virtuals, and the members the woven code calls: SyncVar setters/deserializers with hooks,
// InitSyncObject, and Send*Internal, which run the registered [Command]/[ClientRpc] invoker with the
// arguments read back from the writer.
using System;
using System.Collections.Generic;
using Mirror.RemoteCalls;
using UnityEngine;

namespace Mirror
{
    /// <summary>A [SyncVar] of NetworkBehaviour type as the weaver stores it: netId and component index.</summary>
    public struct NetworkBehaviourSyncVar : IEquatable<NetworkBehaviourSyncVar>
    {
        public uint netId;
        public byte componentIndex;

        public NetworkBehaviourSyncVar(uint netId, int componentIndex)
        {
            this.netId = netId;
            this.componentIndex = (byte)componentIndex;
        }

        public bool Equals(NetworkBehaviourSyncVar other) { return netId == other.netId && componentIndex == other.componentIndex; }
        public override bool Equals(object obj) { return obj is NetworkBehaviourSyncVar o && Equals(o); }
        public override int GetHashCode() { return (int)(netId * 31 + componentIndex); }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public float syncInterval = 0.1f;

        [NonSerialized] protected ulong syncVarDirtyBits;
        [NonSerialized] ulong syncVarHookGuard;
        [NonSerialized] internal byte ComponentIndex;
        [NonSerialized] NetworkIdentity identityCache;
        [NonSerialized] protected readonly List<SyncObject> syncObjects = new List<SyncObject>();

        public NetworkIdentity netIdentity
        {
            get
            {
                if (identityCache == null || identityCache.gameObject != gameObject)
                    identityCache = GetComponentInParent<NetworkIdentity>(true);
                return identityCache;
            }
        }

        public bool isServer { get { return netIdentity != null && netIdentity.isServer; } }
        public bool isClient { get { return netIdentity != null && netIdentity.isClient; } }
        public bool isLocalPlayer { get { return netIdentity != null && netIdentity.isLocalPlayer; } }
        public bool isOwned { get { return netIdentity != null && netIdentity.isOwned; } }
        /// <summary>The peer that simulates the object: its owning client, or the server for an object no client owns.</summary>
        public bool authority { get { return connectionToClient != null ? isOwned : isServer; } }
        public uint netId { get { return netIdentity != null ? netIdentity.netId : 0u; } }
        public NetworkConnectionToClient connectionToClient { get { return netIdentity != null ? netIdentity.connectionToClient : null; } }

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        public virtual void OnStartLocalPlayer() { }
        public virtual void OnStopLocalPlayer() { }
        public virtual void OnStartAuthority() { }
        public virtual void OnStopAuthority() { }

        /// <summary>True on classes whose weaver-made members are written out in src/.</summary>
        public virtual bool Weaved() { return false; }

        public virtual void SerializeSyncVars(NetworkWriter writer, bool forceAll) { }
        public virtual void DeserializeSyncVars(NetworkReader reader, bool initialState) { }

        public void SetSyncVarDirtyBit(ulong dirtyBit) { syncVarDirtyBits |= dirtyBit; }

        protected void InitSyncObject(SyncObject syncObject)
        {
            if (syncObject == null) { Debug.LogError("Uninitialized SyncObject. Manually call the constructor on your SyncList, SyncSet, SyncDictionary or SyncField<T>"); return; }
            // Only appends the object to the list. Mirror's InitSyncObject also wires the object's
            // dirty and writable callbacks into this component, which this stub does not do.
            syncObjects.Add(syncObject);
        }

        bool GetSyncVarHookGuard(ulong dirtyBit) { return (syncVarHookGuard & dirtyBit) != 0; }
        void SetSyncVarHookGuard(ulong dirtyBit, bool value) { if (value) syncVarHookGuard |= dirtyBit; else syncVarHookGuard &= ~dirtyBit; }

        /// <summary>Stores a [SyncVar]'s new value; on the host a change calls the hook with the old and new value.</summary>
        public void GeneratedSyncVarSetter<T>(T value, ref T field, ulong dirtyBit, Action<T, T> OnChanged)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            T oldValue = field;
            field = value;
            SetSyncVarDirtyBit(dirtyBit);
            if (OnChanged != null && NetworkServer.active && NetworkClient.active && !GetSyncVarHookGuard(dirtyBit))
            {
                SetSyncVarHookGuard(dirtyBit, true);
                try { OnChanged(oldValue, value); }
                finally { SetSyncVarHookGuard(dirtyBit, false); }
            }
        }

        public void GeneratedSyncVarSetter_NetworkBehaviour<T>(T value, ref T field, ulong dirtyBit, Action<T, T> OnChanged, ref NetworkBehaviourSyncVar netIdField) where T : NetworkBehaviour
        {
            var newNetId = value ? new NetworkBehaviourSyncVar(value.netId, value.ComponentIndex) : default;
            if (value == field && netIdField.Equals(newNetId)) return;
            T oldValue = field;
            field = value;
            netIdField = newNetId;
            SetSyncVarDirtyBit(dirtyBit);
            if (OnChanged != null && NetworkServer.active && NetworkClient.active && !GetSyncVarHookGuard(dirtyBit))
            {
                SetSyncVarHookGuard(dirtyBit, true);
                try { OnChanged(oldValue, value); }
                finally { SetSyncVarHookGuard(dirtyBit, false); }
            }
        }

        /// <summary>The server (and so the host) keeps the object itself; a client would look it up by netId.</summary>
        public T GetSyncVarNetworkBehaviour<T>(NetworkBehaviourSyncVar syncNetBehaviour, ref T behaviourField) where T : NetworkBehaviour
        {
            if (NetworkServer.active) return behaviourField;
            // Looks the netId up in NetworkServer.spawned even though no server is active on this
            // path. Mirror's client side looks it up in NetworkClient.spawned instead.
            if (NetworkServer.spawned.TryGetValue(syncNetBehaviour.netId, out NetworkIdentity identity) && identity)
            {
                NetworkBehaviour[] comps = identity.NetworkBehaviours;
                behaviourField = syncNetBehaviour.componentIndex < comps.Length ? comps[syncNetBehaviour.componentIndex] as T : null;
            }
            else behaviourField = null;
            return behaviourField;
        }

        public void GeneratedSyncVarDeserialize<T>(ref T field, Action<T, T> OnChanged, T value)
        {
            T previous = field;
            field = value;
            if (OnChanged != null && !EqualityComparer<T>.Default.Equals(previous, value)) OnChanged(previous, value);
        }

        public void GeneratedSyncVarDeserialize_NetworkBehaviour<T>(ref T field, Action<T, T> OnChanged, NetworkReader reader, ref NetworkBehaviourSyncVar netIdField) where T : NetworkBehaviour
        {
            NetworkBehaviourSyncVar previousNetId = netIdField;
            T previous = field;
            field = reader.ReadNetworkBehaviour() as T;
            netIdField = field ? new NetworkBehaviourSyncVar(field.netId, field.ComponentIndex) : default;
            if (OnChanged != null && !previousNetId.Equals(netIdField)) OnChanged(previous, field);
        }

        /// <summary>[Command] sent from the host's client: runs on the server right away.</summary>
        protected void SendCommandInternal(string functionFullName, int functionHashCode, NetworkWriter writer, int channelId, bool requiresAuthority = true)
        {
            if (!NetworkClient.active) { Debug.LogError($"Command {functionFullName} called on {name} without an active client."); return; }
            if (netId == 0) { Debug.LogWarning($"Command {functionFullName} called on {name} which is not spawned."); return; }
            if (requiresAuthority && !isOwned) { Debug.LogWarning($"Command {functionFullName} called on {name} without authority."); return; }
            if (!NetworkServer.active) return;
            // functionHashCode and channelId are ignored here. The invoker is found by
            // functionFullName and runs at once, where Mirror puts the hash in a CommandMessage
            // sent on that channel.
            var reader = new NetworkReader(writer.ToArray());
            RemoteProcedureCalls.Invoke(functionFullName, RemoteCallType.Command, reader, this, NetworkServer.localConnection);
        }

        /// <summary>[ClientRpc] from the server: the host's own client runs it right away.</summary>
        protected void SendRPCInternal(string functionFullName, int functionHashCode, NetworkWriter writer, int channelId, bool includeOwner)
        {
            if (!NetworkServer.active) { Debug.LogError($"RPC Function {functionFullName} called without an active server."); return; }
            if (!isServer) { Debug.LogWarning($"ClientRpc {functionFullName} called on un-spawned object: {name}"); return; }
            if (!includeOwner && isOwned) return;
            if (!NetworkClient.active || !NetworkServer.localConnection.isReady) return;
            // The hash and channel go unused here too, and only the host's own client runs the
            // call. Mirror sends an RpcMessage to the object's ready observers.
            var reader = new NetworkReader(writer.ToArray());
            RemoteProcedureCalls.Invoke(functionFullName, RemoteCallType.ClientRpc, reader, this, null);
        }
    }
}
