// Stand-in for the Unity engine (UnityEngine): Instantiate — copies an object, its children and the components' fields;
// references to objects inside the copied hierarchy point to the copies; and the serialized fields Unity's serializer
// never leaves null, filled on new components and assets and on copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly s_Engine = typeof(Object).Assembly;

        internal static Object Clone(Object original, Transform parent, Vector3 position, Quaternion rotation)
        {
            return Clone(original, parent, false, true, position, rotation);
        }
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            return Clone(original, parent, worldPositionStays, false, default, default);
        }

        static Object Clone(Object original, Transform parent, bool worldStays, bool placed, Vector3 position, Quaternion rotation)
        {
            if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<object, object>());
                NewSerialized(copy);
                copy.m_Name = original.name + "(Clone)";
                if (copy is ScriptableObject so) { EngineLoop.RegisterAsset(so); so.AwakeAndEnable(); }
                return copy;
            }
            GameObject srcGo = original is Component oc ? oc.gameObject : (GameObject)original;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CreateShells(srcGo, map, true);
            root.m_Name = srcGo.name + "(Clone)";
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
                if (pair.Key is Component sc) { CopyFields(sc, (Component)pair.Value, map); NewSerialized(pair.Value); }

            // place the root
            Transform rt = root.m_Transform, st = srcGo.m_Transform;
            if (placed) { rt.SetParent(parent, false); rt.position = position; rt.rotation = rotation; }
            else if (parent != null)
            {
                if (worldStays) { rt.SetParent(parent, false); rt.position = st.position; rt.rotation = st.rotation; }
                else rt.SetParent(parent, false);
            }
            else { rt.m_LocalPosition = st.position; rt.m_LocalRotation = st.rotation; rt.m_LocalScale = st.lossyScale; }

            // awaken the copies: Awake + OnEnable on active ones
            root.m_ActiveSelf = false;
            root.SetActiveInternalForClone(srcGo.m_ActiveSelf);
            return original is Component ? (Object)map[original] : root;
        }

        static GameObject CreateShells(GameObject src, Dictionary<object, object> map, bool isRoot)
        {
            bool rect = src.m_Transform is RectTransform;
            var go = new GameObject(src.name, rect ? new[] { typeof(RectTransform) } : new Type[0]);
            if (!isRoot) EngineLoop.RootRemoved(go.m_Transform);
            go.tag = src.tag; go.layer = src.layer;
            go.m_ActiveSelf = false; // components get added without messages; activated at the end
            map[src] = go;
            map[src.m_Transform] = go.m_Transform;
            var t = go.m_Transform; var s = src.m_Transform;
            t.m_LocalPosition = s.m_LocalPosition; t.m_LocalRotation = s.m_LocalRotation; t.m_LocalScale = s.m_LocalScale;
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.m_GameObject = go;
                go.m_Components.Add(nc);
                if (c is Behaviour b) ((Behaviour)nc).m_Enabled = b.m_Enabled;
                map[c] = nc;
            }
            foreach (var child in s.m_Children)
            {
                var cg = CreateShells(child.m_GameObject, map, false);
                cg.m_ActiveSelf = child.m_GameObject.m_ActiveSelf;
                cg.m_Transform.m_Parent = t;
                t.m_Children.Add(cg.m_Transform);
            }
            return go;
        }

        static object Element(object e, Dictionary<object, object> map, int depth)
        {
            object c = CopyValue(e, map, depth + 1);
            return c == Skip ? null : c;
        }

        static bool Serialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0) return false;
            if (f.DeclaringType.Assembly == s_Engine) return true;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false) || f.IsDefined(typeof(SerializeReference), false);
        }

        /// <summary>
        /// Unity's serializer never leaves a serialized field of an array, a List or a [Serializable] class (an
        /// AnimationCurve, a Gradient, a UnityEvent, the game's own) null: a new component or asset, and a copy, get an
        /// empty or new one, and the class instances' own fields get theirs in turn. [SerializeReference] fields stay null.
        /// </summary>
        internal static void NewSerialized(object o) { NewSerialized(o, 0); }

        static readonly Dictionary<Type, FieldInfo[]> s_Fillable = new Dictionary<Type, FieldInfo[]>();

        static void NewSerialized(object o, int depth)
        {
            foreach (var f in Fillable(o.GetType()))
            {
                object v = f.GetValue(o);
                if (v == null)
                {
                    Type t = f.FieldType;
                    v = t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : NewInstance(t);
                    f.SetValue(o, v);
                }
                // Filling stops below depth 7 here, while Unity's serializer goes down to depth
                // 10.
                if (depth >= 7) continue;
                if (v is IList list)
                {
                    foreach (var e in list) if (e != null && SerializableClass(e.GetType())) NewSerialized(e, depth + 1);
                }
                else if (SerializableClass(v.GetType())) NewSerialized(v, depth + 1);
            }
        }

        /// <summary>The type's serialized fields (the game's, not the stand-ins' own) that Unity would never leave null.</summary>
        static FieldInfo[] Fillable(Type type)
        {
            lock (s_Fillable)
            {
                if (s_Fillable.TryGetValue(type, out var known)) return known;
                var fields = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                {
                    if (t.Assembly == s_Engine) continue;
                    foreach (var f in t.GetFields(Flags))
                    {
                        if (!Serialized(f) || f.IsDefined(typeof(SerializeReference), false)) continue;
                        Type ft = f.FieldType;
                        bool list = ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>);
                        if ((ft.IsArray && ft.GetArrayRank() == 1 && SerializableElement(ft.GetElementType()))
                            || (list && SerializableElement(ft.GetGenericArguments()[0])) || SerializableClass(ft))
                            fields.Add(f);
                    }
                }
                return s_Fillable[type] = fields.ToArray();
            }
        }

        static bool SerializableClass(Type t)
        {
            return t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
                && t.Assembly != typeof(object).Assembly && t.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool SerializableElement(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || SerializableClass(t)
                || (t.IsValueType && (t.Assembly == s_Engine || t.IsDefined(typeof(SerializableAttribute), false)) && t.Assembly != typeof(object).Assembly);
        }

        static object NewInstance(Type t)
        {
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Flags))
                {
                    if (!Serialized(f)) continue;
                    object v = CopyValue(f.GetValue(src), map, 0);
                    if (v != Skip) f.SetValue(dst, v);
                }
        }

        // Unity serializes neither delegates nor other plain (non-[Serializable]) class instances: the copy keeps its own.
        static readonly object Skip = new object();

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object uo) return map.TryGetValue(uo, out var m) ? m : uo;
            Type t = v.GetType();
            // Copying stops past depth 7 here and keeps the original reference, while Unity's
            // serializer goes down to depth 10.
            if (t.IsPrimitive || t.IsEnum || v is string || depth > 7) return v;
            if (v is Array arr)
            {
                Type et = t.GetElementType();
                if (et.IsPrimitive || et.IsEnum) return arr.Clone();
                var na = Array.CreateInstance(et, arr.Length);
                for (int i = 0; i < arr.Length; i++) na.SetValue(Element(arr.GetValue(i), map, depth), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var src = (IList)v; var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in src) nl.Add(Element(e, map, depth));
                return nl;
            }
            if (t.IsValueType) return v;
            if (v is Delegate) return Skip;
            if (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly)
            {
                // A [Serializable] instance reached twice maps to one shared copy here, unlike
                // Unity, whose serializer (without [SerializeReference]) gives each field its own
                // copy.
                if (map.TryGetValue(v, out var done)) return done;
                var copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
                map[v] = copy;
                CopyFields(v, copy, map);
                return copy;
            }
            return Skip;
        }
    }
}
