/*
 * Runs a dagger weapon that adds a parry, a stored fury count and optional dash-attack upgrades on
 * top of WeaponSimple. The server does most of the work. Input handlers set animation triggers,
 * and StartSpecialAttackAnimation takes MP for the parry. Parry, evade and attack events from the
 * controller feed AddFury, and HandleBeginAnimation spends one fury per use. Update runs server
 * timers that expire parry reservations, refund windows, crit rolls and fury, and it charges fury
 * over time while EVASIONFURY is positive. Synced fury values reach clients through hooks, which
 * drive the blade renderer and an owner-only bar that remote clients fill by counting their own
 * elapsed time.
 */
using Mirror;
using UnityEngine;

public class WeaponSimple_Dagger : WeaponSimple
{
    /// <summary>
    /// Controller given to OnInitialized. Handlers are attached to its events and its unitAvatar's
    /// events, and they are removed from the previous controller before it is replaced.
    /// </summary>
    private WeaponControllerSimple parry;

    [Header("UI")] public UI_DaggerBar daggerBarPrefab;
    /// <summary>
    /// Created once in Awake as a child of this object. It is shown only for a locally owned
    /// controller, parked at -1000 on x when hidden, and destroyed in OnDestroy.
    /// </summary>
    private UI_DaggerBar daggerBar;

    [Header("Hold To Attack")] private bool isAttackButtonDown;

    /// <summary>
    /// Set when a parry or fury attack is triggered, and it blocks SubAttackButtonDown until
    /// StartSpecialAttackAnimation, CancelWeaponAction or the 4-second timeout in Update clears it.
    /// </summary>
    [Header("Parry Cost")] public bool parryReserved;
    private float parryReservedTime;
    /// <summary>
    /// Refund window. Once costPaid is set, Update clears it when this 0.5-second timer reports
    /// done, so a parry landing after that gets no MP back.
    /// </summary>
    private Timer payDisableTimer = new (0.5f);
    private bool costPaid;

    /// <summary>
    /// Base cost is 7 with easyParry, else 10, reduced by SPECIALATTACKCOSTREDUCTION percent,
    /// floored at 0 and truncated. Example: 10 with a stat of 25 gives 10 - 2.5 = 7.5, returned as
    /// 7. A stat above 100 makes the value negative, which is clamped to 0.
    /// </summary>
    public int ParryCost
    {
        get
        {
            var cost = 0f;
            if (easyParry)
            {
                cost = 7;
            }
            else
                cost = 10;

            cost -= cost * (Networkowner.unitAvatar.GetCustomStatUnsafe("SPECIALATTACKCOSTREDUCTION") / 100f);
            if (cost < 0)
            {
                cost = 0;
            }

            return (int)cost;
        }
    }

    [Header("Throw Dagger")] public bool throwDagger;

    [Header("Wide Parry")] public bool wideParry;

    [Header("Heal Parry")] public bool healParry;
    
    [Header("Easy Parry")] public bool easyParry;

    [Header("Evade Fury")] public bool evadeFury;

    /// <summary>
    /// True while the server is timing an evasion-fury charge. Every change runs the hook, which
    /// restarts the client's estimated elapsed time.
    /// </summary>
    [Header("Atkspd Fury")] [SyncVar(hook = nameof(HookFuryCounting))] public bool evasionFuryCounting = false;

    /// <summary>
    /// Weaver-made setter of evasionFuryCounting: stores the value and runs HookFuryCounting on a change.
    /// </summary>
    public bool NetworkevasionFuryCounting
    {
        get { return evasionFuryCounting; }
        set
        {
            bool oldValue = evasionFuryCounting;
            if (oldValue == value) return;
            evasionFuryCounting = value;
            HookFuryCounting(oldValue, value);
        }
    }
    /// <summary>
    /// Base charge length of 2.8 seconds. Update advances it by deltaTime times the boost ratio, so
    /// more EVASION makes the charge finish sooner.
    /// </summary>
    private Timer evasionFuryTimer = new Timer(2.8f);
    public float evasionFuryEstimatedTime;
    /// <summary>
    /// Boosted charge duration computed on the server. Remote clients divide their own elapsed time
    /// by it to fill the bar.
    /// </summary>
    [SyncVar] public float evasionFuryTime;
    public float NetworkevasionFuryTime { get => evasionFuryTime; set => evasionFuryTime = value; }

