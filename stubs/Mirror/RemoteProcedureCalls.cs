// Stand-in for Mirror (networking library): Mirror.RemoteCalls — the registry of the invokers the woven code
// registers for its [Command]/[ClientRpc]/[TargetRpc] methods, looked up by the method's full name.
using System;
using System.Collections.Generic;

namespace Mirror.RemoteCalls
{
    public delegate void RemoteCallDelegate(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection);

    public enum RemoteCallType
    {
        Command,
        ClientRpc
    }

    class Invoker
    {
        public Type componentType;
        public RemoteCallType callType;
        public RemoteCallDelegate function;
        public bool cmdRequiresAuthority;
    }

    public static class RemoteProcedureCalls
    {
        static readonly Dictionary<string, Invoker> remoteCallDelegates = new Dictionary<string, Invoker>();

        static void Register(Type componentType, string functionFullName, RemoteCallType callType, RemoteCallDelegate func, bool requiresAuthority)
        {
            if (remoteCallDelegates.TryGetValue(functionFullName, out Invoker old) && old.componentType != componentType)
                UnityEngine.Debug.LogError($"Function {old.componentType}.{functionFullName} and {componentType}.{functionFullName} have the same name.");
            remoteCallDelegates[functionFullName] = new Invoker
            {
                componentType = componentType,
                callType = callType,
                function = func,
                cmdRequiresAuthority = requiresAuthority
            };
        }

        public static void RegisterCommand(Type componentType, string functionFullName, RemoteCallDelegate func, bool requiresAuthority)
        {
            Register(componentType, functionFullName, RemoteCallType.Command, func, requiresAuthority);
        }

        public static void RegisterRpc(Type componentType, string functionFullName, RemoteCallDelegate func)
        {
            Register(componentType, functionFullName, RemoteCallType.ClientRpc, func, false);
        }

        /// <summary>
        /// Runs the registered invoker on the component, reading the arguments from the reader. As with a real message,
        /// an exception in the body is logged on the receiving side and the sender goes on.
        /// </summary>
        internal static bool Invoke(string functionFullName, RemoteCallType callType, NetworkReader reader, NetworkBehaviour component, NetworkConnectionToClient senderConnection)
        {
            if (!remoteCallDelegates.TryGetValue(functionFullName, out Invoker invoker) || invoker.callType != callType
                || !invoker.componentType.IsInstanceOfType(component))
            {
                UnityEngine.Debug.LogWarning($"Found no receiver for {callType} {functionFullName} on {component}");
                return false;
            }
            try { invoker.function(component, reader, senderConnection); }
            catch (Exception e) { UnityEngine.Debug.LogException(e); }
            return true;
        }
    }
}
