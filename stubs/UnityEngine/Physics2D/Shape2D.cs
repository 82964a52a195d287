// Stand-in for the Unity engine (UnityEngine): the world-space geometry behind the 2D physics queries.
// A shape is closed loops (solid, even-odd) and open chains (a single point is a dot), all grown by a radius:
// a circle is a dot with a radius, a capsule a two-point chain with a radius, a box a four-point loop.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal sealed class Shape2D
    {
        private readonly List<Vector2[]> loops = new List<Vector2[]>();
        private readonly List<Vector2> vertices = new List<Vector2>();
        private readonly List<Vector2> segA = new List<Vector2>();
        private readonly List<Vector2> segB = new List<Vector2>();

        internal float Radius;
        internal Vector2 Min;
        internal Vector2 Max;

        private Shape2D(float radius)
        {
            Radius = Math.Max(0f, radius);
            Min = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
            Max = new Vector2(float.NegativeInfinity, float.NegativeInfinity);
        }

        internal static Shape2D Circle(Vector2 center, float radius) => Chain(new[] { center }, radius);

        internal static Shape2D Capsule(Vector2 a, Vector2 b, float radius) => Chain(new[] { a, b }, radius);

        internal static Shape2D Chain(IList<Vector2> points, float radius)
        {
            var s = new Shape2D(radius);
            s.AddChain(points);
            return s;
        }

        internal static Shape2D Polygon(IList<Vector2> points, float radius)
        {
            var s = new Shape2D(radius);
            s.AddLoop(points);
            return s;
        }

        internal static Shape2D Paths(IEnumerable<Vector2[]> paths)
        {
            var s = new Shape2D(0f);
            foreach (var p in paths) s.AddLoop(p);
            return s;
        }

        // A rectangle of the given size around center, turned by angle degrees.
        internal static Shape2D Box(Vector2 center, Vector2 size, float angle)
        {
            float rad = angle * Mathf.Deg2Rad;
            Vector2 ex = new Vector2(MathF.Cos(rad), MathF.Sin(rad)) * (size.x * 0.5f);
            Vector2 ey = new Vector2(-MathF.Sin(rad), MathF.Cos(rad)) * (size.y * 0.5f);
            return Polygon(new[] { center - ex - ey, center + ex - ey, center + ex + ey, center - ex + ey }, 0f);
        }

        private void AddChain(IList<Vector2> points)
        {
            if (points == null || points.Count == 0) return;
            for (int i = 0; i < points.Count; i++) AddVertex(points[i]);
            if (points.Count == 1) AddSegment(points[0], points[0]);
            for (int i = 0; i + 1 < points.Count; i++) AddSegment(points[i], points[i + 1]);
        }

        private void AddLoop(IList<Vector2> points)
        {
            if (points == null || points.Count == 0) return;
            if (points.Count < 3)
            {
                AddChain(points);
                return;
            }
            var loop = new Vector2[points.Count];
            points.CopyTo(loop, 0);
            loops.Add(loop);
            for (int i = 0; i < loop.Length; i++)
            {
                AddVertex(loop[i]);
                AddSegment(loop[i], loop[(i + 1) % loop.Length]);
            }
        }

        private void AddVertex(Vector2 p)
        {
            vertices.Add(p);
            Min = new Vector2(Math.Min(Min.x, p.x - Radius), Math.Min(Min.y, p.y - Radius));
            Max = new Vector2(Math.Max(Max.x, p.x + Radius), Math.Max(Max.y, p.y + Radius));
        }

        private void AddSegment(Vector2 a, Vector2 b)
        {
            segA.Add(a);
            segB.Add(b);
        }

        internal bool IsEmpty => vertices.Count == 0;

        internal bool BoundsOverlap(Vector2 min, Vector2 max) =>
            !IsEmpty && min.x <= Max.x && max.x >= Min.x && min.y <= Max.y && max.y >= Min.y;

        // Even-odd test against all closed loops.
        private bool InsideLoops(Vector2 p)
        {
            bool inside = false;
            foreach (var loop in loops)
            {
                for (int i = 0, j = loop.Length - 1; i < loop.Length; j = i++)
                {
                    Vector2 a = loop[i], b = loop[j];
                    if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x)
                        inside = !inside;
                }
            }
            return inside;
        }

        private float BoundaryDistanceSq(Vector2 p, out Vector2 closest)
        {
            float best = float.PositiveInfinity;
            closest = p;
            for (int i = 0; i < segA.Count; i++)
            {
                Vector2 c = ClosestOnSegment(p, segA[i], segB[i]);
                float d = (p - c).sqrMagnitude;
                if (d < best)
                {
                    best = d;
                    closest = c;
                }
            }
            return best;
        }

        internal bool ContainsPoint(Vector2 p)
        {
            if (IsEmpty || p.x < Min.x || p.x > Max.x || p.y < Min.y || p.y > Max.y) return false;
            if (InsideLoops(p)) return true;
            return BoundaryDistanceSq(p, out _) <= Radius * Radius;
        }

        // The point of the shape nearest to p (p itself when inside).
        internal Vector2 ClosestPoint(Vector2 p)
        {
            if (IsEmpty || InsideLoops(p)) return p;
            float d2 = BoundaryDistanceSq(p, out Vector2 c);
            if (d2 <= Radius * Radius) return p;
            if (Radius <= 0f) return c;
            return c + (p - c) / MathF.Sqrt(d2) * Radius;
        }

        internal static bool Overlaps(Shape2D a, Shape2D b)
        {
            if (a.IsEmpty || b.IsEmpty) return false;
            if (a.Min.x > b.Max.x || a.Max.x < b.Min.x || a.Min.y > b.Max.y || a.Max.y < b.Min.y) return false;
            float r = a.Radius + b.Radius;
            for (int i = 0; i < a.segA.Count; i++)
                for (int j = 0; j < b.segA.Count; j++)
                    if (SegmentDistanceSq(a.segA[i], a.segB[i], b.segA[j], b.segB[j]) <= r * r) return true;
            if (b.loops.Count > 0)
                foreach (var v in a.vertices)
                    if (b.InsideLoops(v)) return true;
            if (a.loops.Count > 0)
                foreach (var v in b.vertices)
                    if (a.InsideLoops(v)) return true;
            return false;
        }

        // Moves `moving` from where it stands along unit direction dir, at most maxDistance, and finds the first
        // contact with `target`. Overlapping at the start is a contact at distance 0.
        internal static bool Sweep(Shape2D moving, Vector2 origin, Vector2 dir, float maxDistance, Shape2D target,
            out float distance, out Vector2 point, out Vector2 normal)
        {
            distance = 0f;
            point = origin;
            normal = Vector2.zero;
            if (moving.IsEmpty || target.IsEmpty) return false;
            if (Overlaps(moving, target))
            {
                point = target.ClosestPoint(origin);
                normal = dir != Vector2.zero ? -dir : (origin - point).normalized;
                return true;
            }
            if (dir == Vector2.zero || !(maxDistance > 0f)) return false;

            // Cull by the swept box.
            float reach = float.IsInfinity(maxDistance) ? 1e6f : maxDistance;
            Vector2 end = dir * reach;
            Vector2 sweptMin = new Vector2(moving.Min.x + Math.Min(0f, end.x), moving.Min.y + Math.Min(0f, end.y));
            Vector2 sweptMax = new Vector2(moving.Max.x + Math.Max(0f, end.x), moving.Max.y + Math.Max(0f, end.y));
            if (!target.BoundsOverlap(sweptMin, sweptMax)) return false;

            float r = moving.Radius + target.Radius;
            float best = maxDistance;
            bool found = false;
            // First contact of two grown polygons is a vertex of one meeting a (grown) segment of the other.
            foreach (var v in moving.vertices)
            {
                for (int j = 0; j < target.segA.Count; j++)
                {
                    if (RayCapsule(v, dir, best, target.segA[j], target.segB[j], r, out float t, out Vector2 n))
                    {
                        best = t;
                        found = true;
                        normal = n;
                        point = v + dir * t - n * moving.Radius;
                    }
                }
            }
            foreach (var w in target.vertices)
            {
                for (int j = 0; j < moving.segA.Count; j++)
                {
                    if (RayCapsule(w, -dir, best, moving.segA[j], moving.segB[j], r, out float t, out Vector2 n))
                    {
                        best = t;
                        found = true;
                        normal = -n;
                        point = w - n * target.Radius;
                    }
                }
            }
            distance = best;
            return found;
        }

        private static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;

        private static Vector2 ClosestOnSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 e = b - a;
            float len2 = e.sqrMagnitude;
            if (len2 <= 0f) return a;
            float s = Mathf.Clamp01(Vector2.Dot(p - a, e) / len2);
            return a + e * s;
        }

        private static float SegmentDistanceSq(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            Vector2 e = b - a, f = d - c;
            float denom = Cross(e, f);
            if (denom != 0f)
            {
                float s = Cross(c - a, f) / denom;
                float u = Cross(c - a, e) / denom;
                if (s >= 0f && s <= 1f && u >= 0f && u <= 1f) return 0f;
            }
            float best = (ClosestOnSegment(a, c, d) - a).sqrMagnitude;
            best = Math.Min(best, (ClosestOnSegment(b, c, d) - b).sqrMagnitude);
            best = Math.Min(best, (ClosestOnSegment(c, a, b) - c).sqrMagnitude);
            best = Math.Min(best, (ClosestOnSegment(d, a, b) - d).sqrMagnitude);
            return best;
        }

        // Ray o + t*dir (dir of unit length) against segment a-b grown by r; only entering contacts count,
        // with t in [0, maxT). n is the outward normal at the contact.
        private static bool RayCapsule(Vector2 o, Vector2 dir, float maxT, Vector2 a, Vector2 b, float r, out float t, out Vector2 n)
        {
            t = maxT;
            n = Vector2.zero;
            bool hit = false;
            Vector2 e = b - a;
            if (e.sqrMagnitude > 0f)
            {
                Vector2 perp = new Vector2(-e.y, e.x).normalized;
                if (r <= 0f)
                {
                    Vector2 side = Vector2.Dot(perp, dir) < 0f ? perp : -perp;
                    hit |= RaySegment(o, dir, ref t, a, b, side, ref n);
                }
                else
                {
                    hit |= RaySegment(o, dir, ref t, a + perp * r, b + perp * r, perp, ref n);
                    hit |= RaySegment(o, dir, ref t, a - perp * r, b - perp * r, -perp, ref n);
                }
            }
            if (r > 0f)
            {
                hit |= RayCircle(o, dir, ref t, a, r, ref n);
                if (e.sqrMagnitude > 0f) hit |= RayCircle(o, dir, ref t, b, r, ref n);
            }
            return hit;
        }

        private static bool RaySegment(Vector2 o, Vector2 dir, ref float t, Vector2 a, Vector2 b, Vector2 normal, ref Vector2 n)
        {
            if (Vector2.Dot(normal, dir) >= 0f) return false;
            Vector2 e = b - a;
            float denom = Cross(dir, e);
            if (Math.Abs(denom) < 1e-12f) return false;
            float tt = Cross(a - o, e) / denom;
            float s = Cross(a - o, dir) / denom;
            if (s < 0f || s > 1f || tt < -1e-5f || tt >= t) return false;
            t = Math.Max(0f, tt);
            n = normal;
            return true;
        }

        private static bool RayCircle(Vector2 o, Vector2 dir, ref float t, Vector2 c, float r, ref Vector2 n)
        {
            Vector2 m = o - c;
            float b = Vector2.Dot(m, dir);
            float cc = m.sqrMagnitude - r * r;
            if (cc > 0f && b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            float tt = Math.Max(0f, -b - MathF.Sqrt(disc));
            if (tt >= t) return false;
            t = tt;
            Vector2 toHit = o + dir * tt - c;
            n = toHit.sqrMagnitude > 0f ? toHit.normalized : -dir;
            return true;
        }
    }
}
