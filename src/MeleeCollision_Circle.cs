/*
 * Gives the melee volume a circular shape whose hit radius grows by rangeBonus, so radius 2 with a
 * bonus of 0.5 queries radius 3.
 */
using Mirror;
using UnityEngine;

public class MeleeCollision_Circle : MeleeCollision
{
    [Header("Circle Collision")]
    public float radius = 2f;

    protected virtual void OnDrawGizmos()
    {
        float finalRadius = radius + radius * rangeBonus;
        Gizmos.DrawWireSphere(transform.position, finalRadius);
    }

    /// <summary>
    /// Reports the diameter of the unscaled radius, without rangeBonus.
    /// </summary>
    public override Vector2 GetSize(float degree)
    {
        return new Vector2(radius * 2, radius * 2);
    }
    protected override int CheckCollision(Collider2D[] hits)
    {
        float finalRadius = radius + radius * rangeBonus;
        return Physics2D.OverlapCircleNonAlloc(transform.position, finalRadius, hits, CombatManager.Topdown1FLayerMask);
    }
}
