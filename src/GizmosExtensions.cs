/*
 * Editor gizmo helpers built on BratavexUtility angle conversions: a squashed circle, arrows with
 * a two-stroke head, and a 2D capsule outline. Arrow head strokes leave the tip at 30° either side
 * of the shaft's angle.
 */
using UnityEngine;

public static class GizmosExtensions
{
    public static void DrawEllipse(Vector3 position, float radius)
    {
        // 18 × 2 = 36 segments of 10° each; halving y makes the shape twice as wide as tall.
        const int xWidth_ExceptCenter = 2;
        const int lineCount = 18 * xWidth_ExceptCenter;
        float angleDiff = 360f / lineCount;
        // i runs 1 to 36, so each segment joins angle (i-1)·10 to i·10, closing the loop at 360.
        for (int i = 1; i < lineCount + 1; i++)
        {
            var p1 = BratavexUtility.GetVector3FromAngle(angleDiff * (i - 1)) * radius;
            p1.y *= 0.5f;
            var p2 = BratavexUtility.GetVector3FromAngle(angleDiff * (i)) * radius;
            p2.y *= 0.5f;
            var pos = position;
            Gizmos.DrawLine(pos + p1, pos + p2);
        }
    }

    public static void DrawArrowLine(Vector3 from, Vector3 to)
    {
        Gizmos.DrawLine(from, to);
        float dirAngle = BratavexUtility.GetAngle(from, to);

        // Head strokes are 0.25 long here but 0.5 in DrawArrowRay.
        var dirA = BratavexUtility.GetVector3FromAngle(dirAngle + 30) * 0.25f;
        var dirB = BratavexUtility.GetVector3FromAngle(dirAngle - 30) * 0.25f;
        Gizmos.DrawLine(to, to + dirA);
        Gizmos.DrawLine(to, to + dirB);
    }

    public static void DrawArrowRay(Vector3 from, Vector3 dir)
    {
        // A zero-length direction returns without drawing, since there is no shaft to point along.
        if (dir.magnitude <= float.Epsilon) return;

        Vector3 to = from + dir;

        Gizmos.DrawLine(from, to);
        float dirAngle = BratavexUtility.GetAngle(from, to);

        var dirA = BratavexUtility.GetVector3FromAngle(dirAngle + 30) * 0.5f;
        var dirB = BratavexUtility.GetVector3FromAngle(dirAngle - 30) * 0.5f;
        Gizmos.DrawLine(to, to + dirA);
        Gizmos.DrawLine(to, to + dirB);
    }

    public static void DrawArrowRay(Vector3 from, float angleDir)
    {
        var dir = BratavexUtility.GetVector3FromAngle(angleDir);

        DrawArrowRay(from, dir);
    }

    public static void DrawArrowRay(Vector3 from, float angleDir, float length)
    {
        var dir = BratavexUtility.GetVector3FromAngle(angleDir) * length;

        DrawArrowRay(from, dir);
    }

    public static void DrawCapsule(Vector3 position, Vector2 size)
    {
        // The straight part is width minus height, clamped at 0; e.g. size (3,1) gives edges 2
        // long with radius 0.5 circles at x ±1, while a size taller than wide collapses to one
        // circle.
        float longAxis = size.x - size.y;
        if (longAxis < 0f) longAxis = 0f;
        Gizmos.DrawLine(position + new Vector3(-longAxis / 2, size.y / 2), position + new Vector3(longAxis / 2, size.y / 2));
        Gizmos.DrawLine(position + new Vector3(-longAxis / 2, -size.y / 2), position + new Vector3(longAxis / 2, -size.y / 2));

        Gizmos.DrawWireSphere(position + new Vector3(-longAxis / 2, 0), size.y / 2);
        Gizmos.DrawWireSphere(position + new Vector3(longAxis / 2, 0), size.y / 2);
    }
}
