// Stand-in for the Unity engine (UnityEngine): EdgeCollider2D, an open line through its points (no inside).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class EdgeCollider2D : Collider2D
    {
        [SerializeField] private Vector2[] m_Points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        internal override void BuildLocalShapes(Func<Vector2, Vector2> toWorld, float scale, List<Shape2D> into)
        {
            var w = new Vector2[m_Points.Length];
            for (int i = 0; i < m_Points.Length; i++) w[i] = toWorld(m_Points[i] + offset);
            into.Add(Shape2D.Chain(w, 0f));
        }
    }
}
