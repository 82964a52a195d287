/*
 * A bow follows the avatar, reloads arrows over time on the server and fires all ready arrows in a
 * timed burst when its charging charm fires. The server's OnUpdate adds one arrow per reload
 * interval up to arrowReloadLimit. FireCastingServer picks a target point and activates the
 * charging charm, whose OnFire event is wired to Fire. FireCoroutine spends the arrows and sends
 * Rpcs that set the triggers driving the animator state graph built in Start. Arrow count, firing
 * flag and aim angle are SyncVars, so clients only display the server's state. The FROSTRELICFLAME
 * stat switches between ice and fire bows, bullets and damage.
 */
using UnityEngine;
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class Charm_IceBow : Charm_Active
{
    public float defaultDamage = 10;
    /// <summary>
    /// Percent of the avatar's IceDamage or FireDamage stat added to defaultDamage, indexed by
    /// level; e.g. index 1 with IceDamage 20 gives 10 + 20 * 0.6 = 22.
    /// </summary>
    public float[] damagePercentByLevel = new float[] { 30, 60, 90, 120, 150 };
    public string damageId = "Charm_IceBow";
    public float fireInterval = 0.1f;
    /// <summary>
    /// Base seconds per arrow; OnUpdate shortens it by the CHARGINGCHARMBONUS stat.
    /// </summary>
    public float arrowReloadTime = 0.5f;
    public int arrowReloadLimit = 6;

    [Header("Bow")]
    public Animator2D_Basic bowAnimator = default;
    public Animator2D_Basic bowAnimator_Flame = default;
    public GameObject bulletPrefab = default;
    public GameObject bulletPrefab_Flame = default;
    /// <summary>
    /// True for the whole burst; while set, reloading stops, new casts are refused and aiming holds
    /// on the target point.
    /// </summary>
    [SyncVar] public bool arrowFiring = false;
    public bool NetworkarrowFiring { get => arrowFiring; set => arrowFiring = value; }
    [SyncVar(hook = nameof(HookReadyArrowCount))] public int readyArrowCount = 0;

    /// <summary>
    /// Weaver-made setter of readyArrowCount: stores the value and runs HookReadyArrowCount on a change.
    /// </summary>
    public int NetworkreadyArrowCount
    {
        get { return readyArrowCount; }
        set
        {
            int oldValue = readyArrowCount;
            if (oldValue == value) return;
            readyArrowCount = value;
            HookReadyArrowCount(oldValue, value);
        }
    }
    /// <summary>
    /// Stored as short, so the fractional part of the angle is dropped.
    /// </summary>
    [SyncVar] public short arrowAimingAngle = 0;
    public short NetworkarrowAimingAngle { get => arrowAimingAngle; set => arrowAimingAngle = value; }
    /// <summary>
    /// Its duration is overwritten in OnEnabledEffect and on every server update, so the
    /// constructor value does not matter.
    /// </summary>
    private Timer arrowReloadTimer = new Timer(0.5f);
    /// <summary>
    /// Set only on the server in FireCastingServer; FireArrow and the server's firing-time aim read
    /// it.
    /// </summary>
    private Vector3 arrowAnimingTargetPos = Vector3.zero;

    [Header("UI")]
    public TMP_Text arrowCountText = default;

    [Header("Charging Charm")]
    public ChargingCharm chargingCharm = default;


    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string percent;
        if (!showAllLevel)
            percent = damagePercentByLevel.SafeRandomAccess(LevelToIdx(level)).ToString();
        else
            percent = damagePercentByLevel.SafeRandomAccess(0).ToString() + "→" + damagePercentByLevel.SafeRandomAccess(maxLevel).ToString();

        // With an avatar, the tooltip shows the real damage and element; without one, it shows ice
        // with only the default damage.
        if (avatar && !ignoreAvatarStatus)
        {
            var isFlame = avatar.GetCustomStatUnsafe("FROSTRELICFLAME") > 0;
            var damage = defaultDamage + avatar.GetCustomStat(isFlame ? ECustomStat.FireDamage : ECustomStat.IceDamage) * (damagePercentByLevel.SafeRandomAccess(LevelToIdx(level)) / 100f);
            return new[]
            {
                new Loc.KeywordValue("PERCENT", percent, GetPositiveColor(virtualLevelOffset)),
                new Loc.KeywordValue("ELEMENTALDAMAGE", isFlame ? "<tag=FireDamage>" : "<tag=IceDamage>"),
                new Loc.KeywordValue("DEF_DMG", defaultDamage.ToString("#.#")),
                new Loc.KeywordValue("DAMAGE", damage.ToString("#"), GetPositiveColor(virtualLevelOffset)),
                new Loc.KeywordValue("RELOADTIME", arrowReloadTime.ToString("0.0")),
                new Loc.KeywordValue("MAX", arrowReloadLimit.ToString())
            };
        }
        else
            return new[]
            {
                new Loc.KeywordValue("PERCENT", percent, GetPositiveColor(virtualLevelOffset)),
                new Loc.KeywordValue("ELEMENTALDAMAGE", "<tag=IceDamage>"),
                new Loc.KeywordValue("DEF_DMG", defaultDamage.ToString("#.#")),
                new Loc.KeywordValue("DAMAGE", defaultDamage.ToString("#"), GetPositiveColor(virtualLevelOffset)),
                new Loc.KeywordValue("RELOADTIME", arrowReloadTime.ToString("0.0")),
                new Loc.KeywordValue("MAX", arrowReloadLimit.ToString())
            };
    }
    protected override Loc.KeywordValue[] BuildActiveKeywords(int level, int virtualLevelOffset)
    {
        var result = new List<Loc.KeywordValue>(base.BuildActiveKeywords(level, virtualLevelOffset));
        result.Add(new Loc.KeywordValue("RELOADTIME", arrowReloadTime.ToString("0.0")));
        result.Add(new Loc.KeywordValue("MAX", arrowReloadLimit.ToString()));
        return result.ToArray();
    }

    private void Start()
    {
        // Both animators share this graph: IDLE goes to READY once arrows exist, READY and FIRE go
        // to FIRE or FIRE_END on their triggers, and READY returns to IDLE only when no burst is
        // running and no arrows remain.
        var transitionMetaDatas = new List<FSMTransitionMetadata>()
        {
            new FSMTransitionMetadata("IDLE", "READY",
                new FSMTransitionCriteria(() => readyArrowCount > 0), false),
            new FSMTransitionMetadata("READY", "FIRE",
                new FSMTransitionCriteria(() => fireAnimationTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("READY", "FIRE_END",
                new FSMTransitionCriteria(() => fireEndAnimationTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("FIRE", "FIRE",
                new FSMTransitionCriteria(() => fireAnimationTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("FIRE", "FIRE_END",
                new FSMTransitionCriteria(() => fireEndAnimationTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("FIRE", "READY",
                new FSMTransitionCriteria(() => true), true),
            new FSMTransitionMetadata("FIRE_END", "IDLE",
                new FSMTransitionCriteria(() => true), true),
            new FSMTransitionMetadata("READY", "IDLE",
                new FSMTransitionCriteria(() => arrowFiring == false && readyArrowCount == 0), false)
        };

        bowAnimator.SetTransition(transitionMetaDatas);
        bowAnimator_Flame.SetTransition(transitionMetaDatas);
    }

    protected override void OnConnected(int instanceID)
    {
        base.OnConnected(instanceID);
        chargingCharm.SetAvatar(NetworkAvatar);
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        // Places the bow at a random offset within one unit of the avatar.
        transform.position = NetworkAvatar.transform.position + (Vector3)UnityEngine.Random.insideUnitCircle;
        NetworkAvatar.OnSetPositionServerside += OnSetPositionServerside;

        // Restarts reload progress from zero each time the effect is enabled.
        arrowReloadTimer.time = arrowReloadTime;
        arrowReloadTimer.Ratio = 0;

        chargingCharm.EnableEffect();
        // Unsubscribed in OnDisabledEffect; a second subscription without removal would make each
        // charge fire twice.
        chargingCharm.OnFire += Fire;

        var hasFlame = NetworkAvatar.GetCustomStatUnsafe("FROSTRELICFLAME") > 0;
        // Picks the visible bow at enable time; Update_Client swaps it later if the stat changes.
        bowAnimator.gameObject.SetActive(!hasFlame);
        bowAnimator_Flame.gameObject.SetActive(hasFlame);
    }
    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        transform.position = new Vector3(-9999, -9999);
        NetworkAvatar.OnSetPositionServerside -= OnSetPositionServerside;

        chargingCharm.DisableEffect();
        chargingCharm.OnFire -= Fire;
    }
    public override void OnCharmEffectRefreshed()
    {
        base.OnCharmEffectRefreshed();
        if (isServer)
        {
            chargingCharm.UpdateChargeTime();
        }
    }

    /// <summary>
    /// Only teleports snap the bow; ordinary movement is handled by the smooth follow in OnUpdate.
    /// </summary>
    private void OnSetPositionServerside(Vector3 position, bool teleport)
    {
        if (teleport)
            transform.position = position + (Vector3)UnityEngine.Random.insideUnitCircle;
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        {
            // Aims one unit behind the avatar, opposite its facing given by localScale.x, and
            // closes 5 * deltaTime of the gap per frame; a 2-unit gap at 0.02 s moves 0.2 units.
            var p = (NetworkAvatar.transform.position - transform.position) + new Vector3(-NetworkAvatar.transform.localScale.x, 0, 0);
            transform.position += p * 5 * Time.deltaTime;
        }

        // Following runs on every instance; reloading is server-only.
        if (isServer == false)
            return;

        if (arrowFiring == false && readyArrowCount < arrowReloadLimit)
        {
            var chargeDamageBonus = NetworkAvatar.GetCustomStatUnsafe("CHARGINGCHARMBONUS");
            // The bonus is a percent: 50 gives 0.5 / 1.5 ≈ 0.33 s per arrow; negative values fall
            // back to the base time.
            if (chargeDamageBonus >= 0)
                arrowReloadTimer.time = arrowReloadTime / (1f + chargeDamageBonus * 0.01f);
            else
                arrowReloadTimer.time = arrowReloadTime;
            // Goes through the setter so the hook also runs on the server.
            if (arrowReloadTimer.Update(Time.deltaTime))
                NetworkreadyArrowCount = readyArrowCount + 1;
        }
    }

    /// <summary>
    /// Handler for chargingCharm.OnFire; the parameters pass unchanged to every arrow.
    /// </summary>
    private void Fire(int fireCount, float damageMultiplier, float mpBonus, float mpDamage_MaxMP)
    {
        StartCoroutine(FireCoroutine(fireCount, damageMultiplier, mpBonus, mpDamage_MaxMP));
    }
    private IEnumerator FireCoroutine(int fireCount, float damageMultiplier, float mpBonus, float mpDamage_MaxMP)
    {
        NetworkarrowFiring = true;
        // Snapshot of the count; reloading is paused while arrowFiring is set, so no arrows are
        // added mid-burst.
        var arrowCount = readyArrowCount;
        arrowReloadTimer.Ratio = 0;
        for (int i = 0; i < arrowCount; ++i)
        {
            if (i != 0)
            {
                // The first arrow leaves at once and the rest follow at fireInterval gaps, e.g. 6
                // arrows at 0.1 s take 0.5 s.
                yield return new WaitForSeconds(fireInterval);
            }
            FireArrow(fireCount, damageMultiplier, mpBonus, mpDamage_MaxMP);
            chargingCharm.ResetTimer();

            // Only the last arrow sends FIRE_END, which lets the animator return to IDLE.
            if (i == arrowCount - 1)
                RpcFireEndAnimation();
            else
                RpcFireAnimation();

            NetworkreadyArrowCount = readyArrowCount - 1;
        }
        yield return new WaitForSeconds(0.1f);
        // Clearing the count and the flag reopens reloading and casting.
        NetworkreadyArrowCount = 0;
        NetworkarrowFiring = false;
    }
    private void FireArrow(int fireCount, float damageMultiplier, float mpBonus, float mpDamage_MaxMP)
    {
        var isFlame = NetworkAvatar.GetCustomStatUnsafe("FROSTRELICFLAME") > 0;
        var damage = defaultDamage + NetworkAvatar.GetCustomStat(isFlame ? ECustomStat.FireDamage : ECustomStat.IceDamage) * (damagePercentByLevel.SafeRandomAccess(CurrentLevelToIdx()) / 100f);
        //----------------------------BOOST-------------------------------
        damage += damage * NetworkAvatar.GetCustomStatUnsafe("FROSTRELICDAMAGE") / 100f;
        damage *= damageMultiplier;
        damage *= mpBonus;
        damage += mpDamage_MaxMP;
        //----------------------------------------------------------------

        var toTargetVec = arrowAnimingTargetPos - bowAnimator.transform.position;
        var angle = BratavexUtility.GetAngle(toTargetVec);
        var length = toTargetVec.magnitude;
        // Each arrow is 10 degrees from the previous one, starting at angle - fireCount * 5;
        // fireCount 3 gives angle - 15, angle - 5 and angle + 5.
        var deltaAngle = fireCount * 10;

        var prefab = isFlame ? bulletPrefab_Flame : bulletPrefab;

        for (int i = 0; i < fireCount; ++i)
        {
            var rad = angle - deltaAngle * 0.5f + i * 10;
            var p0 = bowAnimator.transform.position;
            // Each end point lies at the target's distance along that arrow's angle.
            var p1 = p0 + BratavexUtility.GetVector3FromAngle(rad) * length;
            Bullet.Pool.Spawn(prefab, p0, true, EDamageFromType.None, damageId, damage, 25, 2, NetworkAvatar, NetworkAvatar.GetHostileFactionLayers(), 0, p0, p1, null, null, 0, isFlame ? EDamageElementalType.Fire : EDamageElementalType.Ice);
        }
    }

    protected override void Update_Client()
    {
        base.Update_Client();
        if (IsEffectEnabled == false)
            return;

        var hasFlame = NetworkAvatar.GetCustomStatUnsafe("FROSTRELICFLAME") > 0;
        // When the stat changes, the outgoing animator is reset to its entry state before being
        // hidden, so it starts fresh when shown again.
        if (bowAnimator.gameObject.activeSelf & hasFlame)
        {
            bowAnimator.SetEntryState();
            bowAnimator.gameObject.SetActive(false);
            bowAnimator_Flame.gameObject.SetActive(true);
        }
        else if (bowAnimator_Flame.gameObject.activeSelf && !hasFlame)
        {
            bowAnimator_Flame.SetEntryState();
            bowAnimator_Flame.gameObject.SetActive(false);
            bowAnimator.gameObject.SetActive(true);
        }

        // The server aims at the look position while idle and at the target point during a burst,
        // then syncs the angle; clients only apply the synced angle.
        if (arrowFiring == false)
        {
            if (isServer)
            {
                var toLook = (Vector3)NetworkAvatar.CurrentLookingPosition - bowAnimator.transform.position;
                toLook = toLook.normalized;
                bowAnimator.transform.eulerAngles = new Vector3(0, 0, BratavexUtility.GetAngle(toLook));
                bowAnimator_Flame.transform.eulerAngles = new Vector3(0, 0, BratavexUtility.GetAngle(toLook));

                NetworkarrowAimingAngle = (short)BratavexUtility.GetAngle(toLook);
            }
            else
            {
                bowAnimator.transform.eulerAngles = new Vector3(0, 0, arrowAimingAngle);
                bowAnimator_Flame.transform.eulerAngles = new Vector3(0, 0, arrowAimingAngle);
            }
        }
        else
        {
            if (isServer)
            {
                var toLook = arrowAnimingTargetPos - bowAnimator.transform.position;
                toLook = toLook.normalized;
                bowAnimator.transform.eulerAngles = new Vector3(0, 0, BratavexUtility.GetAngle(toLook));
                bowAnimator_Flame.transform.eulerAngles = new Vector3(0, 0, BratavexUtility.GetAngle(toLook));

                NetworkarrowAimingAngle = (short)BratavexUtility.GetAngle(toLook);
            }
            else
            {
                bowAnimator.transform.eulerAngles = new Vector3(0, 0, arrowAimingAngle);
                bowAnimator_Flame.transform.eulerAngles = new Vector3(0, 0, arrowAimingAngle);
            }
        }
    }

    public Trigger fireAnimationTrigger = new Trigger();
    public Trigger fireEndAnimationTrigger = new Trigger();
    [ClientRpc]
    public void RpcFireAnimation()
    {
        fireAnimationTrigger.SetValue(true);
    }
    [ClientRpc]
    public void RpcFireEndAnimation()
    {
        fireEndAnimationTrigger.SetValue(true);
    }

    public override float GetCooldownRatio()
    {
        // 0 means ready; the server also requires chargingCharm.isAvailable, while clients check
        // only the synced values.
        if (isServer)
        {
            return arrowFiring == false && readyArrowCount > 0 && chargingCharm.isAvailable ? 0 : 1;
        }
        else
            return arrowFiring == false && readyArrowCount > 0 ? 0 : 1;
    }
    protected override void FireCastingServer(Vector3 aimedPosition, UnitAvatar aimedTarget)
    {
        base.FireCastingServer(aimedPosition, aimedTarget);
        if (arrowFiring || readyArrowCount <= 0 || !chargingCharm.isAvailable)
            return;
        // Target choice: the nearest target within 16 of the aimed point, else the nearest within
        // 16 of the avatar, else the aimed point itself.
        var target = PlayerInputController.SearchTargetNearestPoint(NetworkAvatar, aimedPosition, 16);
        if (target != null)
        {
            arrowAnimingTargetPos = target.transform.position;
        }
        else
        {
            target = PlayerInputController.SearchTargetNearestPoint(NetworkAvatar, NetworkAvatar.transform.position, 16);
            if (target != null)
            {
                arrowAnimingTargetPos = target.transform.position;
            }
            else
            {
                arrowAnimingTargetPos = aimedPosition;
            }
        }

        chargingCharm.ActivateChargingCharm(1f);
    }

    /// <summary>
    /// Runs on clients through SyncVar sync and on the server through the setter; only the server
    /// updates the effect HUD value.
    /// </summary>
    private void HookReadyArrowCount(int oldCount, int newCount)
    {
        if (arrowCountText)
        {
            arrowCountText.text = newCount.ToString();
        }
        if (isServer)
        {
            NetworkAvatar.SetEffectHUDValue(chargingCharm.EnabledEffectHUDId, newCount.ToString());
        }

    }
}
