// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes by name. There are no scene files: the host
// registers what each scene holds (RegisterScene); a load destroys the objects not kept with DontDestroyOnLoad,
// builds the new scene's objects and raises sceneLoaded / activeSceneChanged.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene : IEquatable<Scene>
    {
        readonly string m_Name;
        internal Scene(string name) { m_Name = name; }
        public string name { get { return m_Name; } }
        public bool Equals(Scene other) { return m_Name == other.m_Name; }
        public override bool Equals(object obj) { return obj is Scene s && Equals(s); }
        public override int GetHashCode() { return m_Name?.GetHashCode() ?? 0; }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        static readonly List<(string name, AsyncOperation op)> s_Pending = new List<(string, AsyncOperation)>();
        static string s_Active = "";

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        /// <summary>Host entry: what scene `name` holds; `build` creates its objects when the scene loads.</summary>
        public static void RegisterScene(string name, Action build) { s_Builders[name] = build; }

        public static Scene GetActiveScene() { return new Scene(s_Active); }

        /// <summary>The load happens at the start of the next frame (EngineLoop.Step), as in Unity.</summary>
        public static void LoadScene(string sceneName) { s_Pending.Add((sceneName, null)); }

        // Runs at the start of a frame: the loads asked for before it.
        internal static void ProcessPending()
        {
            foreach (var p in s_Pending.ToArray())
            {
                if (p.op != null && !p.op.allowSceneActivation) continue;
                s_Pending.Remove(p);
                LoadNow(p.name);
                p.op?.Complete();
            }
        }

        static void LoadNow(string name)
        {
            var old = GetActiveScene();
            EngineLoop.DestroySceneObjects();
            s_Active = name;
            if (s_Builders.TryGetValue(name, out var build)) build?.Invoke();
            else Debug.LogWarning("Scene '" + name + "' has nothing registered (SceneManager.RegisterScene).");
            sceneLoaded?.Invoke(new Scene(name), LoadSceneMode.Single);
            activeSceneChanged?.Invoke(old, GetActiveScene());
        }

        internal static void ResetScenes() { s_Pending.Clear(); s_Active = ""; }
    }
}
