// Stand-in for the Unity engine (UnityEngine): TilemapCollider2D, a box for each occupied cell of the tile map on
// its GameObject (cells next to each other in a row are joined into one box).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // What a tile map gives its collider: the occupied cells as rectangles in the tile map's local space, and a
    // number that changes whenever its tiles change. The Tilemap stand-in implements it.
    internal interface ITilemapColliderSource
    {
        int colliderVersion { get; }

        void GetColliderCells(List<Rect> localCells);
    }

    public class TilemapCollider2D : Collider2D
    {
        internal override int ShapeVersion => GetComponent<ITilemapColliderSource>()?.colliderVersion ?? 0;

        internal override void BuildLocalShapes(Func<Vector2, Vector2> toWorld, float scale, List<Shape2D> into)
        {
            var source = GetComponent<ITilemapColliderSource>();
            if (source == null) return;
            var cells = new List<Rect>();
            source.GetColliderCells(cells);
            cells.Sort((a, b) => a.y != b.y ? a.y.CompareTo(b.y) : a.x.CompareTo(b.x));
            for (int i = 0; i < cells.Count; i++)
            {
                Rect run = cells[i];
                while (i + 1 < cells.Count && cells[i + 1].y == run.y && cells[i + 1].height == run.height &&
                       Mathf.Approximately(cells[i + 1].x, run.xMax))
                {
                    run.xMax = cells[++i].xMax;
                }
                Vector2 o = offset;
                into.Add(Shape2D.Polygon(new[]
                {
                    toWorld(o + new Vector2(run.xMin, run.yMin)), toWorld(o + new Vector2(run.xMax, run.yMin)),
                    toWorld(o + new Vector2(run.xMax, run.yMax)), toWorld(o + new Vector2(run.xMin, run.yMax)),
                }, 0f));
            }
        }
    }
}
