// Stand-in for the Unity editor (UnityEditor.Events): UnityEventTools — the calls a scene or prefab serializes into a
// UnityEvent (a button's onClick set in the inspector). The host builds its scenes in code, as the editor would save them.
using UnityEngine.Events;

namespace UnityEditor.Events
{
    public static class UnityEventTools
    {
        /// <summary>A call to a method of a scene or prefab object (call.Target), taking the event's arguments.</summary>
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call) { unityEvent.AddPersistentCall(call, false, null); }

        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call) { unityEvent.AddPersistentCall(call, false, null); }

        /// <summary>A call without arguments, whatever the event passes.</summary>
        public static void AddVoidPersistentListener(UnityEventBase unityEvent, UnityAction call) { unityEvent.AddPersistentCall(call, true, null); }

        /// <summary>A call with a fixed int argument, whatever the event passes.</summary>
        public static void AddIntPersistentListener(UnityEventBase unityEvent, UnityAction<int> call, int argument) { unityEvent.AddPersistentCall(call, true, argument); }
    }
}
