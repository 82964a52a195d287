// Stand-in for the Unity engine (UnityEngine): CircleCollider2D, a circle of `radius` around `offset`
// (scaled by the larger of the Transform's x/y scale).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class CircleCollider2D : Collider2D
    {
        [SerializeField] private float m_Radius = 0.5f;

        public float radius
        {
            get => m_Radius;
            set { m_Radius = value; ShapeChanged(); }
        }

        internal override void BuildLocalShapes(Func<Vector2, Vector2> toWorld, float scale, List<Shape2D> into)
        {
            into.Add(Shape2D.Circle(toWorld(offset), m_Radius * scale));
        }
    }
}
