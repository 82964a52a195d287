// Stand-in for the Unity engine (UnityEngine): the player loop. The host steps frames through EngineLoop.Step;
// it keeps every object, runs the MonoBehaviour messages in Unity's order, coroutines, Invoke, the animators (after
// Update) and end-of-frame Destroy.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<GameObject> s_Objects = new List<GameObject>();
        internal static readonly List<Transform> Roots = new List<Transform>();
        static readonly List<Transform> s_AssetRoots = new List<Transform>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<(Object obj, float time)> s_Destroy = new List<(Object, float)>();
        static readonly List<Object> s_Assets = new List<Object>();

        /// <summary>Frame time used by Step() (seconds, unscaled). Default 1/60.</summary>
        public static float FrameTime { get; set; } = 1f / 60f;

        /// <summary>Runs before each FixedUpdate pass's physics step (set by the physics stand-in, if it simulates).</summary>
        internal static Action PhysicsStep;
        /// <summary>Called by Reset so other stand-ins can clear their state.</summary>
        public static event Action OnReset;

        internal static bool InFixed;
        static readonly List<Func<bool>> s_Pending = new List<Func<bool>>();

        /// <summary>Work finished off the frame loop (a web request): polled each frame until it returns true.</summary>
        internal static void AddPending(Func<bool> poll) { if (!poll()) s_Pending.Add(poll); }
        static void RunPending() { foreach (var p in s_Pending.ToArray()) if (p()) s_Pending.Remove(p); }

        public static void Step() { Step(FrameTime); }

        public static void Step(float deltaTime)
        {
            Time.BeginFrame(deltaTime);
            SceneManagement.SceneManager.ProcessPending();
            RunPending();

            // Fixed steps so that fixedTime catches up with time.
            int steps = 0;
            // At most 20 fixed steps run in one Step here, so if the clock has run further ahead
            // the remaining steps are left for later frames; Unity bounds this catch-up by
            // Time.maximumDeltaTime rather than by a count of steps.
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-6f && steps++ < 20)
            {
                Time.AdvanceFixed();
                RunStarts();
                InFixed = true;
                try
                {
                    Broadcast("FixedUpdate");
                    PhysicsStep?.Invoke();
                    Coroutines.RunFixed();
                }
                finally { InFixed = false; }
            }

            RunStarts();
            Broadcast("Update");
            Invokes.Run();
            Coroutines.RunUpdate();
            Animator.UpdateAll(Time.deltaTime);
            Broadcast("LateUpdate");
            Coroutines.RunEndOfFrame();
            ProcessDestroy();
        }

        /// <summary>Destroys every object and clears clock, registries, PlayerPrefs, scenes (for tests).</summary>
        public static void Reset()
        {
            foreach (var t in Roots.Concat(s_AssetRoots).ToArray()) if (Object.IsAlive(t)) DestroyNow(t.gameObject);
            foreach (var a in s_Assets.ToArray()) DestroyNow(a);
            s_Objects.Clear(); Roots.Clear(); s_AssetRoots.Clear(); s_Behaviours.Clear(); s_Destroy.Clear(); s_Assets.Clear();
            Coroutines.All.Clear(); Invokes.Clear(); s_Pending.Clear(); Animator.Clear();
            Application.ResetState();
            Time.ResetClock();
            PlayerPrefs.DeleteAll();
            Resources.Clear();
            SceneManagement.SceneManager.ResetScenes();
            OnReset?.Invoke();
        }

        /// <summary>
        /// A prefab built in code: a GameObject outside the scene (not found, no messages, activeInHierarchy false), with
        /// the given components. Instantiate makes live copies of it. Resources.Register turns a GameObject into one too.
        /// </summary>
        public static GameObject CreatePrefab(string name, params Type[] components)
        {
            var go = new GameObject(name);
            MakeAsset(go);
            foreach (var t in components) go.AddComponent(t);
            return go;
        }

        internal static void MakeAsset(GameObject go)
        {
            var root = go.transform.root;
            if (root.m_GameObject.m_IsAsset) return;
            if (root.m_GameObject.activeInHierarchy) OnHierarchyActiveChanged(root.m_GameObject, false);
            root.m_GameObject.m_IsAsset = true;
            Roots.Remove(root);
            s_AssetRoots.Add(root);
        }

        static bool InScene(GameObject g) { return !g.m_Destroyed && !g.m_Transform.root.m_GameObject.m_IsAsset; }

        // --- registry ---
        internal static void Register(GameObject go) { s_Objects.Add(go); Roots.Add(go.transform); }
        internal static void RegisterAsset(Object o) { s_Assets.Add(o); }
        internal static void RootRemoved(Transform t) { Roots.Remove(t); s_AssetRoots.Remove(t); }
        internal static void RootAdded(Transform t)
        {
            if (t.m_GameObject.m_Destroyed) return;
            if (t.m_GameObject.m_IsAsset) s_AssetRoots.Add(t); else Roots.Add(t);
        }
        internal static List<Transform> SiblingsOfRoot(Transform t) { return t.m_GameObject.m_IsAsset ? s_AssetRoots : Roots; }
        internal static IEnumerable<GameObject> AllGameObjects() { return s_Objects.Where(InScene).ToArray(); }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            if (type == typeof(GameObject))
                return AllGameObjects().Where(g => includeInactive || g.activeInHierarchy).Cast<Object>().ToList();
            var found = new List<Object>();
            foreach (var go in AllGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (var c in go.m_Components)
                    if (!c.m_Destroyed && type.IsInstanceOfType(c) && (includeInactive || !(c is Behaviour b) || b.enabled)) found.Add(c);
            }
            foreach (var a in s_Assets) if (!a.m_Destroyed && type.IsInstanceOfType(a)) found.Add(a);
            return found;
        }

        // --- messages ---
        static void Broadcast(string message)
        {
            foreach (var mb in s_Behaviours.ToArray())
                if (mb.m_Started && mb.isActiveAndEnabled) Messages.Call(mb, message);
        }

        /// <summary>Application.Quit: OnApplicationQuit to every behaviour of the scene's active objects.</summary>
        internal static void SendApplicationQuit()
        {
            foreach (var mb in s_Behaviours.ToArray())
                if (!mb.m_Destroyed && mb.m_GameObject.activeInHierarchy) Messages.Call(mb, "OnApplicationQuit");
        }

        static void RunStarts()
        {
            foreach (var mb in s_Behaviours.ToArray())
            {
                if (mb.m_Started || !mb.m_Awoken || !mb.isActiveAndEnabled) continue;
                mb.m_Started = true;
                Messages.Call(mb, "Start");
            }
        }

        static void Awake(MonoBehaviour mb)
        {
            if (mb.m_Awoken) return;
            mb.m_Awoken = true;
            Messages.Call(mb, "Awake");
        }

        static void Enable(MonoBehaviour mb)
        {
            if (mb.m_EnableCalled || !mb.isActiveAndEnabled) return;
            mb.m_EnableCalled = true;
            Messages.Call(mb, "OnEnable");
        }

        static void Disable(MonoBehaviour mb)
        {
            if (!mb.m_EnableCalled) return;
            mb.m_EnableCalled = false;
            Messages.Call(mb, "OnDisable");
        }

        internal static void Track(MonoBehaviour mb) { if (!s_Behaviours.Contains(mb)) s_Behaviours.Add(mb); }

        internal static void OnComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            s_Behaviours.Add(mb);
            if (!c.m_GameObject.activeInHierarchy) return;
            Awake(mb);
            if (Object.IsAlive(mb) && mb.isActiveAndEnabled) Enable(mb);
        }

        internal static void OnEnabledChanged(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || !mb.m_Awoken) return;
            if (mb.isActiveAndEnabled) Enable(mb); else Disable(mb);
        }

        static IEnumerable<MonoBehaviour> BehavioursIn(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray()) if (c is MonoBehaviour mb && !mb.m_Destroyed) yield return mb;
            foreach (var child in go.m_Transform.m_Children.ToArray())
                foreach (var mb in BehavioursIn(child.m_GameObject)) yield return mb;
        }

        internal static void OnHierarchyActiveChanged(GameObject go, bool active)
        {
            if (active)
            {
                foreach (var mb in BehavioursIn(go).ToArray())
                {
                    if (mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy) continue;
                    Awake(mb);
                    if (mb.isActiveAndEnabled) Enable(mb);
                }
            }
            else
            {
                foreach (var mb in BehavioursIn(go).ToArray())
                {
                    Disable(mb);
                    Coroutines.StopAllOf(mb);
                }
            }
        }

        // --- destroy ---
        internal static void QueueDestroy(Object obj, float delay)
        {
            if (!Object.IsAlive(obj) || obj.m_DestroyQueued && delay <= 0f) return;
            if (delay <= 0f) obj.m_DestroyQueued = true;
            s_Destroy.Add((obj, Time.time + Math.Max(0f, delay)));
        }

        static void ProcessDestroy()
        {
            var due = s_Destroy.Where(d => d.time <= Time.time).ToList();
            foreach (var d in due) s_Destroy.Remove(d);
            foreach (var d in due) DestroyNow(d.obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            if (obj is GameObject go) { DestroyGameObject(go); return; }
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted; destroy the GameObject instead."); return; }
            if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    Disable(mb);
                    if (mb.m_Awoken) Messages.Call(mb, "OnDestroy");
                    Coroutines.StopAllOf(mb); Invokes.Cancel(mb, null);
                    s_Behaviours.Remove(mb);
                }
                c.m_Destroyed = true;
                c.m_GameObject?.m_Components.Remove(c);
                return;
            }
            if (obj is ScriptableObject) { Messages.Call(obj, "OnDisable"); Messages.Call(obj, "OnDestroy"); }
            obj.m_Destroyed = true;
            s_Assets.Remove(obj);
        }

        static void DestroyGameObject(GameObject go)
        {
            var mbs = BehavioursIn(go).ToArray();
            foreach (var mb in mbs) Disable(mb);
            foreach (var mb in mbs) if (!mb.m_Destroyed && mb.m_Awoken) Messages.Call(mb, "OnDestroy");
            if (go.m_Destroyed) return;
            var t = go.m_Transform;
            if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t); else RootRemoved(t);
            t.m_Parent = null;
            MarkDestroyed(go);
        }

        static void MarkDestroyed(GameObject go)
        {
            foreach (var child in go.m_Transform.m_Children.ToArray()) MarkDestroyed(child.m_GameObject);
            foreach (var c in go.m_Components)
            {
                c.m_Destroyed = true;
                if (c is MonoBehaviour mb) { Coroutines.StopAllOf(mb); Invokes.Cancel(mb, null); s_Behaviours.Remove(mb); }
            }
            go.m_Destroyed = true;
            s_Objects.Remove(go);
        }

        /// <summary>Scene change: destroys the root objects that are not kept with DontDestroyOnLoad.</summary>
        internal static void DestroySceneObjects()
        {
            foreach (var t in Roots.ToArray())
                if (!t.m_GameObject.m_DontDestroyOnLoad) DestroyNow(t.m_GameObject);
        }
    }
}
