// Stand-in for the Unity engine (UnityEngine): BoxCollider2D, a rectangle of `size` around `offset`.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class BoxCollider2D : Collider2D
    {
        [SerializeField] private Vector2 m_Size = Vector2.one;

        public Vector2 size
        {
            get => m_Size;
            set { m_Size = value; ShapeChanged(); }
        }

        internal override void BuildLocalShapes(Func<Vector2, Vector2> toWorld, float scale, List<Shape2D> into)
        {
            Vector2 h = m_Size * 0.5f, o = offset;
            // Radius is always 0: this stub lacks the edgeRadius of Unity's BoxCollider2D.
            into.Add(Shape2D.Polygon(new[]
            {
                toWorld(o + new Vector2(-h.x, -h.y)), toWorld(o + new Vector2(h.x, -h.y)),
                toWorld(o + new Vector2(h.x, h.y)), toWorld(o + new Vector2(-h.x, h.y)),
            }, 0f));
        }
    }
}