    /// <summary>
    /// Base cap on currentFury before AddFury adds DAGGERTRANCEBONUS and doubleFury and doubles it
    /// for critFury.
    /// </summary>
    public int maxFury = 1;

    [Header("Fury Invincible")] private float defaultFuryInvincibleTime = 0.18f;

    [Header("Fury")] [SyncVar(hook = nameof(HookFuryValueChanged))] public int currentFury = 0;

    /// <summary>
    /// Weaver-made setter of currentFury: stores the value and runs HookFuryValueChanged on a change.
    /// </summary>
    public int NetworkcurrentFury
    {
        get { return currentFury; }
        set
        {
            int oldValue = currentFury;
            if (oldValue == value) return;
            currentFury = value;
            HookFuryValueChanged(oldValue, value);
        }
    }

    /// <summary>
    /// Fury decay timer. SetTimer(0) restarts it on each fury gain, and Update clears all fury when
    /// it finishes, but only while EVASIONFURY is not positive.
    /// </summary>
    public Timer furyDisableTimer = new Timer(10f);
    public GameObject furyTrailFx;

    [Header("Pass Fury")] public bool passFury;
    public int passFuryDamageBonus = 0;

    [Header("Double Fury")] public bool doubleFury;

    public bool critFury;
    /// <summary>
    /// Set after a crit fury roll so that only one roll happens per 0.05-second critFuryRollTimer
    /// window, even when one attack lands several hits.
    /// </summary>
    private bool critFuryRoll;

    [Header("Crit Fury")]
    public float critFuryThreshold = 0.2f;
    private Timer critFuryRollTimer = new (0.05f);

    [Header("Lightning Fury")] public bool lightningFury;
    
    public event System.Action OnUseFury;

    public float furyDisableEstimatedTime;

    [Header("Basic Attack Final")] public CharacterBuff basicAttackFinalBuffPrefab;

    public bool basicAttackFinal;

    [Header("Enhanced Dash Attack")] public bool enhancedDashAttack;
    public NewWeaponFireData dashAttackFireData_BladeZone;

    /// <summary>
    /// Copied from the dash event while enhancedDashAttack is on and cleared when the dash attack
    /// projectile is created, so one paid dash feeds one blade-zone attack.
    /// </summary>
    [SyncVar] public bool isDashCostPaid;
    public bool NetworkisDashCostPaid { get => isDashCostPaid; set => isDashCostPaid = value; }

    /// <summary>
    /// Returns the blade-zone fire data only when enhancedDashAttack is on and the last dash was
    /// paid. Every other case uses the base data.
    /// </summary>
    public override NewWeaponFireData GetDashAttack(int idx)
    {
        if (enhancedDashAttack)
        {
            if (isDashCostPaid)
            {
                return dashAttackFireData_BladeZone;
            }
            else
            {
                return base.GetDashAttack(idx);
            }
        }
        else
        {
            return base.GetDashAttack(idx);   
        }
        
    }

    [Header("New Basic Attack")] public bool newBasicAttack;

    /// <summary>
    /// With no connection argument, Mirror sends this to the client that owns this object. It is
    /// triggered from OnServerReceivedMessage on "FuryFx", and the trail takes the owner's shoulder
    /// rotation.
    /// </summary>
    [TargetRpc]
    private void RpcCreateFuryFx()
    {
        if (furyTrailFx)
        {
            var fx = SpriteFx.Pool.Spawn(furyTrailFx, Networkowner.transform.position);
            fx.SetRotation(Networkowner.shoulder.transform.eulerAngles);
        }
    }

    /// <summary>
    /// Sent to a remote player who lacks MP for a parry. When there is no client connection,
    /// SubAttackButtonDown spawns the same text directly instead.
    /// </summary>
    [TargetRpc]
    private void TargetMpWarning(NetworkConnectionToClient conn)
    {
        UIManager.Pool.Spawn<UI_DamageParticle>(Networkowner.transform.position + (Vector3)Random.insideUnitCircle)
            .SetDamage("Low MP!", Color.gray);
    }

