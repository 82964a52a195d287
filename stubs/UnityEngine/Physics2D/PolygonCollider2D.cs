// Stand-in for the Unity engine (UnityEngine): PolygonCollider2D, closed paths of points (solid by the even-odd rule).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class PolygonCollider2D : Collider2D
    {
        [SerializeField] private List<Vector2[]> m_Paths = new List<Vector2[]>();

        public void SetPath(int index, Vector2[] points)
        {
            if (index < 0) throw new ArgumentOutOfRangeException(nameof(index));
            // A fresh list, so a copy made by Instantiate keeps its own paths.
            m_Paths = new List<Vector2[]>(m_Paths);
            while (m_Paths.Count <= index) m_Paths.Add(Array.Empty<Vector2>());
            m_Paths[index] = points == null ? Array.Empty<Vector2>() : (Vector2[])points.Clone();
            ShapeChanged();
        }

        internal override void BuildLocalShapes(Func<Vector2, Vector2> toWorld, float scale, List<Shape2D> into)
        {
            var world = new List<Vector2[]>();
            foreach (var path in m_Paths)
            {
                var w = new Vector2[path.Length];
                for (int i = 0; i < path.Length; i++) w[i] = toWorld(path[i] + offset);
                world.Add(w);
            }
            into.Add(Shape2D.Paths(world));
        }
    }
}
