// Stand-in for the Unity engine (UnityEngine): Physics2D, the 2D queries (rays, shape casts, overlaps) computed from
// the shapes of the enabled colliders on active objects, filtered by the layer of their GameObject.
// Queries that start inside a collider report it at distance 0; cast results come nearest first.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        /// <summary>
        /// Each query reads every collider's Transform as it is at that moment, while in Unity
        /// queries see Transform changes only after the next simulation step or
        /// Physics2D.SyncTransforms, unless autoSyncTransforms is on.
        /// </summary>
        internal static IEnumerable<Collider2D> LiveColliders()
        {
            foreach (var o in EngineLoop.FindObjects(typeof(Collider2D), false))
                yield return (Collider2D)o;
        }

        private static bool InMask(Collider2D c, int layerMask) => (layerMask & (1 << c.gameObject.layer)) != 0;

        internal static bool CollidersOverlap(List<Shape2D> a, List<Shape2D> b)
        {
            foreach (var sa in a)
                foreach (var sb in b)
                    if (Shape2D.Overlaps(sa, sb)) return true;
            return false;
        }

        // ---- casts ----

        // Sweeps the query shapes along direction against every live collider that `accept` lets through;
        // one hit per collider, sorted by distance.
        internal static List<RaycastHit2D> SweepAll(List<Shape2D> query, Vector2 origin, Vector2 direction, float distance, Func<Collider2D, bool> accept)
        {
            var hits = new List<RaycastHit2D>();
            Vector2 dir = direction.normalized;
            if (distance < 0f) distance = 0f;
            foreach (var c in LiveColliders())
            {
                if (!accept(c)) continue;
                bool found = false;
                RaycastHit2D best = default;
                foreach (var target in c.WorldShapes())
                {
                    foreach (var q in query)
                    {
                        if (!Shape2D.Sweep(q, origin, dir, distance, target, out float d, out Vector2 p, out Vector2 n)) continue;
                        if (found && d >= best.distance) continue;
                        found = true;
                        best = new RaycastHit2D
                        {
                            point = p,
                            normal = n,
                            distance = d,
                            collider = c,
                        };
                    }
                }
                if (found) hits.Add(best);
            }
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits;
        }

        internal static int CopyHits(List<RaycastHit2D> hits, RaycastHit2D[] results)
        {
            if (results == null) return 0;
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        /// <summary>
        /// No queriesHitTriggers or queriesStartInColliders setting is read here: trigger colliders
        /// and colliders around the start point are always hit, which Unity does only while both
        /// settings keep their default of true.
        /// </summary>
        private static List<RaycastHit2D> Cast(Shape2D shape, Vector2 origin, Vector2 direction, float distance, int layerMask) =>
            SweepAll(new List<Shape2D> { shape }, origin, direction, distance, c => InMask(c, layerMask));

        private static RaycastHit2D First(List<RaycastHit2D> hits) => hits.Count > 0 ? hits[0] : default;

        private static Shape2D Ray(Vector2 origin) => Shape2D.Circle(origin, 0f);

        /// <summary>
        /// Unlike Unity's overloads, there is no minDepth or maxDepth filter, so colliders at any z
        /// are hit.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            First(Cast(Ray(origin), origin, direction, distance, layerMask));

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            CopyHits(Cast(Ray(origin), origin, direction, distance, layerMask), results);

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            First(Cast(Shape2D.Circle(origin, radius), origin, direction, distance, layerMask));

        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Cast(Shape2D.Circle(origin, radius), origin, direction, distance, layerMask).ToArray();

        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            CopyHits(Cast(Shape2D.Circle(origin, radius), origin, direction, distance, layerMask), results);

        public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Cast(Shape2D.Box(origin, size, angle), origin, direction, distance, layerMask).ToArray();

        public static int BoxCastNonAlloc(Vector2 origin, Vector2 size, float angle, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            CopyHits(Cast(Shape2D.Box(origin, size, angle), origin, direction, distance, layerMask), results);

        // ---- overlaps ----

        private static List<Collider2D> Overlap(Shape2D shape, int layerMask)
        {
            var found = new List<Collider2D>();
            foreach (var c in LiveColliders())
            {
                if (!InMask(c, layerMask)) continue;
                foreach (var s in c.WorldShapes())
                {
                    if (!Shape2D.Overlaps(shape, s)) continue;
                    found.Add(c);
                    break;
                }
            }
            return found;
        }

        private static Collider2D FirstCollider(List<Collider2D> found) => found.Count > 0 ? found[0] : null;

        private static int CopyColliders(List<Collider2D> found, Collider2D[] results)
        {
            if (results == null) return 0;
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }

        private static List<Collider2D> OverlapPointList(Vector2 point, int layerMask)
        {
            var found = new List<Collider2D>();
            foreach (var c in LiveColliders())
                if (InMask(c, layerMask) && c.OverlapPoint(point)) found.Add(c);
            return found;
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers) => FirstCollider(OverlapPointList(point, layerMask));

        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers) => OverlapPointList(point, layerMask).ToArray();

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) =>
            FirstCollider(Overlap(Shape2D.Circle(point, radius), layerMask));

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers) =>
            CopyColliders(Overlap(Shape2D.Circle(point, radius), layerMask), results);

        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers) =>
            FirstCollider(Overlap(Shape2D.Box(point, size, angle), layerMask));

        public static int OverlapBoxNonAlloc(Vector2 point, Vector2 size, float angle, Collider2D[] results, int layerMask = DefaultRaycastLayers) =>
            CopyColliders(Overlap(Shape2D.Box(point, size, angle), layerMask), results);

        // A capsule of `size` around point: its round ends lie along the long axis, turned by angle degrees.
        public static int OverlapCapsuleNonAlloc(Vector2 point, Vector2 size, CapsuleDirection2D direction, float angle, Collider2D[] results, int layerMask = DefaultRaycastLayers)
        {
            bool vertical = direction == CapsuleDirection2D.Vertical;
            float radius = (vertical ? size.x : size.y) * 0.5f;
            float half = Math.Max(0f, (vertical ? size.y : size.x) * 0.5f - radius);
            float rad = angle * Mathf.Deg2Rad;
            Vector2 axis = vertical ? new Vector2(-MathF.Sin(rad), MathF.Cos(rad)) : new Vector2(MathF.Cos(rad), MathF.Sin(rad));
            return CopyColliders(Overlap(Shape2D.Capsule(point - axis * half, point + axis * half, radius), layerMask), results);
        }
    }
}