    protected override void Awake()
    {
        base.Awake();
        // The bar starts inactive. OnInitialized turns it on only when the controller is owned
        // locally.
        if (!daggerBar)
        {
            if (daggerBarPrefab)
            {
                daggerBar = Instantiate(daggerBarPrefab, transform);
                daggerBar.gameObject.SetActive(false);
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (daggerBar)
        {
            Destroy(daggerBar.gameObject);
            daggerBar = null;
        }
    }

    /// <summary>
    /// The server half advances timers and fury. The client half positions and fills the owner's
    /// bar from synced or local values.
    /// </summary>
    private void Update()
    {
        if (isServer)
        {
            if (parryReserved)
            {
                parryReservedTime += Time.deltaTime;
                // A reservation that never reached StartSpecialAttackAnimation expires after 4
                // seconds; otherwise SubAttackButtonDown would stay blocked.
                if (parryReservedTime > 4f)
                {
                    parryReserved = false;
                    parryReservedTime = 0f;
                }
            }

            if (critFuryRoll)
            {
                if (critFuryRollTimer.Update(Time.deltaTime))
                {
                    critFuryRoll = false;
                }
            }

            // Charging runs only while no fury is stored. Example: EVASION 2000 gives 0.2. EVASION
            // 5000 gives 0.5, capped to 0.33 when EVASIONFURY_NEXT is not positive, or 0.5 * 1.25
            // = 0.625 with no cap when it is.
            if (currentFury <= 0 && Networkowner.unitAvatar.GetCustomStatUnsafe("EVASIONFURY") > 0)
            {
                float increaseRatio = Networkowner.unitAvatar.GetCustomStatUnsafe("EVASION") * 0.0001f;
                if (Networkowner.unitAvatar.GetCustomStatUnsafe("EVASIONFURY_NEXT") <= 0)
                {
                    if (increaseRatio > 0.33f)
                        increaseRatio = 0.33f;
                }
                else
                {
                    increaseRatio *= 1.25f;
                }
                float boostRatio = 1f + increaseRatio;
                // The first frame only starts counting and publishes the expected duration, for
                // example 2.8 / 1.33 ≈ 2.105 s. The timer starts advancing on the next frame.
                if (!evasionFuryCounting)
                {
                    NetworkevasionFuryCounting = true;
                    NetworkevasionFuryTime = evasionFuryTimer.time / boostRatio;
                }
                else
                {
                    if (evasionFuryTimer.Update(Time.deltaTime * boostRatio))
                    {
                        AddFury(1);
                        furyDisableTimer.SetTimer(0);
                        Networkowner.unitAvatar.CreateEffectHUD("IMMERSION", "DaggerImmersion");
                        NetworkevasionFuryCounting = false;
                        // A null connection means no remote client is attached, so the particle is
                        // spawned here instead of being sent by TargetRpc.
                        if (connectionToClient == null)
                        {
                            CreateFuryChargedParticle(new Color(0.176f, 1f, 0.616f));
                        }
                        else
                        {
                            TargetFuryChargedMessage_Evasion(connectionToClient);
                        }
                    }
                }
            }

            if (costPaid)
            {
                if (payDisableTimer.Update(Time.deltaTime))
                {
                    costPaid = false;
                }
            }

            // Fury decays only without EVASIONFURY. With that stat, stored fury stays until it is
            // spent.
            if (currentFury > 0 && Networkowner.unitAvatar.GetCustomStatUnsafe("EVASIONFURY") <= 0)
            {
                if (furyDisableTimer.Update(Time.deltaTime))
                {
                    NetworkcurrentFury = 0;
                    Networkowner.unitAvatar.DestroyEffectHUD("DaggerImmersion");
                }
                else
                {
                    Networkowner.unitAvatar.SetEffectHUDFillAmount("DaggerImmersion", furyDisableTimer.Ratio);
                }
            }
        }

        // Only the owning client places the bar. With EVASIONFURY it shows charge progress, full
        // while fury is stored; without it, it shows the time left before decay.
        if (isClient)
        {
            if (daggerBar)
            {
                if (Networkowner)
                {
                    if (Networkowner.isOwned)
                    {
                        if (Networkowner.unitAvatar.GetCustomStatUnsafe("EVASIONFURY") > 0)
                        {
                            if (currentFury > 0)
                            {
                                daggerBar.immersionRatio = 1f;
                            }
                            else
                            {
                                // A host reads the server timer directly. A remote client
                                // estimates progress from evasionFuryEstimatedTime, reset by
                                // HookFuryCounting, over the synced evasionFuryTime; for example,
                                // 1.05 s of 2.1 s gives 0.5.
                                if (isServer)
                                {
                                    daggerBar.immersionRatio = evasionFuryTimer.Ratio;
                                }
                                else
                                {
                                    if (!evasionFuryCounting)
                                    {
                                        daggerBar.immersionRatio =0f;
                                    }
                                    else
                                    {
                                        evasionFuryEstimatedTime += Time.deltaTime;
                                        var ratio = Mathf.Clamp01(evasionFuryEstimatedTime / evasionFuryTime);
                                        daggerBar.immersionRatio = ratio;
                                    }
                                }
                            }
                            
                            daggerBar.transform.position = Networkowner.transform.position;
                        }
                        else
                        {
                            if (currentFury > 0)
                            {
                                daggerBar.transform.position = Networkowner.transform.position;
                                if (isServer)
                                {
                                    daggerBar.immersionRatio = 1f-furyDisableTimer.Ratio;
                                }
                                else
                                {
                                    // furyDisableEstimatedTime is reset by HookFuryValueChanged on
                                    // each positive fury value, matching the server's SetTimer(0)
                                    // on gain. For example, 4 s into the 10-second timer shows
                                    // 0.6.
                                    furyDisableEstimatedTime += Time.deltaTime;
                                    var ratio = Mathf.Clamp01(1f - furyDisableEstimatedTime / furyDisableTimer.time);
                                    daggerBar.immersionRatio = ratio;
                                }
                            }
                            else
                            {
                                daggerBar.immersionRatio = 0f;
                                // The bar is moved off-screen rather than deactivated, so it stays
                                // active.
                                daggerBar.transform.position = new Vector3(-1000f, 0f);
                            }
                        }
                    }
                    else
                    {
                        daggerBar.transform.position = new Vector3(-1000f, 0f);
                    }
                }
                else
                {
                    daggerBar.transform.position = new Vector3(-1000f, 0f);
                }
            }
        }
    }

    /// <summary>
    /// While the attack button is held, the server repeats the basic attack each frame that has no
    /// swing in progress, no buffered DASHATTACK and free movement. Each repeat re-aims toward the
    /// client-side aim position.
    /// </summary>
    private void LateUpdate()
    {
        if (isServer)
        {
            if (isAttackButtonDown)
            {
                if (Networkowner.currentWeaponSwing == -1 && !Networkowner.allowedInputBufferName.Equals("DASHATTACK") &&
                    Networkowner.unitAvatar.CanMove)
                {
                    Networkowner.NetworkattackDirection =
                        ((Vector2)Networkowner.aimedPositionClientside - (Vector2)Networkowner.transform.position).normalized;

                    if (newBasicAttack)
                    {
                        Networkowner.SetAnimationTrigger(AnimHashContainer.Instance.SweepHash);
                    }
                    else
                    {
                        Networkowner.SetAnimationTrigger(AnimHashContainer.Instance.AttackHash);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uses the same color as the host path in Update, so hosts and remote players see the same
    /// message.
    /// </summary>
    [TargetRpc]
    private void TargetFuryChargedMessage_Evasion(NetworkConnectionToClient conn)
    {
        CreateFuryChargedParticle(new Color(0.176f, 1f, 0.616f));
    }
    
    /// <summary>
    /// Crit-fury variant of the message, with the same color CritFuryCheck uses for hosts.
    /// </summary>
    [TargetRpc]
    private void TargetFuryChargedMessage(NetworkConnectionToClient conn)
    {
        CreateFuryChargedParticle(new Color(1f, 0.412f, 0.176f));
    }

    private void CreateFuryChargedParticle(Color color)
    {
        UIManager.Pool.Spawn<UI_DamageParticle>(Networkowner.transform.position + (Vector3)Random.insideUnitCircle)
            .SetDamage("FURY CHARGED!", color);
    }

    /// <summary>
    /// Handlers are removed from the old controller first, so initialising again does not attach
    /// them twice. CritFuryCheck is attached to basic, dash and special attack events, so a hit
    /// from any of them can roll.
    /// </summary>
    protected override void OnInitialized(WeaponControllerSimple controller)
    {
        if (parry)
        {
            parry.unitAvatar.OnDashServerside -= OnBeginDashServerside;
            parry.OnBeginSpecialAttackAnimation -= HandleBeginAnimation;
            parry.OnBeginDashAttackAnimation -= HandleBeginDashAnimation;
            parry.OnSpecialAttack -= HandleSpecialAttack;
            parry.OnDashAttack -= HandleDashAttack;
            parry.OnBasicAttack -= CritFuryCheck;
            parry.OnDashAttack -= CritFuryCheck;
            parry.OnSpecialAttack -= CritFuryCheck;
            parry.unitAvatar.OnParry -= HandleParry;
            parry.unitAvatar.OnEvade -= HandleEvade;
        }

        parry = controller;
        if (parry)
        {
            parry.unitAvatar.OnDashServerside += OnBeginDashServerside;
            parry.OnBeginSpecialAttackAnimation += HandleBeginAnimation;
            parry.OnBeginDashAttackAnimation += HandleBeginDashAnimation;
            parry.OnSpecialAttack += HandleSpecialAttack;
            parry.OnDashAttack += HandleDashAttack;
            parry.OnBasicAttack += CritFuryCheck;
            parry.OnDashAttack += CritFuryCheck;
            parry.OnSpecialAttack += CritFuryCheck;
            parry.unitAvatar.OnParry += HandleParry;
            parry.unitAvatar.OnEvade += HandleEvade;
        }

        // The bar becomes visible only for a controller owned by this client; any other case hides
        // it.
        if (daggerBar)
        {
            if (parry)
            {
                if (parry.isOwned)
                {
                    daggerBar.gameObject.SetActive(true);
                }
                else
                {
                    daggerBar.gameObject.SetActive(false);
                }
            }
            else
            {
                daggerBar.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Records the paid flag only when the upgrade is on, which is what GetDashAttack checks.
    /// </summary>
    private void OnBeginDashServerside(Vector2 direction, bool isDashCostPaid)
    {
        if (enhancedDashAttack)
        {
            NetworkisDashCostPaid = isDashCostPaid;
        }
    }

    /// <summary>
    /// Clearing the flag right after creation makes the blade zone a single use per paid dash.
    /// </summary>
    protected override void OnDashAttackCreated(int idx, ProjectileBase projectile)
    {
        base.OnDashAttackCreated(idx, projectile);
        if (enhancedDashAttack)
        {
            NetworkisDashCostPaid = false;
        }
    }

    public override void OnStopServer()
    {
        base.OnStopServer();
        if (Networkowner.unitAvatar)
        {
            Networkowner.unitAvatar.DestroyEffectHUD("DaggerImmersion");
        }
    }

    public override void OnStopClient()
    {
        base.OnStopClient();
        if (Networkowner)
        {
            if (Networkowner.unitAvatar)
            {
                Networkowner.unitAvatar.OnParry -= HandleParry;
                Networkowner.unitAvatar.OnEvade -= HandleEvade;
            }

            Networkowner.OnBeginSpecialAttackAnimation -= HandleBeginAnimation;
            Networkowner.OnBeginDashAttackAnimation -= HandleBeginDashAnimation;

            Networkowner.OnDashAttack -= HandleDashAttack;
            Networkowner.OnSpecialAttack -= HandleSpecialAttack;
            Networkowner.OnBasicAttack -= CritFuryCheck;
            Networkowner.OnDashAttack -= CritFuryCheck;
        }
    }

    /// <summary>
    /// Clears hold-to-attack and the reservation, so a cancelled action neither keeps LateUpdate
    /// repeating attacks nor leaves SubAttackButtonDown blocked.
    /// </summary>
    public override void CancelWeaponAction()
    {
        base.CancelWeaponAction();
        isAttackButtonDown = false;
        parryReserved = false;
        parryReservedTime = 0f;
    }

    /// <summary>
    /// With evadeFury, each evade grants fury, restarts the decay timer and shows the HUD effect.
    /// </summary>
    private void HandleEvade(DamageInstance damage)
    {
        Debug.Log("회피 콜백");
        if (evadeFury)
        {
            AddFury(1);
            furyDisableTimer.SetTimer(0);
            Networkowner.unitAvatar.CreateEffectHUD("IMMERSION", "DaggerImmersion");
        }
    }

    private void HandleParry(DamageInstance damage)
    {
        Debug.Log("패리 콜백");
        
        // Refunds half the current cost only inside the 0.5-second window after payment. For
        // example, cost 7 gives 3.5, which Mathf.RoundToInt rounds to 4; cost 10 gives 5.
        if (costPaid)
        {
            Networkowner.unitAvatar.HealMp(Mathf.RoundToInt(ParryCost/2f));
            costPaid = false;
        }
        
        // Adds dark cloud stacks only when the stat is positive and the DARKCLOUD combo effect
        // exists, is enabled and has that type.
        var darkCloudLevel = Networkowner.unitAvatar.GetCustomStatUnsafe("DARKCLOUDPARRY");
        
        if (darkCloudLevel > 0)
        {
            if (Networkowner.unitAvatar.Inventory)
            {
                var fis = Networkowner.unitAvatar.Inventory.FindComboEffect("DARKCLOUD");
                if (fis != null)
                {
                    if (fis.isEnabled)
                    {
                        var darkCloud = fis as ComboEffect_DarkCloud;
                        if (darkCloud != null)
                        {
                            darkCloud.AddCloud(darkCloudLevel);
                        }
                    }
                }
            }
        }

        // With basicAttackFinal, a parry gives no fury, although the refund and dark cloud steps
        // above still run.
        if (basicAttackFinal)
        {
            return;
        }

        AddFury(1);
        furyDisableTimer.SetTimer(0);
        Networkowner.unitAvatar.CreateEffectHUD("IMMERSION", "DaggerImmersion");
    }

    /// <summary>
    /// Example: f 1, DAGGERTRANCEBONUS 1 and doubleFury on add 3. The cap is then 1 + 1 + 1 = 3, or
    /// 6 with critFury, so 2 fury becomes 5 and is capped to 3 without critFury. When capping
    /// happens, the sync hook runs twice in one call.
    /// </summary>
    void AddFury(int f)
    {
        var maxFinalFury = f + Networkowner.unitAvatar.GetCustomStatUnsafe("DAGGERTRANCEBONUS") + (doubleFury ? 1 : 0);
        NetworkcurrentFury = currentFury + maxFinalFury;
        var finalMaxFury = maxFury + Networkowner.unitAvatar.GetCustomStatUnsafe("DAGGERTRANCEBONUS") +
                           (doubleFury ? 1 : 0);
        if (critFury)
        {
            finalMaxFury *= 2;
        }

        if (currentFury > finalMaxFury)
        {
            NetworkcurrentFury = finalMaxFury;
        }
    }

    /// <summary>
    /// A dash attack (dashAttack &gt; 0) starts only when nothing is swinging or the ATTACK buffer
    /// is open, and the unit can move and is not input-blocked. FuryNum is 3 with the upgrade and
    /// -1 without. If any check fails, the input falls through to a basic attack under the same
    /// swing check.
    /// </summary>
    public override void AttackButtonDown(int dashAttack)
    {
        base.AttackButtonDown(dashAttack);
        
        isAttackButtonDown = true;
        if (dashAttack > 0)
        {
            if (Networkowner.currentWeaponSwing == -1 || Networkowner.allowedInputBufferName.Equals("ATTACK", System.StringComparison.OrdinalIgnoreCase))
            {
                if (Networkowner.unitAvatar.CanMove && Networkowner.unitAvatar.blockMoveByInput <= 0)
                {
                    if (enhancedDashAttack)
                    {
                        Networkowner.SetAnimationTrigger(AnimHashContainer.Instance.DashAttackHash);
                        Networkowner.SetAnimationInt(AnimHashContainer.Instance.FuryNumHash, 3);
                    }
                    else
                    {
                        Networkowner.SetAnimationTrigger(AnimHashContainer.Instance.DashAttackHash);
                        Networkowner.SetAnimationInt(AnimHashContainer.Instance.FuryNumHash, -1);
                    }
                    
                    return;
                }
            }
        }

        if (Networkowner.currentWeaponSwing == -1 || Networkowner.allowedInputBufferName.Equals("ATTACK", System.StringComparison.OrdinalIgnoreCase))
        {
            if (newBasicAttack)
            {
                Networkowner.SetAnimationTrigger(AnimHashContainer.Instance.SweepHash);
            }
            else
            {
                Networkowner.SetAnimationTrigger(AnimHashContainer.Instance.AttackHash);
            }
        }
    }

    public override void AttackButtonUp()
    {
        isAttackButtonDown = false;
    }

    /// <summary>
    /// Checks run in order. A pending reservation blocks input. Stored fury, without
    /// basicAttackFinal, uses the dash-attack trigger with FuryNum 0, or -2 for lightningFury.
    /// critFury and EVASIONFURY builds get no parry. Otherwise a parry needs currentWeaponSwing
    /// below 10 and MP of at least ParryCost.
    /// </summary>
    public override void SubAttackButtonDown()
    {
        if (parryReserved)
        {
            return;
        }

        if (currentFury > 0 && !basicAttackFinal)
        {
            Networkowner.SetAnimationTrigger(AnimHashContainer.Instance.DashAttackHash);
            Networkowner.SetAnimationInt(AnimHashContainer.Instance.FuryNumHash, lightningFury ? -2 : 0);
            parryReserved = true;
            parryReservedTime = 0f;
            return;
        }

        if (critFury)
        {
            return;
        }
        
        if (Networkowner.unitAvatar.GetCustomStatUnsafe("EVASIONFURY")>0)
        {
            return;
        }

        if (Networkowner.currentWeaponSwing < 10)
        {
            // MP is only checked here. It is taken later in StartSpecialAttackAnimation, when
            // animation 10 starts.
            if (Networkowner.unitAvatar.MP < ParryCost)
            {
                if (connectionToClient == null)
                {
                    UIManager.Pool.Spawn<UI_DamageParticle>(Networkowner.transform.position +
                                                            (Vector3)Random.insideUnitCircle).SetDamage("Low MP!",
                        Color.gray);
                }
                else
                {
                    TargetMpWarning(connectionToClient);
                }

                return;
            }

            // Only the first set flag chooses ParryNum, so throwDagger overrides easyParry, which
            // overrides healParry, then wideParry.
            if (throwDagger)
            {
                Networkowner.SetAnimationInt(AnimHashContainer.Instance.ParryNumHash, 10);
            }
            else if (easyParry)
            {
                Networkowner.SetAnimationInt(AnimHashContainer.Instance.ParryNumHash, 3);
            }
            else if (healParry)
            {
                Networkowner.SetAnimationInt(AnimHashContainer.Instance.ParryNumHash, 2);
            }
            else if (wideParry)
            {
                Networkowner.SetAnimationInt(AnimHashContainer.Instance.ParryNumHash, 1);
            }
            else
            {
                Networkowner.SetAnimationInt(AnimHashContainer.Instance.ParryNumHash, 0);
            }

            Networkowner.SetAnimationTrigger(AnimHashContainer.Instance.ParryHash);
            parryReserved = true;
            parryReservedTime = 0f;
        }
    }

    /// <summary>
    /// Starting any special animation ends the reservation. For index 10 the cost is recomputed at
    /// that moment, taken from MP, reported to the owner, and the refund window opens.
    /// </summary>
    public override void StartSpecialAttackAnimation(int idx)
    {
        base.StartSpecialAttackAnimation(idx);
        parryReserved = false;
        parryReservedTime = 0f;
        if (idx == 10)
        {
            var cost = ParryCost;
            Networkowner.unitAvatar.UseMp(cost);
            Networkowner.SetMpConsumedAttackTriggerFromAnimationValue(cost);
            payDisableTimer.SetTimer();
            costPaid = true;
        }
    }

    public override void SubAttackButtonUp()
    {
    }

    /// <summary>
    /// For index 0 or 4, DARKCLOUD gives 2 percent per cloud up to 70 (40 clouds give 80, capped to
    /// 70), plus passFuryDamageBonus with passFury. Other indexes use the base value.
    /// </summary>
    public override int GetAdditionalSpecialAttackDamagePercent(int idx)
    {
        if (idx == 0 || idx == 4)
        {
            var i = 0;

            if (Networkowner.unitAvatar.GetCustomStatUnsafe("DARKCLOUDPARRY") > 0)
            {
                if (Networkowner.unitAvatar.Inventory)
                {
                    var fis = Networkowner.unitAvatar.Inventory.FindComboEffect("DARKCLOUD");
                    if (fis != null)
                    {
                        if (fis.isEnabled)
                        {
                            var darkCloud = fis as ComboEffect_DarkCloud;
                            if (darkCloud != null)
                            {
                                var effectBonus = darkCloud.darkCloud * 2;
                                if (effectBonus > 70)
                                {
                                    effectBonus = 70;
                                }

                                i += effectBonus;
                            }
                        }
                    }
                }
            }

            if (passFury)
            {
                i += passFuryDamageBonus;
            }

            return i;
        }
        else
        {
            return base.GetAdditionalSpecialAttackDamagePercent(idx);
        }
    }

    /// <summary>
    /// A "FuryFx" message from the client makes the server send the trail effect back to the owning
    /// client.
    /// </summary>
    protected override void OnServerReceivedMessage(string message)
    {
        base.OnServerReceivedMessage(message);
        if (message == "FuryFx")
        {
            RpcCreateFuryFx();
        }
    }

    /// <summary>
    /// At most one roll per critFuryRollTimer window. The chance is critFuryThreshold (0.2 means 20
    /// percent) and applies only when the hit target is a UnitAvatar. A hit on anything else still
    /// sets critFuryRoll and uses up the window.
    /// </summary>
    private void CritFuryCheck(CombatBehaviour arg1, DamageInstance arg2, ProjectileBase arg3)
    {
        if (critFury)
        {
            if (!critFuryRoll)
            {
                var a = Random.Range(0f, 1f);
                if (arg1 is UnitAvatar)
                {
                    if (a < critFuryThreshold)
                    {
                        if (connectionToClient == null)
                        {
                            CreateFuryChargedParticle(new Color(1f, 0.412f, 0.176f));
                        }
                        else
                        {
                            TargetFuryChargedMessage(connectionToClient);
                        }

                        AddFury(1);
                        furyDisableTimer.SetTimer(0);
                        Networkowner.unitAvatar.CreateEffectHUD("IMMERSION", "DaggerImmersion");
                    }
                }

                critFuryRoll = true;
            }
        }
    }

    private void HandleDashAttack(CombatBehaviour arg1, DamageInstance arg2, ProjectileBase arg3)
    {
    }

    /// <summary>
    /// With healParry, a hit during swing 10 on a UnitAvatar that is dead afterwards heals the
    /// owner by 1f.
    /// </summary>
    private void HandleSpecialAttack(CombatBehaviour arg1, DamageInstance arg2, ProjectileBase arg3)
    {
        if (healParry)
        {
            if (Networkowner.currentWeaponSwing == 10)
            {
                var ua = arg1 as UnitAvatar;
                if (ua != null)
                {
                    if (ua.IsDead)
                    {
                        Networkowner.unitAvatar.Heal(1f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// With basicAttackFinal, the server applies basicAttackFinalBuffPrefab at the start of each
    /// dash-attack animation.
    /// </summary>
    private void HandleBeginDashAnimation()
    {
        if (isServer)
        {
            if (Networkowner)
            {
                if (basicAttackFinal)
                {
                    Debug.Log("막 콤보 버프");
                    Networkowner.unitAvatar.ApplyBuff(basicAttackFinalBuffPrefab, 1f);
                }
            }
        }
    }

    /// <summary>
    /// Animation id 20 spends fury. The server takes one fury, removes the HUD effect when none is
    /// left, grants invincibility for defaultFuryInvincibleTime and raises OnUseFury.
    /// </summary>
    private void HandleBeginAnimation(int fireId)
    {
        if (fireId == 20)
        {
            if (isServer)
            {
                NetworkcurrentFury = currentFury - 1;
                if (currentFury <= 0)
                {
                    Networkowner.unitAvatar.DestroyEffectHUD("DaggerImmersion");
                }

                Networkowner.StartFuryInvincible(defaultFuryInvincibleTime);
                OnUseFury?.Invoke();
            }
        }
    }

    /// <summary>
    /// Runs on each synced change. A positive value restarts the remote decay estimate and shows
    /// the blade add-on. Zero or less hides it, and the bar gets the new count either way.
    /// </summary>
    void HookFuryValueChanged(int oldValue, int newValue)
    {
        if (newValue > 0)
        {
            furyDisableEstimatedTime = 0f;
            if (mainWeaponBody)
            {
                if (mainWeaponBody.bladeAddOnRenderer)
                {
                    mainWeaponBody.bladeAddOnRenderer.enabled = true;
                }
            }
        }
        else
        {
            if (mainWeaponBody)
            {
                if (mainWeaponBody.bladeAddOnRenderer)
                {
                    mainWeaponBody.bladeAddOnRenderer.enabled = false;
                }
            }
        }

        if (daggerBar)
        {
            daggerBar.SetFury(newValue);
        }
    }

    /// <summary>
    /// Restarts the remote charge estimate each time counting starts or stops, so the bar fills
    /// from zero for each new charge.
    /// </summary>
    void HookFuryCounting(bool oldValue, bool newValue)
    {
        evasionFuryEstimatedTime = 0;
    }
}
