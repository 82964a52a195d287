// Stand-in for the Unity engine (UnityEngine): Transform — hierarchy, local/world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform m_Parent;
        [NonSerialized] internal readonly List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition = Vector3.zero;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;

        internal Transform() { }

        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
        public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { m_LocalRotation = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { return m_Parent != null ? m_Parent.TransformPoint(m_LocalPosition) : m_LocalPosition; }
            set { m_LocalPosition = m_Parent != null ? m_Parent.InverseTransformPoint(value) : value; }
        }
        public Quaternion rotation
        {
            get { return m_Parent != null ? m_Parent.MatrixRotation() * m_LocalRotation : m_LocalRotation; }
            set { m_LocalRotation = m_Parent != null ? Quaternion.Inverse(m_Parent.MatrixRotation()) * value : value; }
        }

        /// <summary>
        /// The rotation of this transform's world matrix, its scale left out: the rotations' product, or under a mirroring
        /// scale (an odd number of negative axes) a half turn about y more, as the engine reads it: a child of a flipped
        /// parent turned to an angle in the world points that way.
        /// </summary>
        Quaternion MatrixRotation()
        {
            Vector3 s = lossyScale;
            if (s.x * s.y * s.z >= 0f) return rotation;
            Vector3 o = TransformPoint(Vector3.zero);
            Vector3 x = (TransformPoint(Vector3.right) - o).normalized, y = (TransformPoint(Vector3.up) - o).normalized;
            Vector3 z = -(TransformPoint(Vector3.forward) - o).normalized;
            float trace = x.x + y.y + z.z;
            if (trace > 0f)
            {
                float k = MathF.Sqrt(trace + 1f) * 2f;
                return new Quaternion((y.z - z.y) / k, (z.x - x.z) / k, (x.y - y.x) / k, 0.25f * k);
            }
            if (x.x > y.y && x.x > z.z)
            {
                float k = MathF.Sqrt(1f + x.x - y.y - z.z) * 2f;
                return new Quaternion(0.25f * k, (y.x + x.y) / k, (z.x + x.z) / k, (y.z - z.y) / k);
            }
            if (y.y > z.z)
            {
                float k = MathF.Sqrt(1f + y.y - x.x - z.z) * 2f;
                return new Quaternion((y.x + x.y) / k, 0.25f * k, (z.y + y.z) / k, (z.x - x.z) / k);
            }
            float m = MathF.Sqrt(1f + z.z - x.x - y.y) * 2f;
            return new Quaternion((z.x + x.z) / m, (z.y + y.z) / m, 0.25f * m, (x.y - y.x) / m);
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale
        {
            get { return m_Parent != null ? Vector3.Scale(m_Parent.lossyScale, m_LocalScale) : m_LocalScale; }
        }

        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }


        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = m_LocalRotation * Vector3.Scale(m_LocalScale, p) + m_LocalPosition;
            return m_Parent != null ? m_Parent.TransformPoint(v) : v;
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = m_Parent != null ? m_Parent.InverseTransformPoint(p) : p;
            return DivideScale(Quaternion.Inverse(m_LocalRotation) * (v - m_LocalPosition), m_LocalScale);
        }
        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }

        static Vector3 DivideScale(Vector3 v, Vector3 s)
        {
            return new Vector3(s.x == 0f ? 0f : v.x / s.x, s.y == 0f ? 0f : v.y / s.y, s.z == 0f ? 0f : v.z / s.z);
        }

        public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.World ? translation : TransformDirection(translation);
        }
        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) m_LocalRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z), Space.Self); }

        // Hierarchy
        public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
        public Transform root { get { Transform t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
        public int childCount { get { return m_Children.Count; } }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_Parent) return;
            for (Transform t = p; t != null; t = t.m_Parent) if (t == this) return;
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            bool wasActive = m_GameObject.activeInHierarchy;
            // An object taken out to the root stays in its scene: one under a DontDestroyOnLoad root stays kept.
            bool kept = root.m_GameObject.m_DontDestroyOnLoad;
            if (m_Parent != null) m_Parent.m_Children.Remove(this);
            else EngineLoop.RootRemoved(this);
            m_Parent = p;
            if (p != null) p.m_Children.Add(this);
            else { m_GameObject.m_DontDestroyOnLoad = kept; EngineLoop.RootAdded(this); }
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                m_LocalScale = p != null ? DivideScale(ws, p.lossyScale) : ws;
            }
            bool isActive = m_GameObject.activeInHierarchy;
            if (wasActive != isActive) EngineLoop.OnHierarchyActiveChanged(m_GameObject, isActive);
        }

        public Transform GetChild(int index) { return m_Children[index]; }
        public Transform Find(string n)
        {
            if (n == null) return null;
            Transform cur = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (var c in cur.m_Children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                cur = next;
            }
            return cur;
        }
        public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.m_Parent) if (t == p) return true; return false; }

        List<Transform> Siblings { get { return m_Parent != null ? m_Parent.m_Children : EngineLoop.SiblingsOfRoot(this); } }
        public int GetSiblingIndex() { return Siblings.IndexOf(this); }
        public void SetSiblingIndex(int index)
        {
            var s = Siblings; s.Remove(this);
            s.Insert(Math.Max(0, Math.Min(index, s.Count)), this);
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }

        // Moves children and local values into a replacing transform (AddComponent<RectTransform>).
        internal void MoveInto(Transform t)
        {
            t.m_LocalPosition = m_LocalPosition; t.m_LocalRotation = m_LocalRotation; t.m_LocalScale = m_LocalScale;
            t.m_Parent = m_Parent;
            var sib = Siblings; int i = sib.IndexOf(this); if (i >= 0) sib[i] = t;
            foreach (var c in m_Children) { c.m_Parent = t; t.m_Children.Add(c); }
            m_Children.Clear();
        }
    }
}
