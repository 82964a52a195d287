/*
 * ActivateZoneOnServer stores the owner and damage and arms the timer for one full interval, so
 * the first hit lands tickInterval after activation. Clearing the owner is all
 * DeactivateZoneOnServer needs, because Update does nothing without a living owner. Each tick
 * box-casts the zone's bounds and damages each CombatBehaviour found there once, except the owner.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The demon book's arena. While the book holds it active (server), everyone inside the zone who
/// is hostile to the book takes the zone damage every tickInterval.
/// </summary>
public class Environment_Demonbook : MonoBehaviour
{
    public Collider2D zone;
    public float tickInterval = 1f;
    public string damageId = "DemonbookZone";

    private UnitAvatar owner;
    private float damage;
    private float tickTimer;
    private readonly HashSet<CombatBehaviour> hitThisTick = new HashSet<CombatBehaviour>();

    private void Awake()
    {
        // Falls back to a collider on this object when none was assigned; while zone stays
        // missing, Update never ticks.
        if (!zone)
        {
            zone = GetComponent<Collider2D>();
        }
    }

    public void ActivateZoneOnServer(UnitAvatar owner, float damage)
    {
        this.owner = owner;
        this.damage = damage;
        tickTimer = tickInterval;
    }

    public void DeactivateZoneOnServer()
    {
        owner = null;
    }

    private void Update()
    {
        if (!owner || !zone || owner.IsDead)
        {
            return;
        }

        tickTimer -= Time.deltaTime;
        if (tickTimer > 0f)
        {
            return;
        }
        // Resetting to the full interval instead of adding it drops any overshoot, so on a long
        // frame the next tick comes slightly later.
        tickTimer = tickInterval;

        hitThisTick.Clear();
        Bounds bounds = zone.bounds;
        foreach (var hit in Physics2D.BoxCastAll(bounds.center, bounds.size, 0f, Vector2.zero, 0f))
        {
            var target = hit.collider ? hit.collider.GetComponentInParent<CombatBehaviour>() : null;
            // A unit with several colliders is found once per collider. The set limits each
            // CombatBehaviour to one hit per tick.
            if (!target || target == owner || !hitThisTick.Add(target))
            {
                continue;
            }

            var instance = DamageInstance.GetDamage(owner, damageId, target.transform.position,
                owner.GetHostileFactionLayers(EDamageFromType.None), damage, EDamageType.ElementalEffectDamage,
                EDamageFromType.None, Vector2.zero, 0, 0f);
            target.ApplyDamage(instance);
        }
    }
}
