// Stand-in for the Unity engine (UnityEngine): coroutines and yield instructions, run on the stand-in's clock.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Root;
        internal string MethodName;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal bool Done;
        internal object Waiting;      // what the coroutine waits for
        internal float ResumeAt;
        internal int YieldFrame;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntil = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0f) m_WaitUntil = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntil;
                if (!wait) m_WaitUntil = -1f;
                return wait;
            }
        }
        public override void Reset() { m_WaitUntil = -1f; }
    }

    internal static class Coroutines
    {
        internal static readonly List<Coroutine> All = new List<Coroutine>();
        const int NextFrame = 0, EndOfFrame = 1, Fixed = 2;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            // A null routine gives null here, while Unity's StartCoroutine throws a
            // NullReferenceException.
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { Owner = owner, Root = routine, MethodName = methodName };
            co.Stack.Push(routine);
            All.Add(co);
            Advance(co);
            return co;
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (var co in All.ToArray())
                if (co.Owner == (object)owner && !co.Done && match(co)) Finish(co);
        }

        static void Finish(Coroutine co) { co.Done = true; co.Stack.Clear(); All.Remove(co); }

        // Runs the coroutine until it yields something to wait for, or ends.
        static void Advance(Coroutine co)
        {
            while (!co.Done)
            {
                if (!Object.IsAlive(co.Owner) || !co.Owner.gameObject.activeInHierarchy) { Finish(co); return; }
                if (co.Stack.Count == 0) { Finish(co); ResumeWaiters(co); return; }
                IEnumerator top = co.Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(co); return; }
                if (co.Done) return;
                if (!moved) { co.Stack.Pop(); continue; }
                object y = top.Current;
                co.YieldFrame = Time.frameCount;
                if (y is IEnumerator nested) { co.Stack.Push(nested); continue; }
                if (y is WaitForSeconds ws) { co.Waiting = ws; co.ResumeAt = Time.time + ws.Seconds; return; }
                if (y is WaitForEndOfFrame) { co.Waiting = EndOfFrame; return; }
                if (y is WaitForFixedUpdate) { co.Waiting = Fixed; return; }
                if (y is Coroutine other) { if (other.Done) continue; co.Waiting = other; return; }
                if (y is AsyncOperation op) { if (op.isDone) continue; co.Waiting = op; return; }
                co.Waiting = NextFrame;
                return;
            }
        }

        // A coroutine that yielded this one goes on in the same frame, as soon as this one ends.
        static void ResumeWaiters(Coroutine done)
        {
            foreach (var w in All.ToArray())
                if (!w.Done && w.Waiting == done) Advance(w);
        }

        static bool Ready(Coroutine co, int phase)
        {
            switch (co.Waiting)
            {
                case int k: return k == phase && (phase != NextFrame || co.YieldFrame < Time.frameCount);
                case WaitForSeconds _: return phase == NextFrame && Time.time >= co.ResumeAt;
                case Coroutine other: return phase == NextFrame && other.Done;
                case AsyncOperation op: return phase == NextFrame && op.isDone;
            }
            return phase == NextFrame;
        }

        internal static void Run(int phase)
        {
            foreach (var co in All.ToArray())
            {
                if (co.Done) continue;
                if (!Object.IsAlive(co.Owner) || !co.Owner.gameObject.activeInHierarchy) { Finish(co); continue; }
                if (Ready(co, phase)) Advance(co);
            }
        }
        internal static void RunUpdate() { Run(NextFrame); }
        internal static void RunEndOfFrame() { Run(EndOfFrame); }
        internal static void RunFixed() { Run(Fixed); }
        internal static void StopAllOf(MonoBehaviour mb) { Stop(mb, c => true); }
    }

    internal static class Invokes
    {
        sealed class Entry { public MonoBehaviour Owner; public string Method; public float Time; public float Rate; }
        static readonly List<Entry> s_All = new List<Entry>();

        internal static void Add(MonoBehaviour mb, string method, float delay, float rate)
        {
            s_All.Add(new Entry { Owner = mb, Method = method, Time = UnityEngine.Time.time + Math.Max(0f, delay), Rate = rate });
        }
        internal static void Cancel(MonoBehaviour mb, string method)
        {
            s_All.RemoveAll(e => e.Owner == (object)mb && (method == null || e.Method == method));
        }
        internal static void Run()
        {
            foreach (var e in s_All.ToArray())
            {
                if (!Object.IsAlive(e.Owner)) { s_All.Remove(e); continue; }
                if (UnityEngine.Time.time < e.Time || !s_All.Contains(e)) continue;
                // A rate of zero or less runs the method once here, while Unity's InvokeRepeating
                // rejects such a rate with an exception.
                if (e.Rate > 0f) e.Time += e.Rate; else s_All.Remove(e);
                Messages.Call(e.Owner, e.Method);
            }
        }
        internal static void Clear() { s_All.Clear(); }
    }
}
