/*
 * Builds a circular melee volume with two damage zones: an outer ring, made once on the server as
 * a polygon collider, and an inner circle. Each server frame the ring is tested first with hit
 * type 1, which deals boosted damage and sets hpSteal. Colliders damaged in the ring are
 * remembered so the inner-circle pass, which uses the base damage path, skips them. The ring's
 * thickness is radius times outsideBorderRatio, with radius already enlarged by rangeBonus.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class MeleeCollision_Circle_Distance : MeleeCollision
{
    [Header("Circle Collision")]
    public float radius = 2f;

    [Header("Distance Damage")]
    public float damageBonus = 0.5f;
    public float outsideBorderRatio = 0.75f;
    public List<Vector2> vertices = new List<Vector2>();
    List<Collider2D> outside = new List<Collider2D>();

    [Header("Outside Heal")]
    public float outsideHeal = 0;

    ContactFilter2D filter;
    public PolygonCollider2D polygonCollider;
    private float innerCircleRadius;
    private static Collider2D[] colliders = new Collider2D[20];

    void Awake()
    {
        // Restricts polygon overlaps to the same layers the inner-circle query uses.
        filter = new ContactFilter2D
        {
            useLayerMask = true,
            layerMask = CombatManager.Topdown1FLayerMask
        };
    }

    void OnDrawGizmos()
    {
        // Draws the ring's outer and inner edges from the current radius, which has already been
        // enlarged once OnStartServer has run.
        Gizmos.color = Color.yellow;
        int verticesCount = 16;
        float deltaDegree = 360f / verticesCount;

        float outerCircleTickness = radius * outsideBorderRatio;

        for (int a = 0; a < verticesCount; a++)
        {
            float deg = a * deltaDegree * Mathf.Deg2Rad;
            float deg2 = (a + 1) * deltaDegree * Mathf.Deg2Rad;

            // out
            Gizmos.DrawLine(transform.position + new Vector3(Mathf.Cos(deg) * radius, Mathf.Sin(deg) * radius), transform.position + new Vector3(Mathf.Cos(deg2) * radius, Mathf.Sin(deg2) * radius));

            // in
            Gizmos.DrawLine(transform.position + new Vector3(Mathf.Cos(deg) * (radius - outerCircleTickness), Mathf.Sin(deg) * (radius - outerCircleTickness)), transform.position + new Vector3(Mathf.Cos(deg2) * (radius - outerCircleTickness), Mathf.Sin(deg2) * (radius - outerCircleTickness)));
        }

        Gizmos.color = Color.magenta;
        // in
        float r = radius - outerCircleTickness;
        Gizmos.DrawWireSphere(transform.position, r);

    }

    /// <summary>
    /// Enlarges radius in place by rangeBonus, so rangeBonus must be set before the server starts
    /// this object. GetSize then reports the enlarged size.
    /// </summary>
    public override void OnStartServer()
    {
        base.OnStartServer();

        {
            float finalRadius = radius * rangeBonus;
            radius = radius + finalRadius;
        }

        // With radius 2 and ratio 0.75, the ring is 1.5 thick and the inner radius is 0.5.
        float outerCircleTickness = radius * outsideBorderRatio;

        int verticesCount = 16;
        float deltaDegree = 360f / verticesCount;

        // A single path outlines the ring. It runs along outer vertices counterclockwise from 0 to
        // 337.5 degrees and back along inner vertices clockwise, bracketed by extra points at
        // about -20.7 degrees. The roughly 1.8-degree slit this leaves lets one non-crossing
        // outline enclose the whole ring.
        float offset = -0.92f * deltaDegree * Mathf.Deg2Rad;
        vertices.Add(new Vector2(Mathf.Cos(offset) * radius, Mathf.Sin(offset) * radius));

        for (int a = 0; a < verticesCount; a++)
        {
            float deg = a * deltaDegree * Mathf.Deg2Rad;
            vertices.Add(new Vector2(Mathf.Cos(deg) * radius, Mathf.Sin(deg) * radius));
        }

        for (int a = verticesCount - 1; a >= 0; a--)
        {
            float deg = a * deltaDegree * Mathf.Deg2Rad;
            vertices.Add(new Vector2(Mathf.Cos(deg) * (radius - outerCircleTickness), Mathf.Sin(deg) * (radius - outerCircleTickness)));
        }
        vertices.Add(new Vector2(Mathf.Cos(offset) * (radius - outerCircleTickness), Mathf.Sin(offset) * (radius - outerCircleTickness)));

        polygonCollider.SetPath(0, vertices.ToArray());
        innerCircleRadius = radius - outerCircleTickness;
    }

    protected override void OnUpdateServer()
    {
        if (!owner)
            return;

        if (currentHitCount < multiHit)
        {
            if (multiHitIntervalTimer.Update(Time.deltaTime))
            {
                ClearAttackedInSwing();
                currentHitCount++;
            }
        }

        // out
        {
            // Ring hits use the volume's center as their hit point, and only colliders whose
            // Attack succeeded are added to outside.
            int size = polygonCollider.OverlapCollider(filter, colliders);
            for (int a = 0; a < size; a++)
            {
                if (colliders[a] == null)
                    continue;
                if (owner.transform == colliders[a].transform)
                    continue;

                if (Attack(1, this.transform.position, colliders[a].transform))
                {
                    outside.Add(colliders[a]);
                }
            }
        }

        // in
        {
            int size = Physics2D.OverlapCircleNonAlloc(transform.position, innerCircleRadius, hits, CombatManager.Topdown1FLayerMask);
            for (int a = 0; a < size; a++)
            {
                if (hits[a] && owner.transform != hits[a].transform)
                {
                    // A collider already damaged in the ring is skipped here, and attackedInSwing
                    // also stops a target being hit twice in one interval.
                    if (!outside.Contains(hits[a].GetComponent<Collider2D>()))
                    {
                        Vector2 hitPoint = hits[a].ClosestPoint(transform.position);
                        Attack(0, hitPoint, hits[a].transform);
                    }
                }
            }
        }

        // Lifetime handling is repeated here because this override does not call the base update.
        if (durationTimer.Update(Time.deltaTime))
            DestroySelf(false);
    }

    public override Vector2 GetSize(float degree)
    {
        return new Vector2(radius * 2, radius * 2);
    }

    /// <summary>
    /// Type 1 multiplies damage by 1 + damageBonus (10 with 0.5 gives 15), applies a fixed custom
    /// color and sets hpSteal to outsideHeal. Unlike the base path, it adds no additionalDamage and
    /// does not assign elementalType.
    /// </summary>
    protected override DamageInstance GetDamageInstance(int type, Vector3 hitPoint, Vector2 direction)
    {
        if (type == 1)
        {
            DamageInstance damageInstance = DamageInstance.GetDamage(owner, damageId,
                hitPoint, targetTeam,
                damage + damage * damageBonus, EDamageType.Slice, fromType,
                direction, staggeringLevel, externalForcePower);

            damageInstance.ignoreDefense += ignoreDefense;
            damageInstance.criticalChancePercent += additionalCriticalChancePercent;
            damageInstance.criticalDamageRate += additionalCriticalDamageRate;
            damageInstance.damage += damageInstance.damage * additionalDamagePercent / 100;
            damageInstance.SetCustomColor(false, new Color(199f / 255, 49f / 255, 154f / 255, 255f / 255));

            damageInstance.hpSteal = outsideHeal;

            return damageInstance;
        }
        else
        {
            return base.GetDamageInstance(type, hitPoint, direction);
        }
    }
}
