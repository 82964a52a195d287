// Stand-in for the Unity engine (UnityEngine): Resources — returns what the host or a test registered under a path.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, List<Object>> s_ByPath = new Dictionary<string, List<Object>>();

        static string Norm(string path) { return (path ?? "").Replace('\\', '/').Trim('/'); }

        /// <summary>
        /// Registers an asset under a Resources path (without extension), as the project's Resources folder would hold it.
        /// A GameObject becomes a prefab (taken out of the scene, see EngineLoop.CreatePrefab).
        /// </summary>
        public static void Register(string path, Object asset)
        {
            if (asset is GameObject go) EngineLoop.MakeAsset(go);
            string key = Norm(path);
            if (!s_ByPath.TryGetValue(key, out var list)) s_ByPath[key] = list = new List<Object>();
            list.Add(asset);
        }

        internal static void Clear() { s_ByPath.Clear(); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            return s_ByPath.TryGetValue(Norm(path), out var list) ? list.FirstOrDefault(o => o && systemTypeInstance.IsInstanceOfType(o)) : null;
        }

        // Everything registered at the folder `path` or below it.
        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string key = Norm(path);
            return s_ByPath.Where(p => key.Length == 0 || p.Key == key || p.Key.StartsWith(key + "/"))
                .SelectMany(p => p.Value).Where(o => o && systemTypeInstance.IsInstanceOfType(o)).ToArray();
        }
    }

}
