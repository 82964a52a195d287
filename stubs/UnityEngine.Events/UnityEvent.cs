// Stand-in for the Unity engine (UnityEngine.Events): UnityAction delegates and UnityEvent invoke lists
// (AddListener/RemoveListener/RemoveAllListeners/Invoke run the listeners in the order they were added), and the
// persistent calls an editor sets (UnityEditor.Events.UnityEventTools): a target object and its method, serialized,
// so Instantiate copies them and points a target inside the copied hierarchy at its copy; Invoke runs them first.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>An invoke list of delegates; listeners added while invoking run from the next Invoke on.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [Serializable]
        internal class PersistentCall
        {
            public Object target;
            public string methodName;
        }

        private readonly List<Delegate> listeners = new List<Delegate>();
        private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        internal void AddPersistent(Delegate call)
        {
            m_PersistentCalls.Add(new PersistentCall { target = call.Target as Object, methodName = call.Method.Name });
        }

        /// <summary>Runs the persistent calls whose target still lives.</summary>
        protected void InvokePersistent(object[] args)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                if (!call.target) continue;
                MethodInfo method = call.target.GetType().GetMethod(call.methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, Array.ConvertAll(args, a => a == null ? typeof(object) : a.GetType()), null)
                    ?? Array.Find(call.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
                        m => m.Name == call.methodName && m.GetParameters().Length == args.Length);
                method?.Invoke(call.target, args);
            }
        }

        protected void Add(Delegate call)
        {
            if (call != null)
            {
                listeners.Add(call);
            }
        }

        protected void Remove(Delegate call)
        {
            int index = listeners.LastIndexOf(call);
            if (index >= 0)
            {
                listeners.RemoveAt(index);
            }
        }

        protected Delegate[] Snapshot()
        {
            return listeners.ToArray();
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);

        public void Invoke()
        {
            InvokePersistent(new object[0]);
            foreach (Delegate call in Snapshot())
            {
                ((UnityAction)call)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (Delegate call in Snapshot())
            {
                ((UnityAction<T0>)call)(arg0);
            }
        }
    }
}

namespace UnityEditor.Events
{
    /// <summary>The editor's way of wiring a serialized call (the target object and method of the delegate).</summary>
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEngine.Events.UnityEvent unityEvent, UnityEngine.Events.UnityAction call) { unityEvent.AddPersistent(call); }
        public static void AddPersistentListener<T0>(UnityEngine.Events.UnityEvent<T0> unityEvent, UnityEngine.Events.UnityAction<T0> call) { unityEvent.AddPersistent(call); }
    }
}
