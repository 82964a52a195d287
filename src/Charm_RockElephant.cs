/*
 * Active charm that, when cast on the server, fires a burst of stone bullets at the nearest enemy
 * and then goes on cooldown. A private chance flag controls casting. SpawnFlag clears the flag,
 * the server Update runs coolDownTimer until it reports done and sets the flag back, and paid
 * dashes shorten the remaining time. The flag and timer exist only on the server, so the synced
 * estimatedFireChanceTime lets clients work out the cooldown ratio from network time. A coroutine
 * spawns the bullets in small random groups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Mirror;
using UnityEngine;

public class Charm_RockElephant : Charm_Active
{
    /// <summary>
    /// Network time at which the charm can fire again. The server sets it on cast and moves it
    /// earlier on each paid dash, and clients read it in GetCooldownRatio.
    /// </summary>
    [SyncVar]
    public float estimatedFireChanceTime;


    [Header("StoneBullet")]

    public GameObject stoneBulletPrefab;

    public int[] damagePercentByLevel = { 70, 95, 125, 160, 200 };
    public string damageId = nameof(Charm_RockElephant);
    public Timer coolDownTimer = new Timer(15);
    public float coolDownReductionOnDash = 3;

    /// <summary>
    /// True while the charm is ready. It is not synced, and only server code acts on it.
    /// </summary>
    private bool chance = true;
    public int defaultStoneBulletCount = 3;
    /// <summary>
    /// Attack speed points per extra bullet. The count is defaultStoneBulletCount plus AttackSpeed
    /// divided by this with integer division, so 40 attack speed gives 3 + 2 = 5 bullets.
    /// </summary>
    public int additionalStoneBulletCountByATKSpeed = 15;
    public float stoneBulletCreateRadius = 1.5f;


    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string value;

        if (!showAllLevel)
        {
            value = damagePercentByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString();
        }
        else
        {
            value = damagePercentByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString() + "→"
                  + damagePercentByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
        }

        return new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("PERCENT", value, GetPositiveColor(virtualLevelOffset)),
            new Loc.KeywordValue("COUNT", defaultStoneBulletCount.ToString()),
            new Loc.KeywordValue("ATKSPEED", additionalStoneBulletCountByATKSpeed.ToString()),
        };
    }

    protected override Loc.KeywordValue[] BuildActiveKeywords(int level, int virtualLevelOffset)
    {
        List<Loc.KeywordValue> results = new List<Loc.KeywordValue>(base.BuildActiveKeywords(level, virtualLevelOffset));
        results.Add(new Loc.KeywordValue("REDUCT", coolDownReductionOnDash.ToString("F1")));
        return results.ToArray();
    }

    protected override void OnConnected(int instanceID)
    {
        base.OnConnected(instanceID);

        // The handler is added on connection rather than on effect enable, so HandleDash checks
        // IsEffectEnabled itself. OnDisconnected removes the same delegate.
        NetworkAvatar.OnDashServerside += HandleDash;
    }

    protected override void OnDisconnected()
    {
        base.OnDisconnected();

        NetworkAvatar.OnDashServerside -= HandleDash;
    }

    protected override void Update()
    {
        base.Update();

        if (!isServer)
            return;

        // The timer only advances while the charm is spent. Once it reports done, the charm is
        // ready again.
        if (!chance && coolDownTimer.Update(Time.deltaTime))
        {
            chance = true;
        }
    }

    public override float GetCooldownTime(out bool changeByLevel, int level, int virtualLevelOffset)
    {
        changeByLevel = false;
        return coolDownTimer.time;
    }
    public override float GetCooldownRatio()
    {
        if (isServer)
        {
            if (!chance)
                return 1.0f - coolDownTimer.Ratio;
            else
                return 0.0f;
        }
        else
        {
            // Clients derive the ratio from the synced deadline. With a 15 second cooldown and 6
            // seconds left it is 0.4, and past the deadline it clamps to 0.
            return Mathf.Clamp01((float)(estimatedFireChanceTime - NetworkTime.time) / coolDownTimer.time);
        }
    }
    protected override void FireCastingServer(Vector3 aimedPosition, UnitAvatar aimedTarget)
    {
        base.FireCastingServer(aimedPosition, aimedTarget);
        SpawnFlag(aimedPosition);
    }

    private void SpawnFlag(Vector3 pos)
    {
        if (!chance)
            return;

        chance = false;
        // The deadline is set before any bullet spawns, so clients start showing the cooldown from
        // this cast.
        estimatedFireChanceTime = (float)(NetworkTime.time + coolDownTimer.time);

        // Damage is the owner's DamageReduction custom stat times the level percent. A stat of 50
        // at the first level gives 50 * 70 * 0.01 = 35, and the clamp keeps it at 1 or more.
        float damage = NetworkAvatar.GetCustomStat(ECustomStat.DamageReduction) * damagePercentByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp) * 0.01f;
        damage = Mathf.Clamp(damage, 1, float.PositiveInfinity);
        int bulletAmount = defaultStoneBulletCount + NetworkAvatar.GetCustomStat(ECustomStat.AttackSpeed) / additionalStoneBulletCountByATKSpeed;

        Vector3 targetPosition = pos;
        // First searches within 25 of the aimed point, then within 25 of the owner. If neither
        // search finds a target, the aimed point itself is used.
        var target = PlayerInputController.SearchTargetNearestPoint(NetworkAvatar, pos, 25);

        if (target != null)
        {
            targetPosition = target.transform.position;
        }
        else
        {
            target = PlayerInputController.SearchTargetNearestPoint(NetworkAvatar, NetworkAvatar.transform.position, 25);
            if (target != null)
                targetPosition = target.transform.position;
        }

        StartCoroutine(FireStoneBulletCoroutine(damage, bulletAmount, targetPosition));
    }
    private void HandleDash(Vector2 dashDir, bool isDashCostPaid)
    {
        if (!IsEffectEnabled)
            return;
        if (!isDashCostPaid)
            return;
        if (!chance)
        {
            // Only a charm on cooldown benefits. The synced deadline moves by the same amount so
            // the client ratio stays in step with the server timer.
            coolDownTimer.AddTimer(coolDownReductionOnDash);
            estimatedFireChanceTime = estimatedFireChanceTime - coolDownReductionOnDash;
        }
    }

    private IEnumerator FireStoneBulletCoroutine(float damage, float stoneBulletCount, Vector3 pos)
    {
        // Either 0 or 1. Bullets go out in groups of one or two, and each group is followed by a
        // 0.05 second wait before the next count is rolled.
        int count = UnityEngine.Random.Range(0, 2);

        // The aim point overshoots the target by 3 units along the line from the owner and sits
        // one unit lower. With the owner at the origin and the target at (4, 0, 0), it is (7, -1,
        // 0). It is computed once per burst.
        Vector3 posDirection = pos - NetworkAvatar.transform.position;

        // targetPos란 "적"의 위치에 살짝 떨어진 좌표
        Vector3 targetPos = posDirection.normalized * (3.0f + posDirection.magnitude) + NetworkAvatar.transform.position + Vector3.down;
        
        for (int i = 0; i < stoneBulletCount; i++)
        {
            // Each bullet starts at a random point 0.4 to stoneBulletCreateRadius from the owner's
            // current position and flies toward the same targetPos.
            Vector3 pos0 = NetworkAvatar.transform.position + (Vector3)(UnityEngine.Random.insideUnitCircle.normalized) * UnityEngine.Random.Range(0.4f, stoneBulletCreateRadius);
            Bullet.Pool.Spawn(stoneBulletPrefab,
                              pos0, 
                              true,
                              EDamageFromType.None,
                              damageId,
                              damage,
                              1,
                              1.0f,
                              NetworkAvatar,
                              NetworkAvatar.GetHostileFactionLayers(EDamageFromType.None),
                              0.9f,
                              pos0,
                              targetPos);

            if (count == 0)
            {
                yield return new WaitForSeconds(0.05f);
                count = UnityEngine.Random.Range(0, 2);
            }
            else
            {
                count--;
            }
        }
    }
}
