/*
 * Circle hit area whose radius grows by rangeBonus, queried with Physics2D.OverlapCircleNonAlloc
 * on CombatManager.Topdown1FLayerMask; the gizmo draws the same scaled circle.
 */
using UnityEngine;

public class MeleeCollision_WoundExplosion : MeleeCollision
{
    [Header("Circle Collision")]
    public float radius = 2.0f;

    protected virtual void OnDrawGizmos()
    {
        float finalRadius = radius + radius * rangeBonus;
        Gizmos.DrawWireSphere(transform.position, finalRadius);
    }

    /// <summary>
    /// Reports the unscaled diameter and ignores both degree and rangeBonus.
    /// </summary>
    public override Vector2 GetSize(float degree)
    {
        return new Vector2(radius * 2, radius * 2);
    }

    protected override int CheckCollision (Collider2D[] hits)
    {
        float finalRadius = radius + radius * rangeBonus;
        return Physics2D.OverlapCircleNonAlloc(transform.position, finalRadius, hits, CombatManager.Topdown1FLayerMask);    
    }
}
