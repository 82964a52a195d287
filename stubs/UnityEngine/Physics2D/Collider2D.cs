// Stand-in for the Unity engine (UnityEngine): Collider2D, the base of the 2D colliders. Its shape in world space
// follows the Transform (position, rotation, scale); the Physics2D queries read it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        [SerializeField] private Vector2 m_Offset;
        [SerializeField] private bool m_IsTrigger;

        [NonSerialized] private List<Shape2D> cachedShapes;
        [NonSerialized] private Vector2 cachedOrigin, cachedEx, cachedEy;
        [NonSerialized] private int cachedVersion;

        static Collider2D()
        {
            Physics2D.RegisterStep();
        }

        public Vector2 offset
        {
            get => m_Offset;
            set { m_Offset = value; ShapeChanged(); }
        }

        /// <summary>The body on this object or the nearest one above it.</summary>
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>(true);

        public bool isTrigger
        {
            get => m_IsTrigger;
            set => m_IsTrigger = value;
        }

        // The world-space box around the shape; z is the Transform's, with no depth.
        public Bounds bounds
        {
            get
            {
                var shapes = WorldShapes();
                Vector2 min = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
                Vector2 max = new Vector2(float.NegativeInfinity, float.NegativeInfinity);
                foreach (var s in shapes)
                {
                    if (s.IsEmpty) continue;
                    min = new Vector2(Math.Min(min.x, s.Min.x), Math.Min(min.y, s.Min.y));
                    max = new Vector2(Math.Max(max.x, s.Max.x), Math.Max(max.y, s.Max.y));
                }
                float z = transform != null ? transform.position.z : 0f;
                if (float.IsInfinity(min.x))
                {
                    Vector2 p = transform != null ? (Vector2)transform.position : Vector2.zero;
                    return new Bounds(new Vector3(p.x, p.y, z), Vector3.zero);
                }
                Vector2 c = (min + max) * 0.5f, size = max - min;
                return new Bounds(new Vector3(c.x, c.y, z), new Vector3(size.x, size.y, 0f));
            }
        }

        public bool OverlapPoint(Vector2 point)
        {
            foreach (var s in WorldShapes())
                if (s.ContainsPoint(point)) return true;
            return false;
        }

        // The point of the collider nearest to position (position itself when inside).
        public Vector2 ClosestPoint(Vector2 position)
        {
            Vector2 best = position;
            float bestD = float.PositiveInfinity;
            foreach (var s in WorldShapes())
            {
                if (s.IsEmpty) continue;
                Vector2 c = s.ClosestPoint(position);
                float d = (c - position).sqrMagnitude;
                if (d < bestD)
                {
                    bestD = d;
                    best = c;
                }
            }
            return best;
        }

        // The other enabled colliders that overlap this one and pass the filter.
        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results)
        {
            if (results == null) return 0;
            int count = 0;
            foreach (var other in Physics2D.LiveColliders())
            {
                if (count >= results.Length) break;
                if (other == this || !contactFilter.Passes(other)) continue;
                if (Physics2D.CollidersOverlap(WorldShapes(), other.WorldShapes())) results[count++] = other;
            }
            return count;
        }

        // Moves this collider's shape along direction and reports what it meets, nearest first.
        public int Cast(Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance, bool ignoreSiblingColliders)
        {
            if (results == null) return 0;
            Vector2 origin = transform != null ? (Vector2)transform.position : Vector2.zero;
            var hits = Physics2D.SweepAll(WorldShapes(), origin, direction, distance,
                c => c != this && !(ignoreSiblingColliders && c.gameObject == gameObject) && contactFilter.Passes(c));
            return Physics2D.CopyHits(hits, results);
        }

        // The shapes in local space (collider units, offset applied); each collider type builds its own.
        internal virtual void BuildLocalShapes(Func<Vector2, Vector2> toWorld, float scale, List<Shape2D> into) { }

        // Changes when the shape's source (e.g. a tile map) changes, so the cached world shapes are rebuilt.
        internal virtual int ShapeVersion => 0;

        internal void ShapeChanged() => cachedShapes = null;

        internal List<Shape2D> WorldShapes()
        {
            Transform t = transform;
            Vector2 origin = Vector2.zero, ex = Vector2.right, ey = Vector2.up;
            if (t != null)
            {
                Vector3 o = t.TransformPoint(Vector3.zero);
                origin = o;
                ex = (Vector2)t.TransformPoint(Vector3.right) - origin;
                ey = (Vector2)t.TransformPoint(Vector3.up) - origin;
            }
            int version = ShapeVersion;
            if (cachedShapes != null && origin.Equals(cachedOrigin) && ex.Equals(cachedEx) && ey.Equals(cachedEy) && version == cachedVersion) return cachedShapes;
            cachedVersion = version;
            cachedOrigin = origin;
            cachedEx = ex;
            cachedEy = ey;
            var shapes = new List<Shape2D>();
            float scale = Math.Max(ex.magnitude, ey.magnitude);
            BuildLocalShapes(p => origin + ex * p.x + ey * p.y, scale, shapes);
            cachedShapes = shapes;
            return shapes;
        }
    }
}
