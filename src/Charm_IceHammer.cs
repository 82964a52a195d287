/*
 * Runs a charm that keeps a hammer trailing its avatar and, each time the ChargingCharm fires,
 * throws a burst of bullets at the nearest hostile unit. OnEnabledEffect wires the charge's OnFire
 * event to Hammer and the avatar's dash and reposition events to this object, and OnDisabledEffect
 * removes the same handlers. The synced attackState drives what players see: OnUpdate sets it to 1
 * once the charge is available, showing hammerBody through HookAttackState, and a dash that
 * activates the charge sets it back to 0. A positive FROSTRELICFLAME stat switches element,
 * prefabs and keyword tags from ice to fire.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using static Loc;
using Mirror;
using UnityEngine;

public class Charm_IceHammer : Charm_StatusInstance
{
    [Header("Damage")]
    public string damageId = "Charm_IceHammer";
    public float defaultDamage = 10f;
    /// <summary>
    /// Percent of the avatar's IceDamage or FireDamage stat added to defaultDamage, read by level
    /// index through SafeRandomAccess in Clamp mode.
    /// </summary>
    public float[] damagePercentByLevel = new float[] { 30f, 60f, 90f, 120f, 150f, 190f, 230f, 280f, 330f, 400f };

    public ChargingCharm chargingCharm;

    /// <summary>
    /// 0 hides hammerBody and 1 shows it; NetworkattackState runs the hook locally, and Mirror runs
    /// it on clients when the value syncs.
    /// </summary>
    [SyncVar(hook = nameof(HookAttackState))]
    public int attackState;

    /// <summary>
    /// Weaver-made setter of attackState: stores the value and runs HookAttackState on a change.
    /// </summary>
    public int NetworkattackState
    {
        get { return attackState; }
        set
        {
            int oldValue = attackState;
            if (oldValue == value) return;
            attackState = value;
            HookAttackState(oldValue, value);
        }
    }

    public GameObject hammerBody;
    public GameObject hammer;
    public GameObject hammer_Flame;
    public GameObject bulletPrefab;
    public GameObject bullet75Prefab;
    public GameObject bulletPrefab_Flame;
    public GameObject bullet75Prefab_Flame;

    public StudioEventEmitter throwSound;

    /// <summary>
    /// Fixed buffer for SearchTarget, so at most 15 hits are examined per search.
    /// </summary>
    private RaycastHit2D[] cachedSearchHits = new RaycastHit2D[15];

    /// <summary>
    /// Aim offset from the hammer when no target is found; it stays zero until the first dash, so
    /// untargeted shots then aim at the hammer's own position.
    /// </summary>
    private Vector2 lastDashDirection = Vector2.zero;

    /// <summary>
    /// ICE_DMG is the level's percent, e.g. "60" at index 1, or with showAllLevel the first entry,
    /// an arrow and the entry at maxLevel. With an avatar whose status counts, DAMAGE is
    /// defaultDamage plus the elemental stat times that percent, e.g. 10 + 50 × 0.9 = 55 at index
    /// 2, leaving out the bonuses HammerCoroutine adds, and TIME is the charge's current timer;
    /// otherwise DAMAGE is plain defaultDamage and TIME the default timer.
    /// </summary>
    public override KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string damage = "";

        if (!showAllLevel)
            damage = (damagePercentByLevel.SafeRandomAccess<float>(this.LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp)).ToString("#.#");
        else
            damage = (damagePercentByLevel.SafeRandomAccess<float>(0, ArrayExtensions.ERandomAccessType.Clamp)).ToString("#.#") + "→" + (damagePercentByLevel.SafeRandomAccess<float>(maxLevel, ArrayExtensions.ERandomAccessType.Clamp)).ToString();

        if(avatar && !ignoreAvatarStatus)
        {
            bool isFameRelic = avatar.GetCustomStatUnsafe("FROSTRELICFLAME") > 0;
            float baseDamage = defaultDamage + avatar.GetCustomStat(isFameRelic ? ECustomStat.FireDamage : ECustomStat.IceDamage) * (this.damagePercentByLevel.SafeRandomAccess<float>(this.LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp) / 100f);

            return new KeywordValue[]
            {
                new KeywordValue("ELEMENTALDAMAGE", isFameRelic ? "<tag=FireDamage>" : "<tag=IceDamage>" ),
                new KeywordValue("TIME", this.chargingCharm.GetChargeTimer().ToString("0.#")),
                new KeywordValue("DEF_DMG", this.defaultDamage.ToString("#.#")),
                new KeywordValue("ICE_DMG", damage, Charm_Basic.GetPositiveColor(virtualLevelOffset)),
                new KeywordValue("DAMAGE", baseDamage.ToString("#"), Charm_Basic.GetPositiveColor(virtualLevelOffset)),

            };
        }


        return new KeywordValue[]
        {
            new KeywordValue("ELEMENTALDAMAGE", "<tag=IceDamage>" ),
            new KeywordValue("TIME", this.chargingCharm.defaultChargeTimer.ToString("0.#")),
            new KeywordValue("DEF_DMG", this.defaultDamage.ToString("#.#")),
            new KeywordValue("ICE_DMG", damage, Charm_Basic.GetPositiveColor(virtualLevelOffset)),
            new KeywordValue("DAMAGE", this.defaultDamage.ToString("#"), Charm_Basic.GetPositiveColor(virtualLevelOffset)),
        };
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // Eases the hammer toward a point offset by the avatar's localScale.x on x, covering 5 ×
        // deltaTime of the gap per frame (about 8% at 60 fps), so it trails instead of snapping.
        Vector3 diff = NetworkAvatar.transform.position - base.transform.position + new Vector3(NetworkAvatar.transform.localScale.x, 0f, 0f);
        base.transform.position += diff * 5f * Time.deltaTime;

        // Raises the hammer when the charge becomes ready; OnBeginDash lowers it again when it
        // activates the charge.
        if(attackState == 0 && chargingCharm.isAvailable)
        {
            NetworkattackState = 1;
        }
    }
    protected override void Update_Client()
    {
        base.Update_Client();
        if (!IsEffectEnabled) return;

        // While the hammer is shown, keeps the ice or flame model in step with FROSTRELICFLAME,
        // which can change after the hook last ran.
        if (hammerBody.activeSelf)
        {
            bool isFameRelic = NetworkAvatar.GetCustomStatUnsafe("FROSTRELICFLAME") > 0;
            hammer.gameObject.SetActive(!isFameRelic);
            hammer_Flame.gameObject.SetActive(isFameRelic);
        }
            
    }
    protected override void OnConnected(int instanceID)
    {
        base.OnConnected(instanceID);
        this.chargingCharm.SetAvatar(NetworkAvatar);
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        base.transform.position = this.NetworkAvatar.transform.position + (Vector3)UnityEngine.Random.insideUnitCircle;
        chargingCharm.EnableEffect();

        // Each handler added here is removed in OnDisabledEffect; enabling twice without disabling
        // would attach them twice.
        chargingCharm.OnFire += Hammer;
        NetworkAvatar.OnDashServerside += OnBeginDash;
        NetworkAvatar.OnSetPositionServerside += OnSetPositionServerside;
        if (WeaponController)
        {
            WeaponController.OnBeginDashAttackAnimation += OnBeginDashAttackAnimation;
        }

        bool isFameRelic = NetworkAvatar.GetCustomStatUnsafe("FROSTRELICFLAME") > 0;
        hammer.gameObject.SetActive(!isFameRelic);
        hammer_Flame.gameObject.SetActive(isFameRelic);
    }
    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        chargingCharm.DisableEffect();
        chargingCharm.OnFire -= Hammer;
        NetworkAvatar.OnDashServerside -= OnBeginDash;
        NetworkAvatar.OnSetPositionServerside -= OnSetPositionServerside;
        if (WeaponController)
        {
            WeaponController.OnBeginDashAttackAnimation -= OnBeginDashAttackAnimation;
        }
    }

    public override void OnCharmEffectRefreshed()
    {
        base.OnCharmEffectRefreshed();
        // Only the server recomputes the charge time after a refresh.
        if (isServer)
        {
            chargingCharm.UpdateChargeTime();
        }
    }

    private void OnSetPositionServerside(Vector3 position, bool teleport)
    {
        // On a teleport the hammer jumps near the new position instead of easing across the whole
        // gap in OnUpdate.
        if(teleport)
        {
            base.transform.position = position + (Vector3)UnityEngine.Random.insideUnitCircle;
        }
    }

    private void OnBeginDashAttackAnimation()
    {
        
    }

    private void Hammer(int fireCount, float damageMultiplier, float mpBonus, float mpDamage_MaxMP)
    {
       base.StartCoroutine(HammerCoroutine(fireCount, damageMultiplier, mpBonus, mpDamage_MaxMP));
    }
    /// <summary>
    /// The element is read once per burst, while the damage stats below are re-read for every shot.
    /// </summary>
    private IEnumerator HammerCoroutine(int fireCount, float damageMultiplier,float mpBonus, float mpDamage_MaxMP)
    {
        bool isFameRelic = NetworkAvatar.GetCustomStatUnsafe("FROSTRELICFLAME") > 0;

        for (int i = 0; i < fireCount; i++)
        {
            // Start point and target are taken afresh each shot, so aim follows movement during
            // the burst.
            var startPos = this.transform.position;

            var target = SearchTarget();
            var targetPos = target ? (Vector2)target.transform.position : (Vector2)startPos + this.lastDashDirection;

            //------
            // 發彈
            //------

            // 彈類：位置 + 傷害 + 穿透 + kbInfo
            var damage = this.defaultDamage + NetworkAvatar.GetCustomStat(isFameRelic ? ECustomStat.FireDamage : ECustomStat.IceDamage) * (this.damagePercentByLevel.SafeRandomAccess<float>(this.CurrentLevelToIdx(),ArrayExtensions.ERandomAccessType.Clamp) / 100f);
            // Worked example: 55 base, FROSTRELICDAMAGE 20 gives 66, mpDamage_MaxMP 4 gives 70,
            // damageMultiplier 0.75 gives 52.5, mpBonus 1 leaves 52.5.
            damage = damage + damage * (NetworkAvatar.GetCustomStatUnsafe("FROSTRELICDAMAGE"))/100f;    //狮王阿尼克遗物
            damage += mpDamage_MaxMP;
            var bulletPfb = isFameRelic ? bulletPrefab_Flame : bulletPrefab;
            // A multiplier of 0.75 or less switches to the 75 prefab of the current element.
            if(damageMultiplier <= 0.75f)
            {
                bulletPfb = isFameRelic ? bullet75Prefab_Flame : bullet75Prefab;
            }
            damage *= damageMultiplier;
            damage *= mpBonus;
            Bullet.Pool.Spawn(bulletPfb,
                              startPos,
                              true,
                              EDamageFromType.None,
                              this.damageId,
                              damage,
                              25,
                              2f,
                              NetworkAvatar,
                              NetworkAvatar.GetHostileFactionLayers(EDamageFromType.None),
                              0.5f,
                              startPos,
                              targetPos, 
                              null,
                              null,
                              0f,
                              isFameRelic ? EDamageElementalType.Fire : EDamageElementalType.Ice,
                              true);

            this.RpcCreateHammer();

            // Shots are 0.25 s apart, e.g. fireCount 3 spawns at 0, 0.25 and 0.5 s.
            yield return new WaitForSeconds(0.25f);
        }

    }

    [ClientRpc]
    private void RpcCreateHammer()
    {
        this.throwSound.Play();
    }

    private void OnBeginDash(Vector2 direction, bool isDashCostPaid)
    {
        this.lastDashDirection = direction;

        // 重錘之舞
        if (NetworkAvatar.GetCustomStatUnsafe("DASHATTACKICEHAMMER") > 0)
        {
            // A paid dash with DASHATTACKICEHAMMER moves the hammer to the swing point and calls
            // ActivateChargingCharmNoCount(0.6f) even when the charge isn't available.
            if (isDashCostPaid)
            {
                // 變更位置 到 玩家舞嘴
                base.transform.position = WeaponController.shoulder.swingPoint.position;
                chargingCharm.ActivateChargingCharmNoCount(0.6f);
            }
        }

        // Only an available charge is activated, and only then is the hammer lowered until
        // OnUpdate raises it again.
        if (!chargingCharm.isAvailable) return;
        chargingCharm.ActivateChargingCharm(1f);
        NetworkattackState = 0;
    }

    /// <summary>
    /// Returns the nearest living hostile UnitAvatar other than the avatar within an 18 × 18 box
    /// centred on it, or null. The cast has zero direction and distance, so it only tests overlap
    /// at that spot.
    /// </summary>
    private UnitAvatar SearchTarget()
    {
        var searchThrshold = 18f;
        Vector2 boxSize = new Vector2(searchThrshold, searchThrshold);
        var count = Physics2D.BoxCastNonAlloc(NetworkAvatar.transform.position, boxSize, 0f, Vector2.zero, this.cachedSearchHits, 0f, CombatManager.Topdown1FLayerMask);

        UnitAvatar closestTarget = null;
        for (int i=0; i < count; i++)
        {
            var hit = cachedSearchHits[i];
            var hitTransform = hit.transform;

            var hitbox = hitTransform.GetComponent<Hitbox>();
            if (hitbox == null) continue;

            var hitbehaviour = hitbox.GetCombatBehaviour(0);
            if (!hitbehaviour) continue;

            var targetAvatar = hitbehaviour as UnitAvatar;
            if (!targetAvatar) continue;
            if (targetAvatar.IsDead) continue;
            if (targetAvatar == NetworkAvatar) continue;
            if (CombatManager.ContainsAttackableFaction(targetAvatar.GetHostileFactionLayers(EDamageFromType.None), this.NetworkAvatar.faction) == false) continue;
            // The first valid hit becomes the candidate; later hits replace it only when strictly
            // closer, so ties keep the earlier one.
            if (!closestTarget)
            {
                closestTarget = targetAvatar;
                continue;
            }

            var distance_Closest = Vector3.Distance(closestTarget.transform.position, NetworkAvatar.transform.position);
            var cur = Vector3.Distance(targetAvatar.transform.position, NetworkAvatar.transform.position);
            if (cur < distance_Closest) closestTarget = targetAvatar;
        }

        return closestTarget;
    }

    /// <summary>
    /// The null check lets the hook run before an avatar is bound, toggling only hammerBody.
    /// </summary>
    void HookAttackState(int oldState, int newState)
    {
        hammerBody.gameObject.SetActive(newState == 1);

        if(this.NetworkAvatar != null)
        {
            bool isFameRelic = NetworkAvatar.GetCustomStatUnsafe("FROSTRELICFLAME") > 0;
            hammer.gameObject.SetActive(!isFameRelic);
            hammer_Flame.gameObject.SetActive(isFameRelic);
        }
       
    }


}
