// Stand-in for the Unity engine (UnityEngine.Events): UnityAction delegates and UnityEvent invoke lists
// (AddListener/RemoveListener/RemoveAllListeners/Invoke run the listeners in the order they were added). The calls a
// scene or prefab serializes (UnityEditor.Events.UnityEventTools) run first; Instantiate copies them onto the copy's objects.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>An invoke list of delegates; listeners added while invoking run from the next Invoke on.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>A serialized call: a method of an object by name, with the event's arguments, none or a fixed one.</summary>
        [Serializable]
        internal class PersistentCall
        {
            public Object target;
            public string methodName;
            public bool hasArgument;
            public object argument;
        }

        private readonly List<Delegate> listeners = new List<Delegate>();
        private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        internal void AddPersistentCall(Delegate call, bool hasArgument, object argument)
        {
            if (!(call.Target is Object target)) throw new ArgumentException("A persistent call targets a UnityEngine.Object.");
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = call.Method.Name, hasArgument = hasArgument, argument = argument });
        }

        /// <summary>Runs the serialized calls whose object still lives (a dynamic call takes the event's arguments).</summary>
        protected void InvokePersistent(object[] args)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                if (!Object.IsAlive(call.target)) continue;
                object[] callArgs = !call.hasArgument ? args : call.argument == null ? new object[0] : new[] { call.argument };
                MethodInfo method = Array.Find(call.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
                    m => m.Name == call.methodName && m.GetParameters().Length == callArgs.Length);
                try { method.Invoke(call.target, callArgs); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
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
