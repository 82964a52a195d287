/*
 * Lightning skill driven on the server. After delayTime it starts FireCoroutine, which gathers
 * living hostile units within aimRadius of the cast target and marks firing as ended a tenth of a
 * second later. fireState moves from None through Firing to End, and OnStartMagic and OnDespawn
 * put it back to None. In the End state, OnServerUpdate despawns once no entry in bullets is still
 * spawned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ActiveSkill_CallLightning : ActiveSkill
{
    public Timer delayTime = new Timer(0.66f);

    private enum EFireState
    {
        None,
        Firing,
        End,
    }
    private EFireState fireState = EFireState.None;

    /// <summary>
    /// Indexed by charging tier rather than level.
    /// </summary>
    public float[] damageByChargingTier = { 0.4f, 0.5f, 0.6f, 0.7f };
    private float calculatedDamage;

    public int maxAttackNum = 5;
    public float aimRadius = 3f;

    private List<UnitAvatar> targets = new List<UnitAvatar>();
    /// <summary>
    /// Reused hit buffer, so a cast sees at most 15 colliders.
    /// </summary>
    private RaycastHit2D[] cachedHits = new RaycastHit2D[15];

    private List<Bullet> bullets = new();

    public LocalizedString lightningCountFormulaString = new();

    public override void OnDespawn()
    {
        base.OnDespawn();
        fireState = EFireState.None;
        bullets.Clear();
    }

    protected override void OnStartMagic()
    {
        base.OnStartMagic();

        fireState = EFireState.None;

        targets.Clear();

        // For example, tier 2 gives 0.6, and a 50 % magic bonus raises it to 0.9 before the MP
        // bonus and power.
        var damage = damageByChargingTier.SafeRandomAccess(ChargingTier);
        damage += damage * (NetworkCaster.GetCustomStat(ECustomStat.MagicDamageBonus) / 100f);
        damage += damage * (MpSkillDamage * 0.01f);
        damage *= power;
        calculatedDamage = damage;
    }

    protected override void OnServerUpdate()
    {
        base.OnServerUpdate();

        if (fireState == EFireState.None)
        {
            if (delayTime.Update(Time.deltaTime))
            {
                fireState = EFireState.Firing;
                StartCoroutine(FireCoroutine());
            }
        }
        else if (fireState == EFireState.End)
        {
            // Null or already despawned bullets count as finished.
            var allDespawned = true;
            foreach (var b in bullets)
            {
                if (b && b.IsSpawned)
                    allDespawned = false;
            }

            if (allDespawned)
            {
                Despawn();
            }
        }
    }

    IEnumerator FireCoroutine()
    {
        // A zero direction with zero distance turns the cast into a plain overlap test of the
        // circle.
        var length = Physics2D.CircleCastNonAlloc(CastTargetPos, aimRadius, Vector2.zero, cachedHits, 0f, CombatManager.Topdown1FLayerMask);

        List<UnitAvatar> targets = new();
        for (int i = 0; i < length; i++)
        {
            var hit = cachedHits[i];
            var avatar = hit.transform.GetComponent<UnitAvatar>();
            // Keeps only living units whose faction is hostile to the caster for magic damage.
            if (avatar && avatar.IsDead == false && CombatManager.ContainsAttackableFaction(NetworkCaster.GetHostileFactionLayers(EDamageFromType.Magic), avatar.faction))
            {
                targets.Add(avatar);
            }
        }

        if (targets.Count > 0)
        {
            var target = targets.GetRandom();
            var pos = target.transform.position;
        }
        else
        {
            var pos = CastTargetPos + (Vector3)UnityEngine.Random.insideUnitCircle;
        }

        yield return new WaitForSeconds(0.1f);
        fireState = EFireState.End;
    }

    private void HandleAttackTarget(CombatBehaviour target, DamageInstance damage, ProjectileBase projectile)
    {
    }
}
