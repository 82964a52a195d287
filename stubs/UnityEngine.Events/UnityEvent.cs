// Stand-in for the Unity engine (UnityEngine.Events): UnityAction delegates and UnityEvent invoke lists
// (AddListener/RemoveListener/RemoveAllListeners/Invoke run the listeners in the order they were added), and the
// editor's persistent listeners (UnityEditor.Events.UnityEventTools): a target object and its method's name, serialized
// with the event (Instantiate points them at the copies) and invoked before the runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>An invoke list of delegates; listeners added while invoking run from the next Invoke on.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [Serializable]
        private class PersistentCall
        {
            public Object target;
            public string methodName;
        }

        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        private readonly List<Delegate> listeners = new List<Delegate>();

        /// <summary>A listener kept with the event: its target must be an object of the scene or an asset.</summary>
        internal void AddPersistent(Delegate call)
        {
            if (!(call.Target is Object target))
            {
                throw new ArgumentException("A persistent listener's target must be a UnityEngine.Object.");
            }

            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = call.Method.Name });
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

        /// <summary>The persistent listeners whose target is alive, bound as delegates of the type given, then the runtime ones.</summary>
        protected Delegate[] Snapshot(Type delegateType)
        {
            var calls = new List<Delegate>();
            foreach (PersistentCall call in m_PersistentCalls)
            {
                if (call.target == null)
                {
                    continue;
                }

                calls.Add(Delegate.CreateDelegate(delegateType, call.target, call.methodName));
            }

            calls.AddRange(listeners);
            return calls.ToArray();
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
            foreach (Delegate call in Snapshot(typeof(UnityAction)))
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
            foreach (Delegate call in Snapshot(typeof(UnityAction<T0>)))
            {
                ((UnityAction<T0>)call)(arg0);
            }
        }
    }
}

namespace UnityEditor.Events
{
    using UnityEngine.Events;

    /// <summary>The editor's wiring of an event to a method of a scene object (a listener saved with the scene).</summary>
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call)
        {
            unityEvent.AddPersistent(call);
        }
    }
}
