// Stand-in for Mirror (networking library): connections. Host mode only: the server's connection to its own
// local client (connectionId 0) and the local client's connection to the server; Send delivers the message,
// round-tripped through a NetworkWriter/NetworkReader, to the handler registered on the other side.
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public abstract class NetworkConnection
    {
        public readonly int connectionId;
        public bool isAuthenticated;
        public bool isReady;
        public NetworkIdentity identity { get; internal set; }
        public readonly HashSet<NetworkIdentity> owned = new HashSet<NetworkIdentity>();

        protected NetworkConnection(int connectionId) { this.connectionId = connectionId; }

        public abstract void Send<T>(T message, int channelId = Channels.Reliable) where T : struct, NetworkMessage;

        public abstract void Disconnect();

        public override string ToString() { return $"connection({connectionId})"; }
    }

    public class NetworkConnectionToClient : NetworkConnection
    {
        public NetworkConnectionToClient(int networkConnectionId) : base(networkConnectionId) { }

        /// <summary>Round trip time in seconds; the local client answers at once.</summary>
        public double rtt { get { return 0; } }

        /// <summary>Server to client: the local client's handler for T gets a copy of the message.</summary>
        public override void Send<T>(T message, int channelId = Channels.Reliable)
        {
            if (this != NetworkServer.localConnection || !NetworkClient.active) return;
            NetworkClient.Deliver(MessageCopy.Of(message));
        }

        public override void Disconnect()
        {
            isReady = false;
            NetworkServer.OnDisconnected(this);
        }
    }

    public class LocalConnectionToClient : NetworkConnectionToClient
    {
        public LocalConnectionToClient() : base(0) { }
    }

    public abstract class NetworkConnectionToServer : NetworkConnection
    {
        protected NetworkConnectionToServer() : base(0) { }
    }

    public class LocalConnectionToServer : NetworkConnectionToServer
    {
        /// <summary>Client to server: the server's handler for T gets a copy, from the host's connection.</summary>
        public override void Send<T>(T message, int channelId = Channels.Reliable)
        {
            if (!NetworkServer.active || NetworkServer.localConnection == null) return;
            NetworkServer.Deliver(NetworkServer.localConnection, MessageCopy.Of(message));
        }

        public override void Disconnect()
        {
            isReady = false;
            NetworkClient.Disconnect();
        }
    }

    static class MessageCopy
    {
        public static T Of<T>(T message)
        {
            var writer = NetworkWriterPool.Get();
            writer.Write(message);
            var copy = new NetworkReader(writer.ToArray()).Read<T>();
            NetworkWriterPool.Return(writer);
            return copy;
        }
    }
}
