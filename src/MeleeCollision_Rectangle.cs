/*
 * Rotated box hit area for melee attacks. CheckCollision grows size by rangeBonus, and the offset
 * too when scaleOffsetPivot is set. It rotates the offset by the transform's z angle and fills the
 * caller's buffer through Physics2D.OverlapBoxNonAlloc on CombatManager.Topdown1FLayerMask.
 * OnDrawGizmos repeats the same math so the wire box matches the query.
 */
using UnityEngine;

public class MeleeCollision_Rectangle : MeleeCollision
{
    [Header ("Capsule Collision")]
    public Vector2 size = Vector2.zero;
    public Vector2 offset = Vector2.zero;
    public bool scaleOffsetPivot;
    private void OnDrawGizmos ()
    {
        Vector2 gizmoSize = size;
        Vector2 gizmoOffset = new Vector2(offset.x, offset.y);

        // In edit mode, or without an owner, the gizmo shows the unscaled box.
        if (Application.isPlaying && owner)
        {
            float bonus = rangeBonus;

            if (scaleOffsetPivot)
            {
                gizmoOffset += gizmoOffset * bonus;
            }

            gizmoSize += gizmoSize * bonus;
        }

        // Standard 2D rotation of the offset, so an offset of (1, 0) at 90 degrees becomes (0, 1).
        float degree = transform.eulerAngles.z * Mathf.Deg2Rad;
        Vector2 offsetRadius = new Vector2(
            gizmoOffset.x * Mathf.Cos(degree) - gizmoOffset.y * Mathf.Sin(degree) , 
            gizmoOffset.x * Mathf.Sin(degree) + gizmoOffset.y * Mathf.Cos(degree));
        Gizmos.DrawWireCube((Vector2)transform.position + offsetRadius, gizmoSize);
    }
    public override void OnDespawn ()
    {
        base.OnDespawn();
    }

    protected override int CheckCollision(Collider2D [] hits)
    {
        float bonus = rangeBonus;
        Vector2 gizmoOffset = new Vector2(offset.x, offset.y);

        if (scaleOffsetPivot)
        {
            gizmoOffset += gizmoOffset * bonus;
        }            

        float degree = transform.eulerAngles.z * Mathf.Deg2Rad;
        Vector2 offsetRadius = new Vector2(
            gizmoOffset.x * Mathf.Cos(degree) - gizmoOffset.y * Mathf.Sin(degree) , 
            gizmoOffset.x * Mathf.Sin(degree) + gizmoOffset.y * Mathf.Cos(degree));

        // A size of (2, 1) with a bonus of 0.5 becomes (3, 1.5).
        Vector2 finalSize = size + size * bonus;

        // Returns how many colliders were written, and results beyond the length of hits are
        // dropped.
        return Physics2D.OverlapBoxNonAlloc((Vector2)transform.position + offsetRadius, finalSize, transform.eulerAngles.z, hits, CombatManager.Topdown1FLayerMask);
        
        
    }

    public override Vector2 GetSize(float degree)
    {
        return size;
    }
}
