/*
 * Charm that turns the owner's critical or execution hits into a stored dodge and counterattack.
 * Each qualifying hit adds 0.07 to stacked, and reaching 1 sets isStacked. The next damage
 * calculated against the owner then gains 100 absolute evasion, uses up the stack and strikes back
 * at the attacker's position. Both values are synced so clients can fade the eye sprite in as the
 * stack grows and switch its animator between IDLE and ACTIVE.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class Charm_ShadowEye : Charm_StatusInstance
{
    [Header("Stacked")]
    [SyncVar]
    public float stacked;
    [SyncVar]
    public bool isStacked;

    public float[] damagePercentByLevel = { 100, 150, 200 };
    public string damageId = nameof(Charm_ShadowEye);

    /// <summary>
    /// Seconds until the next hit may add to the stack. OnUpdate counts it down, and it can go
    /// below zero.
    /// </summary>
    private float stackCooldownTimer = 0;

    public Animator2D_Basic shadowEyeAnimator;
    public NewWeaponFireData shadowEyeAttack;

    private void Start()
    {
        // The animator state follows isStacked, which the server sets and syncs, so clients switch
        // to ACTIVE without any extra call.
        var fsmSet = new List<FSMTransitionMetadata>()
        {
            new FSMTransitionMetadata("IDLE", "ACTIVE", new FSMTransitionCriteria(() => isStacked), false),
            new FSMTransitionMetadata("ACTIVE", "IDLE", new FSMTransitionCriteria(() => !isStacked), false),
        };
        shadowEyeAnimator.SetTransition(fsmSet);
    }
    protected override void OnUpdate()
    {
        base.OnUpdate();
        stackCooldownTimer -= Time.deltaTime;
    }
    protected override void Update_Client()
    {
        base.Update_Client();

        // Until the stack is full, the sprite's alpha is half the stack value, so 0.49 draws at
        // about 0.25 opacity. Without an owner, the eye is moved far off screen rather than
        // hidden.
        if (NetworkAvatar)
        {
            if (isStacked)
                shadowEyeAnimator.SetColor(Color.white);
            else
                shadowEyeAnimator.SetColor(new Color(1, 1, 1, stacked * 0.5f));
            shadowEyeAnimator.transform.position = NetworkAvatar.transform.position;
        }
        else
            shadowEyeAnimator.transform.position = new Vector3(-1000, -1000);

    }

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string value;

        if (!showAllLevel)
        {
            value = damagePercentByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("#.#");
        }
        else
        {
            value = damagePercentByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("#.#") + "→"
                  + damagePercentByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
        }

        return new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("STAT", value, GetPositiveColor(virtualLevelOffset)),
        };
    }
    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        NetworkAvatar.OnAttackUnit += StackCritical;
        NetworkAvatar.OnCalculateDamage += CalculateIncomingDamage;
    }
    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        NetworkAvatar.OnAttackUnit -= StackCritical;
        NetworkAvatar.OnCalculateDamage -= CalculateIncomingDamage;

    }
    private void CalculateIncomingDamage(DamageInstance instance)
    {
        if (isStacked)
        {
            // One stored stack cancels one incoming hit. The counterattack is skipped when the
            // damage has no origin, but the stack is used up anyway.
            instance.absoluteEvasionPercent += 100f;
            if (instance.origin)
                CreateBullet(instance.origin.transform.position);
            isStacked = false;
        }
    }
    private void CreateBullet(Vector3 position)
    {
        // Counter damage is the owner's EVASION stat as a fraction times the level percent. 40
        // evasion at the first level gives 0.4 * 100 / 100 = 0.4.
        float dmg = NetworkAvatar.GetCustomStatUnsafe("EVASION") / 100f;
        float damage = dmg * damagePercentByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp) / 100f;
        shadowEyeAttack.CreateAttack(EDamageFromType.None, damage, damageId, true, NetworkAvatar, position, position);
        // The server creates the hit, and the RPC only draws the swing effect on clients.
        RpcCreateBullet(position);
    }
    [ClientRpc]
    private void RpcCreateBullet(Vector3 position)
    {
        if (NetworkAvatar)
        {
            // The owner counts as local when it, or its leader, is one of the spawned players.
            // localId is then 1 if this client owns that spawner and 0 otherwise, and it stays -1
            // when no spawner matches.
            bool isLocalAvatar = false;
            int localId = -1;
            foreach (var spawner in PlayerSpawner.MultiplayerList)
            {
                if (spawner)
                {
                    if (NetworkAvatar.gameObject == spawner.gameObject)
                    {
                        isLocalAvatar = true;
                        localId = spawner.isOwned ? 1 : 0;
                        break;
                    }
                    else if (NetworkAvatar.NetworkLeader && NetworkAvatar.NetworkLeader.gameObject == spawner.gameObject)
                    {
                        isLocalAvatar = true;
                        localId = spawner.isOwned ? 1 : 0;
                        break;
                    }
                }
            }
            bool localDraw = false;
            if (isLocalAvatar)
            {
                localDraw = true;
            }
            shadowEyeAttack.CreateSwingFx(localDraw, NetworkAvatar.transform, position, new Vector3(0, 0, 0), 1, localId);
        }
    }
    private void StackCritical(UnitAvatar avatar, DamageInstance instance)
    {
        // Nothing stacks while a stack is already stored or while there is no current weapon.
        if (instance.IsCriticalOrExecutionAttack && !isStacked && WeaponController && WeaponController.currentWeapon)
        {
            // Hits less than 0.15 seconds apart add nothing. Filling the stack takes at least 15
            // qualifying hits, because 14 steps of 0.07 reach only 0.98, spread over at least 2.1
            // seconds.
            if (stackCooldownTimer > 0)
                return;
            stackCooldownTimer = 0.15f;
            stacked = stacked + 0.14f / 2;
            if (stacked >= 1)
            {
                stacked = 0;
                isStacked = true;
            }
        }
    }
}
