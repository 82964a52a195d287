// Stand-in for the Unity engine (UnityEngine): Resources — returns what the host or a test registered under a path; where
// nothing is registered at a path, the asset stored as JSON at <path>.json in the Resources folder (UNITY_RESOURCES_PATH, else
// Resources beside the program).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, List<Object>> s_ByPath = new Dictionary<string, List<Object>>();
        static readonly Dictionary<string, Object> s_FromFiles = new Dictionary<string, Object>();

        static string Norm(string path) { return (path ?? "").Replace('\\', '/').Trim('/'); }

        static string Folder { get { return Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH") ?? Path.Combine(AppContext.BaseDirectory, "Resources"); } }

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

        internal static void Clear() { s_ByPath.Clear(); s_FromFiles.Clear(); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            string key = Norm(path);
            foreach (Object o in s_ByPath.TryGetValue(key, out var list) ? list : new List<Object>())
            {
                if (o && systemTypeInstance.IsInstanceOfType(o)) return o;
                // A component type loads the component on the prefab.
                if (o is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance) && go.GetComponent(systemTypeInstance)) return go.GetComponent(systemTypeInstance);
            }
            return FromFile(key, systemTypeInstance);
        }

        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string key = Norm(path);
            Object[] assets = s_ByPath.Where(p => key.Length == 0 || p.Key == key || p.Key.StartsWith(key + "/")).SelectMany(p => p.Value).ToArray();
            // The shipped assets of the folder first, but for a path where one is registered.
            string folder = Path.Combine(Folder, key);
            if (Directory.Exists(folder))
                assets = Directory.EnumerateFiles(folder, "*.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                    .Select(f => Norm(Path.ChangeExtension(Path.GetRelativePath(Folder, f), null))).Where(k => !s_ByPath.ContainsKey(k))
                    .Select(k => FromFile(k, systemTypeInstance)).Concat(assets).ToArray();
            return assets.Where(o => o && systemTypeInstance.IsInstanceOfType(o)).ToArray();
        }

        /// <summary>
        /// The ScriptableObject stored at Folder/key.json: of the requested type, or of the class its "$type" names. Its fields
        /// (public and [SerializeField]) are filled from the JSON; a UnityEngine.Object field holds the Resources path of
        /// another asset. Cached under its path once read.
        /// </summary>
        static Object FromFile(string key, Type type)
        {
            if (s_FromFiles.TryGetValue(key, out Object cached)) return type.IsInstanceOfType(cached) ? cached : null;
            string file = Path.Combine(Folder, key + ".json");
            if (!File.Exists(file)) return null;
            JObject json = JObject.Parse(File.ReadAllText(file));
            string typeName = (string)json["$type"];
            json.Remove("$type");
            Type assetType = typeName == null ? type
                : AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
            if (assetType == null || assetType.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(assetType) || !type.IsAssignableFrom(assetType))
                return null;

            var asset = (ScriptableObject)Activator.CreateInstance(assetType, true);
            Cloner.NewSerialized(asset);
            asset.name = Path.GetFileName(key);
            s_FromFiles[key] = asset;
            using (JsonReader reader = json.CreateReader()) JsonSerializer.Create(s_Settings).Populate(reader, asset);
            asset.AwakeAndEnable();
            return asset;
        }

        static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = new JsonUtility.UnityFieldsResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Converters = { new AssetPathConverter() },
        };

        /// <summary>Reads a UnityEngine.Object written as its Resources path.</summary>
        sealed class AssetPathConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) { return typeof(Object).IsAssignableFrom(objectType); }
            public override bool CanWrite { get { return false; } }
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { throw new NotSupportedException(); }
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                object path = reader.Value;
                reader.Skip();
                return path is string p ? Load(p, objectType) : null;
            }
        }
    }

}
