/*
 * Keeps TopdownRigidbody objects in a static grid of 4-by-4-unit cells keyed by GetHashKey.
 * Callers Add and Remove bodies under keys they compute, and the cast methods scan every cell that
 * overlaps a shape's bounding box, test each body's transform position against the shape, and
 * write matches into the caller's array until it is full. The dictionary only holds non-empty
 * cells, so Query returns null for cells with no bodies.
 */
using System.Collections.Generic;
using UnityEngine;

public static class TopdownSpatialHash
{
    /// <summary>
    /// Static and shared by every caller; Destroy is the only step that empties it completely.
    /// </summary>
    static Dictionary<Vector2Int, HashSet<TopdownRigidbody>> spatialHash = new Dictionary<Vector2Int, HashSet<TopdownRigidbody>>();

    public static void Initialize()
    {

    }

    public static void Destroy()
    {
        spatialHash.Clear();
    }

    public static Vector2Int GetHashKey(Vector2 position)
    {
        // Multiplying by 0.25 gives 4-unit cells, and FloorToInt rounds negatives down: (5.9,
        // -0.1) maps to (1, -1).
        return new Vector2Int(
            Mathf.FloorToInt(position.x * 0.25f),
            Mathf.FloorToInt(position.y * 0.25f)
            );
    }

    /// <summary>
    /// The hash does not store a body's key, so a body must be removed under the same key it was
    /// added with, or it stays in the old cell.
    /// </summary>
    public static void Add(Vector2Int hash, TopdownRigidbody rigidbody)
    {
        if(!spatialHash.TryGetValue(hash, out var bucket))
        {
            bucket = new HashSet<TopdownRigidbody>();
            // Buckets are created on the first Add to a cell.
            spatialHash[hash] = bucket;
        }

        bucket.Add(rigidbody);
    }

    public static void Remove(Vector2Int hash, TopdownRigidbody rigidbody)
    {
        if(spatialHash.TryGetValue(hash, out var bucket))
        {
            bucket.Remove(rigidbody);
            if(bucket.Count == 0)
            {
                // Empty buckets are dropped so Query can treat null as "no bodies here".
                spatialHash.Remove(hash);
            }
        }
    }

    /// <summary>
    /// Returns the live set itself, so callers must not add or remove bodies in that cell while
    /// they are looping over it.
    /// </summary>
    public static HashSet<TopdownRigidbody> Query(Vector2Int p)
    {
        spatialHash.TryGetValue(p, out var bucket);

        return bucket;
    }
    public static int ColliderCastNonAlloc(Collider2D collider, TopdownRigidbody[] hits)
    {
        int count = 0;

        Bounds colBounds = collider.bounds;
        // The cell range comes from the collider's bounds, and OverlapPoint then tests each body's
        // center against the real shape.
        Vector2Int min = GetHashKey(colBounds.min);
        Vector2Int max = GetHashKey(colBounds.max);

        for (int x = min.x; x <= max.x; x++)
        {
            for (int y = min.y; y <= max.y; y++)
            {
                var bucket = Query(new Vector2Int(x, y));
                if (bucket == null)
                    continue;

                foreach (var rb in bucket)
                {
                    if (collider.OverlapPoint(rb.transform.position))
                    {
                        hits[count++] = rb;

                        // Stops as soon as the array is full; HashSet order is not defined, so
                        // which bodies are kept is not either.
                        if (count >= hits.Length)
                            return count;
                    }
                }
            }
        }

        return count;
    }

    public static int CircleCastNonAlloc(Vector3 position, float radius, TopdownRigidbody[] hits)
    {
        int count = 0;

        float r = radius;
        Vector3 rVec3 = new Vector3(r, r, 0);

        // Example: radius 2 at (1, 1) spans (-1, -1) to (3, 3), which gives cells (-1, -1) through
        // (0, 0), four cells in all.
        Vector2Int min = GetHashKey(position - rVec3);
        Vector2Int max = GetHashKey(position + rVec3);

        for (int x = min.x; x <= max.x; x++)
        {
            for (int y = min.y; y <= max.y; y++)
            {
                var bucket = Query(new Vector2Int(x, y));

                if (bucket == null) continue;

                foreach (var rb in bucket)
                {
                    // Compares squared distances so no square root is needed; z is included in the
                    // difference.
                    if ((rb.transform.position - position).sqrMagnitude <= r * r)
                    {
                        hits.SetValue(rb, count++);
                        if (count >= hits.Length)
                            return count;
                    }
                }
            }
        }

        return count;
    }

    public static int CircleCastNonAllocFromSelf(TopdownRigidbody self, TopdownRigidbody[] hits)
    {
        int count = 0;

        // Circle cast calculate from collider size, only use radius for now.
        float r = self.MovementCollider.radius;
        Vector3 rVec3 = new Vector3(r, r, 0);
        Vector3 castPos = self.transform.position;

        Vector2Int min = GetHashKey(castPos - rVec3);
        Vector2Int max = GetHashKey(castPos + rVec3);

        for (int x = min.x; x <= max.x; x++)
        {
            for (int y = min.y; y <= max.y; y++)
            {
                var bucket = Query(new Vector2Int(x, y));

                if (bucket == null) continue;

                foreach (var other in bucket)
                {
                    if (other == self) continue;
                    // Bodies with a radius of 0.05 or less are treated as not blocking movement.
                    if (other.MovementCollider.radius <= 0.05f) continue;

                    Vector3 diff = other.transform.position - self.transform.position;
                    // Two circles touch when the squared distance between centers is at most the
                    // squared sum of their radii: radii 0.5 and 0.3 meet within 0.8 units.
                    float rSum = (other.MovementCollider.radius + r) * (other.MovementCollider.radius + r);

                    if (diff.sqrMagnitude <= rSum)
                    {
                        hits.SetValue(other, count++);
                        if (count >= hits.Length)
                            return count;
                    }
                }
            }
        }

        return count;
    }

    public static int BoxCastNonAlloc(Vector2 position, Vector2 size, TopdownRigidbody[] hits)
    {
        int count = 0;

        // The rectangle is centered on position, and the same corners set the cell range.
        Rect r = new Rect(position - size * 0.5f, size);
        Vector2Int min = GetHashKey(position - size * 0.5f);
        Vector2Int max = GetHashKey(position + size * 0.5f);

        for (int x = min.x; x <= max.x; x++)
        {
            for (int y = min.y; y <= max.y; y++)
            {
                var bucket = Query(new Vector2Int(x, y));
                if (bucket == null) continue;

                foreach (var rb in bucket)
                {
                    // Rect.Contains uses only x and y of the body's position.
                    if (r.Contains(rb.transform.position))
                    {
                        hits.SetValue(rb, count++);
                        if (count >= hits.Length)
                            return count;
                    }
                }
            }
        }

        return count;
    }
}
