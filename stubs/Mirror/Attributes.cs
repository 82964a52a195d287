// Stand-in for Mirror (networking library): the attributes src/ marks its networked members with, Channels,
// NetworkMessage and TransportError. The weaver does not run; the attributes only carry their settings.
using System;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute
    {
        public string hook;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
        public bool requiresAuthority = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute
    {
        public int channel = Channels.Reliable;
        public bool includeOwner = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class TargetRpcAttribute : Attribute
    {
        public int channel = Channels.Reliable;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerCallbackAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientAttribute : Attribute { }

    public static class Channels
    {
        public const int Reliable = 0;
        public const int Unreliable = 1;
    }

    /// <summary>Marker for the structs sent with Send/RegisterHandler.</summary>
    public interface NetworkMessage { }

    public enum TransportError : byte
    {
    }
}
