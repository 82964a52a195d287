/*
 * Gives the melee volume a horizontal capsule shape. CheckCollision queries a capsule offset from
 * the volume's center, mirrored in x by the owner's movement direction and enlarged by rangeBonus.
 * GetSize reports an approximate size for a given angle.
 */
using Mirror;
using UnityEngine;

public class MeleeCollision_Capsule : MeleeCollision
{
    [Header("Capsule Collision")]
    public Vector2 size;
    public Vector2 offset;

    void OnDrawGizmos()
    {
        Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale);
        GizmosExtensions.DrawCapsule(offset, size);
    }

    /// <summary>
    /// Wraps degree into [0, 360), blends width and height linearly within each quarter turn, and
    /// swaps them in odd quarters. For size (4, 2), 30 degrees gives (3.33, 2.67), 45 gives (3, 3)
    /// and 90 gives (2, 4).
    /// </summary>
    public override Vector2 GetSize(float degree)
    {
        degree %= 360f;
        if (degree < 0) degree += 360f;

        float progress = Mathf.Abs(degree % 90 / 90f);
        float inv = 1f - progress;
        float halfx = size.x * inv + size.y * progress;
        float halfy = size.y * inv + size.x * progress;

        if (degree >= 0 && degree < 90)
        {
            return new Vector2(halfx, halfy);
        }
        else if (degree >= 90 && degree < 180)
        {
            return new Vector2(halfy, halfx);
        }
        else if (degree >= 180 && degree < 270)
        {
            return new Vector2(halfx, halfy);
        }
        else
        {
            return new Vector2(halfy, halfx);
        }
    }
    protected override int CheckCollision(Collider2D[] hits)
    {
        Vector2 trueOffset = new Vector2(offset.x * owner.TopdownRigidbody.Direction, offset.y);
        Vector2 trueSize = size + size * rangeBonus;

        // An angle of 0 keeps the capsule horizontal whatever the transform's rotation, while the
        // size scales by 1 + rangeBonus.
        return Physics2D.OverlapCapsuleNonAlloc((Vector2)transform.position + trueOffset, trueSize, CapsuleDirection2D.Horizontal, 0, hits, CombatManager.Topdown1FLayerMask);
    }
}
