/*
 * Drives a katana weapon over Mirror networking: the server tracks a 0–1 gauge, sheath and
 * quick-draw state, dash stacks and electric charge stacks, and clients mirror that state through
 * sync vars, hooks and ClientRpc effects. Animation events reach OnServerReceivedMessage as
 * strings and set the sheath flags. The server's LateUpdate reads those flags with the held attack
 * button to fire repeating sheath attacks, quick draws or reserved guard toggles. Hit, dash, swing
 * and cast events from the owning controller and avatar feed the gauge and stacks. OnInitialized
 * moves these subscriptions from the previous controller to the new one, and OnStopServer and
 * OnStopClient undo the stat and HUD changes and the subscriptions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class WeaponSimple_Katana : WeaponSimple
{
    /// <summary>
    /// Set in AttackButtonDown and cleared in AttackButtonUp and CancelWeaponAction. LateUpdate
    /// treats it as a held button, so sheath attacks keep firing while it stays down, paced by
    /// sheathAttackTimer.
    /// </summary>
    bool isAttackButtonDown = false;
    /// <summary>
    /// Set when AttackButtonDown fires the dash attack trigger and cleared at the end of the server
    /// LateUpdate. It stops LateUpdate from also firing the plain Attack trigger in that same
    /// frame.
    /// </summary>
    bool isDashAttackInputCurrentFrame = false;

    [Header("Special Attack")]
    public int specialAttackCost = 6;
    /// <summary>
    /// Base cost cut by the SPECIALATTACKCOSTREDUCTION percentage, clamped at zero and truncated.
    /// For example, cost 6 with 25 gives 6 - 1.5 = 4.5, which becomes 4. With 150 it gives -3,
    /// which is clamped to 0.
    /// </summary>
    public int SpecialAttackCost 
    { 
        get
        {
            float result = specialAttackCost - specialAttackCost * (Networkowner.unitAvatar.GetCustomStatUnsafe("SPECIALATTACKCOSTREDUCTION") / 100f);

            if (result < 0)
                result = 0;

            return (int)result;
        }
    }

    /// <summary>
    /// While any dash stack is held, basic attacks use the overheat list at the same combo index
    /// instead of the base data. The list needs an entry for every index the combo can request.
    /// </summary>
    public override NewWeaponFireData GetBasicAttack(int idx)
    {
        if (dashStackCounter == 0)
        {
            return base.GetBasicAttack(idx);
        }

        return basicAttack_Overheat_FireDatas[idx];
    }

    /// <summary>
    /// An active enhanced dash attack picks its fire data from the synced elemental type. A type
    /// other than the four handled here falls through to the base dash attack.
    /// </summary>
    public override NewWeaponFireData GetDashAttack(int idx)
    {
        if (isEnhancedDashAttackActive)
        {
            if (enhancedDashAttackElementalType == EDamageElementalType.Physical)
                return enhancedDashAttackFireData_Physical;
            else if (enhancedDashAttackElementalType == EDamageElementalType.Fire)
                return enhancedDashAttackFireData_Fire;
            else if (enhancedDashAttackElementalType == EDamageElementalType.Lightning)
                return enhancedDashAttackFireData_Lightning;
            else if (enhancedDashAttackElementalType == EDamageElementalType.Ice)
                return enhancedDashAttackFireData_Ice;
        }

        return base.GetDashAttack(idx);
    }

    #region Katana Gauge Bar Variables & Functions
    [Header("Katana Gauge Bar")]
    public bool hasKatanaGauge = false;
    public UI_KatanaBar katanaBarPrefab;
    private UI_KatanaBar katanaBar;

    /// <summary>
    /// Server-side gauge in the range 0 to 1. Every path that adds to it clamps at 1, and draining
    /// clamps at 0.
    /// </summary>
    private float currentKatanaGauge = 0f;
    [Space(10)]
    [SyncVar]
    public short clientSideKatanaGauge = 0;

    /// <summary>
    /// Its Ratio is set back to zero whenever the gauge gains. The gauge only drains on frames
    /// where this timer's Update returns true.
    /// </summary>
    public Timer katanaGaugeDisappearDelayTimer = new Timer(2, false, false);
    /// <summary>
    /// Gauge lost per second once draining. At 0.1 a full gauge empties in ten seconds.
    /// </summary>
    public float katanaGaugeDisappearSpeed = 0.1f;

    [Header("Katana Gauge Options")]
    public bool useAttackToFillGauge = false;
    /// <summary>
    /// Gauge added per qualifying hit, at most once per server frame.
    /// </summary>
    public float attackToFillGaugeValue = 0.1f;
    /// <summary>
    /// Cleared at the end of the server LateUpdate, so several hits landing in one frame fill the
    /// gauge once.
    /// </summary>
    private bool isFilledGaugeCurrentFrame = false;

    public bool useAutoFillOnSheath = false;
    /// <summary>
    /// Gauge added per second while the blade is sheathed, once autoFillDelayTimer allows it.
    /// </summary>
    public float autoFillOnSheathSpeed = 1f;
    /// <summary>
    /// Gates auto fill on sheath. OnBeginCastMagicServerside sets its Ratio back to zero when it
    /// spends gauge.
    /// </summary>
    private Timer autoFillDelayTimer = new Timer(0.5f, false, false);
    #endregion

    [Header("Magic Damage Enhancement")]
    public bool useMagicDamageEnhancement = false;
    /// <summary>
    /// Fraction of the gauge spent when a cast begins. The spend only happens if the gauge holds at
    /// least this much.
    /// </summary>
    public float magicDamageEnhancementCost = 0.1f;
    public int magicDamageEnhancementValue = 20;
    /// <summary>
    /// Marks that the MagicDamageBonus stat currently includes magicDamageEnhancementValue, so the
    /// cast end and OnInitialized remove it exactly once.
    /// </summary>
    bool isMagicDamageEnhancementActive = false;

    [Header("Quick Draw")]
    public bool useQuickDraw = false;
    public NewWeaponFireData quickDrawFireData;
    public NewWeaponFireData greatDrawFireData;
    /// <summary>
    /// Set by the StartSheathAnimation_QuickDraw message and cleared by StopSheathAnimation and
    /// CancelWeaponAction. While true, LateUpdate starts no new sheath attack or quick draw.
    /// </summary>
    bool isQuickDrawAnimationRunning = false;

    #region Nanmu Variables
    [Header("Speed Buff (Nanmu)")]
    public bool useNanmu = false;
    /// <summary>
    /// Restarted at activation and advanced on the server in Update. Its Ratio also fills the
    /// KatanaNanmu HUD entry.
    /// </summary>
    public Timer nanmuEndTimer = new Timer(8);

    bool isNanmuActive = false;
    public GameObject nanmuStartFxPrefab;
    public FMODUnity.StudioEventEmitter nanmuStartSoundEvent;

    /// <summary>
    /// Cycled in order by nanmuExtraSwingCount. Once any extra swing timer exists, this array must
    /// not be empty.
    /// </summary>
    public NewWeaponFireData[] nanmuExtraSwingFireDatas = new NewWeaponFireData[0];
    public float nanmuExtraSwingDuration = 0.5f;

    /// <summary>
    /// One countdown per basic swing made during Nanmu. Each countdown that reaches zero spawns one
    /// extra swing and is removed.
    /// </summary>
    List<float> nanmuExtraSwingTimers = new List<float>();
    /// <summary>
    /// Never reset in the shown code, so the array index keeps cycling across separate Nanmu
    /// activations.
    /// </summary>
    int nanmuExtraSwingCount = 0;
    #endregion

    [Header("Magic Blade")]
    public bool useMagicBlade = false;
    public GameObject magicBladePrefab;
    public string magicBladeDamageId = "KatanaMagicBlade";
    public float magicBladeDamge = 20f;

    [Header("Smash Ready")]
    bool smashReadyStateEnabled = false;
    bool smashAttackRequest = false;

    #region Sheath
    [Header("Sheath")]
    public ESheathActionType sheathActionType = ESheathActionType.Sheath;

    public enum ESheathActionType
    {
        Sheath = 0,
        Deflecting = 1
    }

    /// <summary>
    /// Parry invincibility length passed to StartParryInvincible when special attack index 9999
    /// starts.
    /// </summary>
    const float DefaultDeflectingInvincibleTime = 0.176f;

    [SyncVar]
    public bool sheathStateEnabled = false;
    [SyncVar]
    public bool isBladeSheathed = false;
    /// <summary>
    /// Assigns through GeneratedSyncVarSetter with dirty bit 4uL and no hook.
    /// </summary>
    public bool NetworkisBladeSheathed { get => isBladeSheathed; set => GeneratedSyncVarSetter(value, ref isBladeSheathed, 4uL, null); }
    [SyncVar]
    public bool isSheathAnimationRunning = false;

    public FMODUnity.StudioEventEmitter sheathSoundEvent;
    public FMODUnity.StudioEventEmitter sheathEndSoundEvent;

    /// <summary>
    /// Base cooldown between held sheath attacks, before the SPEEDSHEATH scaling in LateUpdate.
    /// </summary>
    public float sheathAttackTime = 0.75f;
    /// <summary>
    /// Advanced every server LateUpdate. Each sheath attack overwrites its time with the cooldown
    /// computed for it.
    /// </summary>
    Timer sheathAttackTimer = new Timer(0.75f);
    /// <summary>
    /// Set on clients by RpcCreateSpecialAttackFx. The katana animator reads it for the SHEATH to
    /// SHEATH transition, so the sheath animation replays on each attack.
    /// </summary>
    Trigger sheathAttackTrigger = new Trigger();

    /// <summary>
    /// Counts sheath attacks so the special attack index alternates 0, 1, 0, 1.
    /// </summary>
    int sheathAttackCount = 0;
    /// <summary>
    /// Set when the sub attack button is pressed during a quick-draw sheath animation. LateUpdate
    /// applies it as a guard toggle once the button is up and both animations have ended.
    /// </summary>
    bool isSheathInputReserved = false;
    #endregion

    [Header("Range Attack")]
    public GameObject rangeAttackSwingFxPrefab;

    [Header("Deflecting")]
    public NewWeaponFireData deflectingIceData;

    /// <summary>
    /// Ensures dashStackFixedAttackSpeed is added to FIXEDATTACKSPEED once while stacks exist and
    /// subtracted once when they reach zero or the weapon is detached.
    /// </summary>
    bool isActivatedFixedAttackSpeed = false;

    #region Dash Stack
    [Header("Dash Stack")]
    public int dashStackCount = 6;
    [SyncVar(hook = nameof(OnDashStackCounterChanged))]
    public int dashStackCounter = 0;
    /// <summary>
    /// Assigns through GeneratedSyncVarSetter with dirty bit 16uL and runs
    /// OnDashStackCounterChanged.
    /// </summary>
    public int NetworkdashStackCounter { get => dashStackCounter; set => GeneratedSyncVarSetter(value, ref dashStackCounter, 16uL, OnDashStackCounterChanged); }
    public int dashStackFixedAttackSpeed = 300;

    /// <summary>
    /// Basic attack data used instead of the base combo while dash stacks are above zero, indexed
    /// like the base combo.
    /// </summary>
    public List<NewWeaponFireData> basicAttack_Overheat_FireDatas = new List<NewWeaponFireData>();

    public UI_KatanaDashStack dashStackUIPrefab;
    private UI_KatanaDashStack dashStackUI;
    #endregion

    #region Electric Charge Issen
    [Header("Electric Charge Issen")]
    public int electricChargeStackCountMax = 10;
    [SyncVar(hook = nameof(OnElectricChargeStackCountChanged))]
    public int electricChargeStackCount = 0;
    public int NetworkelectricChargeStackCount { get => electricChargeStackCount; set => GeneratedSyncVarSetter(value, ref electricChargeStackCount, 32uL, OnElectricChargeStackCountChanged); }

    /// <summary>
    /// Number of stacks that turns a special attack into the electric charge version.
    /// OnSpecialAttackCreated consumes this many stacks.
    /// </summary>
    public int electricChargeIssenCost = 2;
    public NewWeaponFireData electricChargeIssenFireData;

    [SyncVar]
    public bool isElectricChargeIssenAttack = false;

    /// <summary>
    /// Rate at which sheathAttackTimer advances while enough stacks are held. At 3 the cooldown
    /// elapses three times faster.
    /// </summary>
    public float electricChargeIssenAttackSpeedMultiplier = 3f;

    public UI_KatanaDashStack electricChargeUIPrefab;
    private UI_KatanaDashStack electricChargeUI;

    // Control manually
    bool isElectricChargeStackCountChangedCurrentFrame = false;
    #endregion

    #region Enhanced Dash Attack Variables
    [Header("Enhanced Dash Attack")]
    public NewWeaponFireData enhancedDashAttackFireData_Physical;
    public NewWeaponFireData enhancedDashAttackFireData_Fire;
    public NewWeaponFireData enhancedDashAttackFireData_Lightning;
    public NewWeaponFireData enhancedDashAttackFireData_Ice;

    [SyncVar]
    public bool isEnhancedDashAttackActive = false;
    [SyncVar]
    public EDamageElementalType enhancedDashAttackElementalType = EDamageElementalType.Physical;
    #endregion

    #region Server Functions
    /// <summary>
    /// Instantiates the UI elements as children of the weapon. The katana bar only exists for gauge
    /// weapons. Update writes to katanaBar whenever hasKatanaGauge is set, so gauge weapons need
    /// katanaBarPrefab assigned.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        if (hasKatanaGauge)
        {
            if (katanaBarPrefab)
            {
                katanaBar = Instantiate(katanaBarPrefab, transform);
            }
        }

        if (dashStackUIPrefab)
        {
            dashStackUI = Instantiate(dashStackUIPrefab, transform);
        }

        if (electricChargeUIPrefab)
        {
            electricChargeUI = Instantiate(electricChargeUIPrefab, transform);
        }
    }

    /// <summary>
    /// Destroys the UI instances created in Awake and clears the references.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (katanaBar)
        {
            Destroy(katanaBar.gameObject);
            katanaBar = null;
        }

        if (dashStackUI)
        {
            Destroy(dashStackUI.gameObject);
            dashStackUI = null;
        }

        if (electricChargeUI)
        {
            Destroy(electricChargeUI.gameObject);
            electricChargeUI = null;
        }
    }

    [Space(10)]
    public Animator2D_Basic katanaAnimator;
    public Animator2D_Basic scabbardAnimator;

    /// <summary>
    /// Controller currently subscribed to. OnInitialized unsubscribes from it before it is
    /// replaced.
    /// </summary>
    WeaponControllerSimple weaponController;

    /// <summary>
    /// Builds the animator state machines. The katana and the scabbard switch between IDLE and
    /// SHEATH on isBladeSheathed. Only the katana re-enters SHEATH when sheathAttackTrigger fires,
    /// which replays the sheath animation on each sheath attack.
    /// </summary>
    void Start()
    {
        if (katanaAnimator)
        {
            List<FSMTransitionMetadata> transition = new List<FSMTransitionMetadata>();
            transition.Add(new FSMTransitionMetadata("IDLE", "SHEATH", new FSMTransitionCriteria(() => { return isBladeSheathed; })));
            transition.Add(new FSMTransitionMetadata("SHEATH", "IDLE", new FSMTransitionCriteria(() => { return !isBladeSheathed; })));
            transition.Add(new FSMTransitionMetadata("SHEATH", "SHEATH", new FSMTransitionCriteria(sheathAttackTrigger.IsTriggered)));

            katanaAnimator.SetTransition(transition);
        }

        if (scabbardAnimator)
        {
            List<FSMTransitionMetadata> transition = new List<FSMTransitionMetadata>();
            transition.Add(new FSMTransitionMetadata("IDLE", "SHEATH", new FSMTransitionCriteria(() => { return isBladeSheathed; })));
            transition.Add(new FSMTransitionMetadata("SHEATH", "IDLE", new FSMTransitionCriteria(() => { return !isBladeSheathed; })));

            scabbardAnimator.SetTransition(transition);
        }
    }

    void Update()
    {
        // Everything in this block runs only on the server. The client block below only places the
        // UI and shows the synced gauge.
        if (isServer)
        {
            #region Katana Gauge
            if (hasKatanaGauge)
            {
                if (useAutoFillOnSheath)
                {
                    if (isBladeSheathed)
                    {
                        // Filling starts only once autoFillDelayTimer's Update returns true.
                        // Setting the disappear timer's Ratio to zero keeps the gauge from
                        // draining while it fills.
                        if (autoFillDelayTimer.Update(Time.deltaTime))
                        {
                            currentKatanaGauge += autoFillOnSheathSpeed * Time.deltaTime;
                            
                            if (currentKatanaGauge > 1f)
                            {
                                currentKatanaGauge = 1f;
                            }

                            katanaGaugeDisappearDelayTimer.Ratio = 0f;
                        }
                    }
                }

                // Drains only after the disappear delay has passed. Any gain sets that delay back
                // to zero.
                if (currentKatanaGauge > 0f)
                {
                    if (katanaGaugeDisappearDelayTimer.Update(Time.deltaTime))
                    {
                        currentKatanaGauge -= katanaGaugeDisappearSpeed * Time.deltaTime;
                        
                        if (currentKatanaGauge < 0f)
                        {
                            currentKatanaGauge = 0f;
                        }
                    }
                }

                // Sent in tenths and written only when the value changes, so small drain steps
                // cause no sync traffic.
                short clientSideValue = (short)(currentKatanaGauge * 10f);

                if (clientSideValue != clientSideKatanaGauge)
                {
                    clientSideKatanaGauge = clientSideValue;
                }

                // The server's own bar uses the exact gauge. Other clients use the quantized value
                // further down.
                katanaBar.gaugeRatio = currentKatanaGauge;
            }
            #endregion

            #region Enhanced Movement (Nanmi)
            if (useNanmu)
            {
                if (isNanmuActive)
                {
                    Networkowner.unitAvatar.SetEffectHUDFillAmount("KatanaNanmu", nanmuEndTimer.Ratio);

                    float deltaTime = Time.deltaTime;
                    // The BuffDuration percentage stretches Nanmu. With 50, the timer advances by
                    // deltaTime / 1.5, so Nanmu lasts one and a half times as long.
                    float stat = 1f + Networkowner.unitAvatar.GetCustomStat(ECustomStat.BuffDuration) / 100f;
                    if (nanmuEndTimer.Update(deltaTime / stat))
                    {
                        // Restores the combo index and move set that ActivateNanmu raised to 3 and
                        // 2, then removes the HUD entry.
                        isNanmuActive = false;
                        finalComboIdx = 2;
                        attackMoveSet = 0;
                        SetAttackMoveSet(0);

                        Networkowner.unitAvatar.DestroyEffectHUD("KatanaNanmu");
                    }
                }
            }

            if (nanmuExtraSwingTimers.Count > 0)
            {
                // Attack speed shortens the extra swing countdowns. With ATTACKSPEED 50 and a 0.5
                // duration, a timer runs out after about 0.33 seconds.
                int attackSpeed = Networkowner.unitAvatar.GetCustomStatUnsafe("ATTACKSPEED");
                float invAttackSpeedMultiplier = 1f + attackSpeed / 100f;

                for (int i = 0; i < nanmuExtraSwingTimers.Count; i++)
                {
                    nanmuExtraSwingTimers[i] -= Time.deltaTime * invAttackSpeedMultiplier;

                    if (nanmuExtraSwingTimers[i] <= 0)
                    {
                        Vector3 attackDirection = Networkowner.attackDirection;
                        // Cycles through the extra swing data. The same index is sent to clients
                        // so their effect matches the server's swing.
                        int idx = nanmuExtraSwingCount % nanmuExtraSwingFireDatas.Length;

                        CreateBasicAttackProjectileFullyManual(nanmuExtraSwingFireDatas[idx], 0, Networkowner.shoulder.swingPoint.position, attackDirection, null, 1f, 0);
                        RpcCreateNanmuExtraSwingFx(idx);

                        nanmuExtraSwingCount++;
                        // Decrementing i after removal keeps the next timer from being skipped,
                        // now that it has shifted into slot i.
                        nanmuExtraSwingTimers.RemoveAt(i);
                        i--;
                    }
                }
            }
            #endregion

            #region Dash Stack
            // Adds the fixed attack speed bonus once when the first stack appears and subtracts it
            // once when the stacks reach zero. isActivatedFixedAttackSpeed prevents double
            // counting.
            if (dashStackCounter > 0)
            {
                if (!isActivatedFixedAttackSpeed)
                {
                    isActivatedFixedAttackSpeed = true;
                    Networkowner.unitAvatar.AddCustomStatUnsafe("FIXEDATTACKSPEED", dashStackFixedAttackSpeed);
                }
            }
            else if (dashStackCounter <= 0 && isActivatedFixedAttackSpeed)
            {
                isActivatedFixedAttackSpeed = false;
                Networkowner.unitAvatar.AddCustomStatUnsafe("FIXEDATTACKSPEED", -dashStackFixedAttackSpeed);
            }
            #endregion

            #region Electric Charge Issen
            // Requires both a positive count and enough stacks to pay the cost. With a cost of 0
            // and no stacks, the flag stays false.
            if (electricChargeStackCount > 0 && electricChargeStackCount >= electricChargeIssenCost)
            {
                isElectricChargeIssenAttack = true;
            }
            else
            {
                isElectricChargeIssenAttack = false;
            }

            isElectricChargeStackCountChangedCurrentFrame = false;
            #endregion
        }

        // Moves the UI to the owner's position only on the owning client. Other clients park the
        // katana bar far off screen at x -1000.
        if (isClient)
        {
            if (electricChargeUI)
            {
                if (Networkowner && Networkowner.isOwned)
                {
                    electricChargeUI.transform.position = Networkowner.transform.position;
                }
            }

            if (dashStackUI)
            {
                if (Networkowner && Networkowner.isOwned)
                {
                    dashStackUI.transform.position = Networkowner.transform.position;
                }
            }

            if (hasKatanaGauge)
            {
                if (katanaBar && Networkowner && Networkowner.isOwned)
                {
                    katanaBar.transform.position = Networkowner.transform.position;
                }
                else katanaBar.transform.position = new Vector3(-1000f, 0f);

                // Clients that are not the server draw the quantized synced gauge, in steps of
                // 0.1.
                if (!isServer)
                    katanaBar.gaugeRatio = clientSideKatanaGauge * 0.1f;
            }
        }
    }

    private void LateUpdate()
    {
        if (isServer)
        {
            #region Sheath
            // This local shadows the synced field of the same name and only checks the stack count
            // against the cost.
            bool isElectricChargeIssenAttack = electricChargeStackCount >= electricChargeIssenCost;

            if (isElectricChargeIssenAttack)
            {
                // Advances the cooldown faster while enough electric charge stacks are held.
                sheathAttackTimer.AddTimer(Time.deltaTime * electricChargeIssenAttackSpeedMultiplier);
            }
            else
            {
                sheathAttackTimer.AddTimer(Time.deltaTime);
            }

            // With the attack button held and nothing reserved, attacks are handled here. Reserved
            // inputs are only processed after the button is released.
            if (isAttackButtonDown && !isSheathInputReserved && !isQuickDrawInputReserved)
            {
                // Move set 1 skips the need for an active sheath state and a sheathed blade.
                if (sheathStateEnabled || attackMoveSet == 1)
                {
                    if ((isBladeSheathed || attackMoveSet == 1) && !isSheathAnimationRunning && !isQuickDrawAnimationRunning)
                    {
                        if (!useQuickDraw)
                        {
                            // Update(0f) adds no time here, because AddTimer above already
                            // advanced the timer this frame.
                            if (sheathAttackTimer.Update(0f))
                            {
                                // A cost of 0 is checked for electric charge attacks. On low MP
                                // the return leaves the whole LateUpdate, so the per-frame flags
                                // at its end stay set until the next run.
                                if (!CheckSpecialAttackAvailable(isElectricChargeIssenAttack ? 0 : SpecialAttackCost, out _))
                                    return;

                                float cooltime = sheathAttackTime;

                                bool isRangeSheathStatActive = false;
                                if (Networkowner.unitAvatar.GetCustomStatUnsafe("RANGESHEATH") > 0)
                                {
                                    isRangeSheathStatActive = true;
                                }

                                bool isEvasionSheathStatActive = false;
                                if (Networkowner.unitAvatar.GetCustomStatUnsafe("EVASIONSHEATH") > 0)
                                {
                                    isEvasionSheathStatActive = true;
                                }

                                // SPEEDSHEATH divides the cooldown by the attack speed multiplier,
                                // and move set 1 scales attack speed by 1.8 first. For example,
                                // 0.75 with ATTACKSPEED 50 gives 0.75 / 1.5 = 0.5. In move set 1
                                // the same stat becomes 90, giving 0.75 / 1.9 ≈ 0.39. A speed of
                                // -100 or below sets the cooldown to 999999.
                                if (Networkowner.unitAvatar.GetCustomStatUnsafe("SPEEDSHEATH") > 0)
                                {
                                    float attackSpeed = Networkowner.unitAvatar.GetCustomStatUnsafe("ATTACKSPEED");
                                    if (attackSpeed > -100)
                                    {
                                        if (attackMoveSet == 1)
                                        {
                                            attackSpeed *= 1.8f;
                                        }

                                        Debug.Log(attackSpeed);
                                        float multiplierInv = 1f + attackSpeed / 100f;
                                        sheathAttackTimer.time = cooltime / multiplierInv;

                                    }
                                    else sheathAttackTimer.time = 999999f;
                                }
                                else
                                {
                                    sheathAttackTimer.time = cooltime;
                                }

                                // MP is spent only when the attack is neither in move set 1 nor an
                                // electric charge attack. The cost is recomputed here rather than
                                // taken from the earlier availability check.
                                int cost = SpecialAttackCost;

                                if (attackMoveSet == 1)
                                    cost = 0;

                                if (isElectricChargeIssenAttack)
                                    cost = 0;

                                if (cost > 0)
                                    Networkowner.unitAvatar.UseMp(cost);

                                Networkowner.SetAttackDirection(Networkowner.aimedPositionClientside);

                                Vector3 _origin;
                                // RANGESHEATH spawns the attack at the aimed point instead of the
                                // shoulder swing point.
                                if (isRangeSheathStatActive)
                                {
                                    _origin = Networkowner.aimedPositionClientside;
                                }
                                else
                                {
                                    _origin = Networkowner.shoulder.swingPoint.position;
                                }

                                Vector3 _attackDirection = Networkowner.attackDirection;
                                int _idx = sheathAttackCount % 2;
                                sheathAttackCount++;

                                // Converts evasion to a bonus of EVASION / 200, truncated. For
                                // example, 300 gives 1. Without EVASIONSHEATH the bonus is 0.
                                int _evasion = isEvasionSheathStatActive ? (int)(Networkowner.unitAvatar.GetCustomStatUnsafe("EVASION") / 200f) : 0;
                                int _lightningDamage = 0;

                                if (isElectricChargeIssenAttack)
                                {
                                    // Lightning damage is (2 + ELECTRICSTACK) times half of
                                    // LightningDamage, truncated. For example, ELECTRICSTACK 1 and
                                    // LightningDamage 40 give 3 × 20 = 60.
                                    int electricStackCount = 2 + Networkowner.unitAvatar.GetCustomStatUnsafe("ELECTRICSTACK");
                                    int damage = Networkowner.unitAvatar.GetCustomStat(ECustomStat.LightningDamage);

                                    _lightningDamage = (int)(electricStackCount * (damage * 0.5f));
                                }

                                // The projectile is created between the manual begin and end of
                                // the special attack animation, in this order.
                                Networkowner.BeginSpecialAttackAnimationFullyManual(_idx);
                                CreateSpecialAttackProjectile(_idx, _origin, _attackDirection, null, 1f, _lightningDamage, _evasion, cost);
                                Networkowner.EndAttackAnimationFullyManual();

                                // Angle of the attack direction taken from the origin, used to
                                // rotate the swing effect on clients.
                                float attackSwingAngle = BratavexUtility.GetAngle((Vector2)(_origin + Networkowner.attackDirection), (Vector2)_origin);

                                RpcCreateSpecialAttackFx(_idx, _origin, attackSwingAngle);

                                // With RANGESHEATH, an extra swing effect appears at the shoulder
                                // while the attack itself lands at the aimed point.
                                if (isRangeSheathStatActive)
                                    RpcCreateRangeAttackSwingFx(Networkowner.shoulder.swingPoint.position, (int)attackSwingAngle, (int)Mathf.Sign(_attackDirection.x));

                                Networkowner.OnSpecialAttackSwing?.Invoke(_idx);
                            }
                        }
                        else
                        {
                            StartQuickDraw();
                        }
                    }
                }
                else
                {
                    // Outside the sheath state, a held button keeps starting basic attacks when no
                    // swing is running, no dash attack is buffered or started this frame, guard is
                    // off and the unit can move.
                    if (!isSheathAnimationRunning && Networkowner.currentWeaponSwing == -1 && 
                        !Networkowner.allowedInputBufferName.Equals("DASHATTACK", System.StringComparison.OrdinalIgnoreCase) && !Networkowner.animator.GetBool(AnimHashContainer.Instance.GuardHash) &&
                        !isDashAttackInputCurrentFrame && Networkowner.unitAvatar.CanMove && Networkowner.unitAvatar.blockMoveByInput <= 0)
                    {
                        Networkowner.attackDirection = Networkowner.aimedPositionClientside - Networkowner.transform.position;
                        Networkowner.SetAnimationTrigger(AnimHashContainer.Instance.AttackHash);
                    }
                }
            }
            else
            {
                // With the button released, a reserved input waits until both the sheath and
                // quick-draw animations have finished.
                if (isSheathInputReserved || isQuickDrawInputReserved)
                {
                    if (!isSheathAnimationRunning && !isQuickDrawAnimationRunning)
                    {
                        if (isSheathInputReserved)
                        {
                            // A reserved sheath input enters guard facing along the owner's local
                            // x scale and clears any pending Attack trigger.
                            Networkowner.attackDirection = new Vector3(Networkowner.transform.localScale.x, 0, 0);
                            Networkowner.SetAnimationBool(AnimHashContainer.Instance.GuardHash, true);
                            Networkowner.ResetAnimationTrigger(AnimHashContainer.Instance.AttackHash);
                            isSheathInputReserved = false;
                        }
                        else if (isQuickDrawInputReserved)
                        {
                            // A reserved quick draw is dropped, not kept, when the sheath state or
                            // sheathed blade has ended by then.
                            if (sheathStateEnabled && isBladeSheathed)
                            {
                                StartQuickDraw();
                            }

                            isQuickDrawInputReserved = false;
                        }
                    }
                }
                else if (smashAttackRequest && Networkowner.currentWeaponSwing == -1)
                {
                    // The animation only receives the MP cost here. This block does not spend MP
                    // itself.
                    int cost = SpecialAttackCost;

                    if (CheckSpecialAttackAvailable(cost, out int actualCost))
                    {
                        Networkowner.SetMpConsumedAttackTriggerFromAnimationValue(actualCost);
                        Networkowner.SetAnimationTrigger(AnimHashContainer.Instance.ParryHash);
                    }

                    smashAttackRequest = false;
                }
            }
            #endregion

            // Per-frame flags are cleared last, after every check above has read them.
            isDashAttackInputCurrentFrame = false;
            isFilledGaugeCurrentFrame = false;
        }
    }

    /// <summary>
    /// Clears all input and animation flags. In move set 1 the blade stays sheathed, and the
    /// QuickDraw trigger is reset so a pending quick draw cannot fire later.
    /// </summary>
    public override void CancelWeaponAction()
    {
        base.CancelWeaponAction();
        isAttackButtonDown = false;
        isSheathAnimationRunning = false;
        isQuickDrawAnimationRunning = false;
        isSheathInputReserved = false;
        isQuickDrawInputReserved = false;
        isWaitQuickDrawAnimation = false;

        if (attackMoveSet != 1)
            isBladeSheathed = false;

        if (sheathStateEnabled)
            sheathStateEnabled = false;

        if (useQuickDraw)
        {
            Networkowner.animator.ResetTrigger("QuickDraw");
        }
    }

    /// <summary>
    /// In the sheath state with quick draw, the press only reserves a quick draw for LateUpdate.
    /// Otherwise it starts a dash attack when a dash input is allowed, or a basic attack when idle
    /// or when the ATTACK input buffer is open.
    /// </summary>
    public override void AttackButtonDown(int dashAttack)
    {
        base.AttackButtonDown(dashAttack);
        isAttackButtonDown = true;

        if (sheathStateEnabled && useQuickDraw)
        {
            isQuickDrawInputReserved = true;
        }
        else if (!sheathStateEnabled && !isSheathAnimationRunning && !isSheathInputReserved && attackMoveSet != 1)
        {
            if (dashAttack > 0 && !Networkowner.allowedInputBufferName.Equals("DASHATTACK", System.StringComparison.OrdinalIgnoreCase) && isDashAttackAvailable >= 1)
            {
                isDashAttackInputCurrentFrame = true;
                Networkowner.SetAnimationTrigger(AnimHashContainer.Instance.DashAttackHash);
            }
            else
            {
                if (Networkowner.currentWeaponSwing == -1 || Networkowner.allowedInputBufferName.Equals("ATTACK", System.StringComparison.OrdinalIgnoreCase))
                {
                    Networkowner.SetAnimationTrigger(AnimHashContainer.Instance.AttackHash);
                }
            }
        }
    }
    /// <summary>
    /// Clearing the flag stops the repeated sheath attacks and basic attacks that LateUpdate issues
    /// while the button is held.
    /// </summary>
    public override void AttackButtonUp()
    {
        base.AttackButtonUp();
        isAttackButtonDown = false;
    }

    /// <summary>
    /// Ignored in move set 1. Deflecting checks MP and passes the cost to the animation before
    /// firing Sweep. Sheath toggles the Guard bool, facing along local x scale when entering guard
    /// and aiming at the cursor when leaving. A press during a quick-draw sheath animation is
    /// reserved instead.
    /// </summary>
    public override void SubAttackButtonDown()
    {
        base.SubAttackButtonDown();

        if (attackMoveSet == 1)
            return;

        if (sheathActionType == ESheathActionType.Deflecting)
        {
            int cost = SpecialAttackCost;
            if (CheckSpecialAttackAvailable(cost, out int actualCost))
            {
                Networkowner.SetMpConsumedAttackTriggerFromAnimationValue(actualCost);
                Networkowner.SetAnimationTrigger(AnimHashContainer.Instance.SweepHash);
            }
        }
        else
        {
            if (!isSheathAnimationRunning && !Networkowner.IsCastAnimationRunning && !isWaitQuickDrawAnimation && !isQuickDrawAnimationRunning)
            {
                bool guardState = Networkowner.animator.GetBool(AnimHashContainer.Instance.GuardHash);

                if (!guardState)
                {
                    Networkowner.attackDirection = new Vector3(Networkowner.transform.localScale.x, 0, 0);
                }
                else Networkowner.attackDirection = Networkowner.aimedPositionClientside - Networkowner.transform.position;

                Networkowner.SetAnimationBool(AnimHashContainer.Instance.GuardHash, !guardState);

                if (!guardState)
                {
                    Networkowner.ResetAnimationTrigger(AnimHashContainer.Instance.AttackHash);
                }
            }

            if (isSheathAnimationRunning)
            {
                if (isQuickDrawAnimationRunning || isWaitQuickDrawAnimation)
                {
                    isSheathInputReserved = true;
                }
            }
        }
    }

    /// <summary>
    /// Move set 1 makes every special attack free. When MP is below the actual cost, "Low MP!"
    /// appears in place if there is no client connection, or goes to the owning client through
    /// TargetMpWarning otherwise. For example, MP 4 against cost 6 returns false.
    /// </summary>
    bool CheckSpecialAttackAvailable(int cost, out int actualCost)
    {
        float multiplier = 1f;

        if (attackMoveSet == 1)
            multiplier = 0f;

        actualCost = (int)(cost * multiplier);

        if (Networkowner.unitAvatar.MP < actualCost)
        {
            if (connectionToClient == null)
            {
                UI_DamageParticle component = UIManager.Pool.Spawn<UI_DamageParticle>(Networkowner.transform.position + (Vector3)Random.insideUnitCircle);
                component.SetDamage("Low MP!", Color.gray);
            }
            else TargetMpWarning(connectionToClient);
            return false;
        }

        return true;
    }

    public override void SubAttackButtonUp()
    {
        base.SubAttackButtonUp();
    }

    public override void ReloadButtonDown()
    {
        base.ReloadButtonDown();
    }

    /// <summary>
    /// Index 9999 spends the special attack cost without checking MP, adds the DEFLECTINGICE swing
    /// when that stat is present, starts parry invincibility and clears any pending Attack trigger.
    /// </summary>
    public override void StartSpecialAttackAnimation(int idx)
    {
        base.StartSpecialAttackAnimation(idx);

        if (idx == 9999)
        {
            int cost = SpecialAttackCost;
            if (Networkowner.unitAvatar.GetCustomStatUnsafe("DEFLECTINGICE") > 0)
            {
                Networkowner.CreateSpecialAttackSwingFullyManual(deflectingIceData, Networkowner.transform.position, Networkowner.attackDirection, null, 1f, 0, 0, cost);
            }
            
            Networkowner.unitAvatar.UseMp(cost);

            Networkowner.StartParryInvincible(DefaultDeflectingInvincibleTime);
            Networkowner.ResetAnimationTrigger(AnimHashContainer.Instance.AttackHash);
        }
    }

    /// <summary>
    /// Runs only on the client whose connection is passed, so only that player sees the warning.
    /// </summary>
    [TargetRpc]
    void TargetMpWarning(NetworkConnectionToClient conn)
    {
        UI_DamageParticle component = UIManager.Pool.Spawn<UI_DamageParticle>(Networkowner.transform.position + (Vector3)Random.insideUnitCircle);
        component.SetDamage("Low MP!", Color.gray);
    }
    #endregion

    #region Event 
    /// <summary>
    /// Animation events arrive here as strings. Each branch flips the sheath, quick-draw or smash
    /// flags that LateUpdate, CanCast and the animators read.
    /// </summary>
    protected override void OnServerReceivedMessage(string message)
    {
        base.OnServerReceivedMessage(message);

        if (message.Equals("BeginSmashReady"))
        {
            smashReadyStateEnabled = true;
        }
        else
        if (message.Equals("EndSmashReady"))
        {
            smashReadyStateEnabled = false;
            smashAttackRequest = false;
        }
        else
        if (message.Equals("StartSheath"))
        {
            // Entering the sheath state grants a brief fury invincibility. KATANAGHOSTCOUNTER
            // lengthens it by half.
            if (!sheathStateEnabled)
            {
                sheathStateEnabled = true;

                if (Networkowner.unitAvatar.GetCustomStatUnsafe(CustomStat.KATANAGHOSTCOUNTER) > 0)
                    Networkowner.StartFuryInvincible(0.125f * 1.5f);
                else Networkowner.StartFuryInvincible(0.125f * 1f);
            }
        }
        else
        if (message.Equals("StopSheath") || message.Equals("StopSheath_QuickDraw"))
        {
            // Both stop messages leave the sheath state. Only plain StopSheath grants
            // invincibility when the blade was sheathed and plays the end sound. The quick-draw
            // variant skips both.
            if (sheathStateEnabled)
                sheathStateEnabled = false;

            if (isBladeSheathed)
            {
                if (message.Equals("StopSheath"))
                {
                    if (Networkowner.unitAvatar.GetCustomStatUnsafe(CustomStat.KATANAGHOSTCOUNTER) > 0)
                        Networkowner.StartFuryInvincible(0.125f * 1.5f);
                    else Networkowner.StartFuryInvincible(0.125f * 1f); 
                }
                    
                isBladeSheathed = false;
            }

            if (message.Equals("StopSheath"))
                RpcPlaySheathEndSound();
        }
        else
        if (message.Equals("StartBladeSheath"))
        {
            // The sheath sound plays for every StartBladeSheath message, even when the blade was
            // already sheathed.
            if (!isBladeSheathed)
            {
                isBladeSheathed = true;
            }

            RpcPlaySheathSound();
        }
        else
        if (message.Equals("StartSheathAnimation") || message.Equals("StartSheathAnimation_QuickDraw"))
        {
            if (!isSheathAnimationRunning)
            {
                isSheathAnimationRunning = true;
            }

            // The quick-draw variant marks the quick draw as running and ends the wait that
            // StartQuickDraw began.
            if (message.Equals("StartSheathAnimation_QuickDraw"))
            {
                isQuickDrawAnimationRunning = true;
                isWaitQuickDrawAnimation = false;
            }
        }
        else
        if (message.Equals("StopSheathAnimation"))
        {
            // Ends both the sheath and quick-draw animation flags together.
            if (isSheathAnimationRunning)
            {
                isSheathAnimationRunning = false;
            }

            isQuickDrawAnimationRunning = false;
        }
    }

    [ClientRpc]
    void RpcPlaySheathSound()
    {
        if (sheathSoundEvent)
            sheathSoundEvent.Play();
    }

    [ClientRpc]
    void RpcPlaySheathEndSound()
    {
        if (sheathEndSoundEvent)
            sheathEndSoundEvent.Play();
    }

    /// <summary>
    /// Runs on clients. Besides spawning the swing effect, it sets sheathAttackTrigger so the
    /// katana animator replays its SHEATH state.
    /// </summary>
    [ClientRpc]
    void RpcCreateSpecialAttackFx(int idx, Vector3 position, float angle)
    {
        Vector3 angle3d = new Vector3(0, 0, angle);
        CreateSpecialSwingFx(idx, position, angle3d);

        sheathAttackTrigger.SetValue(true);
    }
    #endregion

    #region Counter Attack
    public FMODUnity.StudioEventEmitter counterSoundEvent;
    public GameObject counterFxPrefab;

    public event System.Action<DamageInstance> onCounter;

    /// <summary>
    /// Counters are forwarded to onCounter subscribers and shown on clients only when running on
    /// the server.
    /// </summary>
    void OnCounter(DamageInstance damage)
    {
        if (isServer)
        {
            RpcCreateCounterFx();
            onCounter?.Invoke(damage);
        }
    }

    [ClientRpc]
    void RpcCreateCounterFx()
    {
        if (counterFxPrefab)
        {
            SpriteFx component = SpriteFx.Pool.Spawn(counterFxPrefab, Networkowner.transform.position);
        }

        if (counterSoundEvent)
        {
            counterSoundEvent.Play();
        }
    }
    #endregion

    #region Client & Server
    /// <summary>
    /// While the attack button is held in the sheath state or move set 1 and no sheath or
    /// quick-draw animation is running, casting is allowed only for quick-draw weapons. In every
    /// other case it is allowed.
    /// </summary>
    public override bool CanCast
    {
        get
        {
            if (isAttackButtonDown)
            {
                if (attackMoveSet == 1 || sheathStateEnabled && isBladeSheathed)
                {
                    if (!isSheathAnimationRunning && !isQuickDrawAnimationRunning)
                    {
                        return useQuickDraw;
                    }
                }
            }

            return true;
        }
    }
    #endregion
    #region OnStartServer, OnStopServer, OnStartClient, OnStopClient().
    /// <summary>
    /// Unsubscribes from the previous controller before subscribing to the new one, so handlers are
    /// not doubled. On the server it also removes the fixed attack speed bonus, clears the dash
    /// stacks and removes any active magic damage bonus belonging to the old controller.
    /// </summary>
    protected override void OnInitialized(WeaponControllerSimple controller)
    {
        if (weaponController)
        {
            weaponController.unitAvatar.OnDashServerside -= OnBeginDashServerside;
            weaponController.unitAvatar.OnCounter -= OnCounter;
            weaponController.unitAvatar.OnAttackUnitBeforeOperation -= OnAttackUnitBeforeOperation;
            weaponController.OnBasicAttack -= OnBasicAttack;
            weaponController.OnDashAttack -= OnDashAttack;
            weaponController.OnBaisAttackSwing -= OnBaisAttackSwing;

            SkillController component;
            if (weaponController.unitAvatar.TryGetComponent(out component))
            {
                component.OnBeginCastMagicServerside -= OnBeginCastMagicServerside;
                component.OnEndCastMagicServerside -= OnEndCastMagicServerside;
            }

            if (isServer)
            {
                if (isActivatedFixedAttackSpeed)
                {
                    isActivatedFixedAttackSpeed = false;
                    Networkowner.unitAvatar.AddCustomStatUnsafe("FIXEDATTACKSPEED", -dashStackFixedAttackSpeed);
                }

                NetworkdashStackCounter = 0;

                if (isMagicDamageEnhancementActive)
                {
                    Networkowner.unitAvatar.AddCustomStat(ECustomStat.MagicDamageBonus, -magicDamageEnhancementValue);
                    isMagicDamageEnhancementActive = false;
                }
            }
        }

        weaponController = controller;

        if (weaponController)
        {
            weaponController.unitAvatar.OnDashServerside += OnBeginDashServerside;
            weaponController.unitAvatar.OnCounter += OnCounter;
            weaponController.unitAvatar.OnAttackUnitBeforeOperation += OnAttackUnitBeforeOperation;
            weaponController.OnBasicAttack += OnBasicAttack;
            weaponController.OnDashAttack += OnDashAttack;
            weaponController.OnBaisAttackSwing += OnBaisAttackSwing;

            SkillController component;
            if (weaponController.unitAvatar.TryGetComponent(out component))
            {
                component.OnBeginCastMagicServerside += OnBeginCastMagicServerside;
                component.OnEndCastMagicServerside += OnEndCastMagicServerside;
            }
        }
    }

    /// <summary>
    /// Removes the fixed attack speed bonus and the three HUD entries, then zeroes both synced
    /// stack counters.
    /// </summary>
    public override void OnStopServer()
    {
        base.OnStopServer();

        if (Networkowner.unitAvatar)
        {
            if (isActivatedFixedAttackSpeed)
            {
                isActivatedFixedAttackSpeed = false;
                Networkowner.unitAvatar.AddCustomStatUnsafe("FIXEDATTACKSPEED", -dashStackFixedAttackSpeed);
            }

            Networkowner.unitAvatar.DestroyEffectHUD("KatanaDashStack");
            Networkowner.unitAvatar.DestroyEffectHUD("KatanaNanmu");
            Networkowner.unitAvatar.DestroyEffectHUD("KatanaElectricCharge");
        }

        NetworkdashStackCounter = 0;
        NetworkelectricChargeStackCount = 0;
    }

    /// <summary>
    /// Unsubscribes through Networkowner instead of the stored controller. The weaponController
    /// field is left as it is.
    /// </summary>
    public override void OnStopClient()
    {
        base.OnStopClient();

        if ((Networkowner))
        {
            if (Networkowner.unitAvatar)
            {
                Networkowner.unitAvatar.OnDashServerside -= OnBeginDashServerside;
                Networkowner.unitAvatar.OnCounter -= OnCounter;
                Networkowner.unitAvatar.OnAttackUnitBeforeOperation -= OnAttackUnitBeforeOperation;

                SkillController component;
                if (Networkowner.unitAvatar.TryGetComponent(out component))
                {
                    component.OnBeginCastMagicServerside -= OnBeginCastMagicServerside;
                    component.OnEndCastMagicServerside -= OnEndCastMagicServerside;
                }
            }

            Networkowner.OnBasicAttack -= OnBasicAttack;
            Networkowner.OnDashAttack -= OnDashAttack;
            Networkowner.OnBaisAttackSwing -= OnBaisAttackSwing;
        }
    }
    #endregion

    #region Dash Stack
    /// <summary>
    /// Only a paid dash with KATANADASHSTACK adds stacks: one, plus one more when the blade is
    /// sheathed, capped at dashStackCount. For example, 5 stacks with a cap of 6 while sheathed go
    /// to 7 and are clamped to 6. The first stack creates the HUD entry, and later ones flash it.
    /// </summary>
    private void OnBeginDashServerside(Vector2 direction, bool isDashCostPaid)
    {
        if (Networkowner.unitAvatar.GetCustomStatUnsafe("KATANADASHSTACK") > 0)
        {
            if (isDashCostPaid)
            {
                bool wasZero = false;
                if (dashStackCounter == 0)
                    wasZero = true;

                NetworkdashStackCounter += 1;

                if (isBladeSheathed)
                {
                    NetworkdashStackCounter += 1;
                }

                if (dashStackCounter >= dashStackCount)
                {
                    NetworkdashStackCounter = dashStackCount;
                }

                if (wasZero)
                {
                    Networkowner.unitAvatar.CreateEffectHUD("KATANADASHSTACK", "KatanaDashStack");
                    Networkowner.unitAvatar.SetEffectHUDValue("KatanaDashStack", dashStackCounter.ToString());
                }
                else
                {
                    Networkowner.unitAvatar.SetEffectHUDFlash("KatanaDashStack");
                    Networkowner.unitAvatar.SetEffectHUDValue("KatanaDashStack", dashStackCounter.ToString());
                }
            }
        }
    }

    /// <summary>
    /// Server only. Removes one stack and deletes the HUD entry when the count reaches zero.
    /// </summary>
    public void DecreaseDashStack()
    {
        if (!isServer)
            return;

        if (dashStackCounter > 0)
        {
            NetworkdashStackCounter -= 1;

            if (dashStackCounter == 0)
            {
                Networkowner.unitAvatar.DestroyEffectHUD("KatanaDashStack");
            }
            else Networkowner.unitAvatar.SetEffectHUDValue("KatanaDashStack", dashStackCounter.ToString());
        }
    }

    /// <summary>
    /// Each basic attack projectile created while stacks are held uses up one stack.
    /// </summary>
    protected override void BasicAttackCreated(int idx, ProjectileBase projectile)
    {
        base.BasicAttackCreated(idx, projectile);

        if (dashStackCounter > 0)
        {
            DecreaseDashStack();
        }
    }
    #endregion

    #region Katana Gauge Related
    /// <summary>
    /// Basic attack hits fill the gauge at most once per frame and not during Nanmu. Nanmu starts
    /// only when the total goes above 1. For example, with a step of 0.3, 0.9 becomes 1.2, is
    /// clamped to 1 and activates it, while landing exactly on 1 does not.
    /// </summary>
    void OnBasicAttack(CombatBehaviour victim, DamageInstance damage, ProjectileBase projectile)
    {
        if (hasKatanaGauge)
        {
            if (useAttackToFillGauge)
            {
                if (isFilledGaugeCurrentFrame == false && isNanmuActive == false)
                {
                    isFilledGaugeCurrentFrame = true;
                    currentKatanaGauge += attackToFillGaugeValue;

                    if (currentKatanaGauge > 1f)
                    {
                        currentKatanaGauge = 1f;

                        if (useNanmu && !isNanmuActive)
                        {
                            ActivateNanmu();
                        }
                    }

                    katanaGaugeDisappearDelayTimer.Ratio = 0f;
                }
            }
        }
    }

    /// <summary>
    /// Dash attack hits fill the gauge by the same rules as basic attack hits and share the same
    /// once-per-frame flag.
    /// </summary>
    void OnDashAttack(CombatBehaviour victim, DamageInstance damage, ProjectileBase projectile)
    {
        if (hasKatanaGauge)
        {
            if (useAttackToFillGauge)
            {
                if (isFilledGaugeCurrentFrame == false && isNanmuActive == false)
                {
                    isFilledGaugeCurrentFrame = true;
                    currentKatanaGauge += attackToFillGaugeValue;

                    if (currentKatanaGauge > 1f)
                    {
                        currentKatanaGauge = 1f;

                        if (useNanmu && !isNanmuActive)
                        {
                            ActivateNanmu();
                        }
                    }

                    katanaGaugeDisappearDelayTimer.Ratio = 0f;
                }
            }
        }
    }
    #endregion

    #region Nanmu Fx
    /// <summary>
    /// Server only. Each basic swing during Nanmu queues one delayed extra swing, which Update
    /// fires.
    /// </summary>
    void OnBaisAttackSwing(int idx)
    {
        if (isServer)
        {
            if (useNanmu && isNanmuActive)
            {
                nanmuExtraSwingTimers.Add(nanmuExtraSwingDuration);
            }
        }
    }
    #endregion

    #region Quick Draw
    /// <summary>
    /// Set by StartQuickDraw and cleared by StartSheathAnimation_QuickDraw or CancelWeaponAction.
    /// While true, the sub attack button cannot toggle guard.
    /// </summary>
    bool isWaitQuickDrawAnimation = false;
    /// <summary>
    /// Set by AttackButtonDown in the sheath state. LateUpdate starts the quick draw after the
    /// button is released.
    /// </summary>
    bool isQuickDrawInputReserved = false;

    /// <summary>
    /// Requires the Guard bool to be set and no cast to be running. A full gauge, with great draw
    /// data present, turns it into a great draw that empties the gauge. The swing uses the current
    /// finalComboIdx. It then aims at the cursor, drops guard, fires QuickDraw and waits for the
    /// quick-draw sheath animation message.
    /// </summary>
    void StartQuickDraw()
    {
        if (Networkowner)
        {
            if (Networkowner.IsCastAnimationRunning)
                return;
        }

        if (!Networkowner.animator.GetBool(AnimHashContainer.Instance.GuardHash))
            return;

        Networkowner.SetAttackDirection(Networkowner.aimedPositionClientside);

        bool _isGreatDraw = false;

        if (greatDrawFireData)
        {
            if (currentKatanaGauge >= 1f)
            {
                _isGreatDraw = true;
                currentKatanaGauge = 0f;
            }
        }

        Vector3 attackDirection = Networkowner.attackDirection;
        NewWeaponFireData fireData = (_isGreatDraw) ? greatDrawFireData : quickDrawFireData;

        Networkowner.BeginAttackAnimationFullyManual(finalComboIdx);
        Networkowner.CreateBasicAttackSwingFullyManual(fireData, finalComboIdx, attackDirection, 0);
        Networkowner.EndAttackAnimationFullyManual();

        if (!_isGreatDraw)
        {
            RpcCreateQuickDrawAttackFx();
        }
        else RpcCreateGreatDrawAttackFx();

        Networkowner.attackDirection = Networkowner.aimedPositionClientside - Networkowner.transform.position;
        Networkowner.SetAnimationBool(AnimHashContainer.Instance.GuardHash, false);
        Networkowner.animator.SetTrigger("QuickDraw");
        isWaitQuickDrawAnimation = true;
        
        Networkowner.ResetAnimationTrigger(AnimHashContainer.Instance.AttackHash);
    }

    #endregion

    #region 
    [ClientRpc]
    void RpcCreateQuickDrawAttackFx()
    {
        // Missing quick draw data means no effect is shown.
        if (!quickDrawFireData)
            return;
        
        CreateBasicAttackSwingFxFullyManual(quickDrawFireData);
    }

    [ClientRpc]
    void RpcCreateGreatDrawAttackFx()
    {
        if (!greatDrawFireData)
            return;

        CreateBasicAttackSwingFxFullyManual(greatDrawFireData);
    }
    #endregion

    #region

    /// <summary>
    /// Raises the combo index to 3 and the move set to 2, restarts the end timer and empties the
    /// gauge. Update restores 2 and 0 when the timer runs out.
    /// </summary>
    void ActivateNanmu()
    {
        isNanmuActive = true;
        Networkowner.unitAvatar.CreateEffectHUD("KATANANANMU", "KatanaNanmu");

        finalComboIdx = 3;
        attackMoveSet = 2;
        SetAttackMoveSet(2);
        nanmuEndTimer.SetTimer(0f);

        RpcNanmuStartFx();
        currentKatanaGauge = 0f;
    }

    [ClientRpc]
    void RpcNanmuStartFx()
    {
        if (nanmuStartFxPrefab)
        {
            SpriteFx component = SpriteFx.Pool.Spawn(nanmuStartFxPrefab, Networkowner.transform.position);
        }

        if (nanmuStartSoundEvent)
        {
            nanmuStartSoundEvent.Play();
        }
    }
    #endregion

    #region Nanmu Fx
    [ClientRpc]
    void RpcCreateNanmuExtraSwingFx(int idx)
    {
        // The index comes from the server so the effect matches the swing data it used.
        CreateBasicAttackSwingFxFullyManual(nanmuExtraSwingFireDatas[idx]);
    }

    [ClientRpc]
    void RpcCreateRangeAttackSwingFx(Vector2 position, int angle, int sign)
    {
        if (rangeAttackSwingFxPrefab)
        {
            SpriteFx component = SpriteFx.Pool.Spawn(rangeAttackSwingFxPrefab, position);
            component.SetRotation(new Vector3(0f, 0f, angle));
            component.SetScale(new Vector3(sign, 1f, 1f));

            // Mask 1 when the owner's avatar is owned on this client, otherwise 0. It is passed
            // with the multiplayer transparency setting.
            byte mask = Networkowner.unitAvatar.isOwned ? (byte)1 : (byte)0;
            component.SetTransparentOnMultiplayer(true, mask);
        }
    }
    #endregion

    #region Magic Damage Enhancement
    /// <summary>
    /// A gauge holding at least the cost pays for a temporary magic damage bonus, removed at the
    /// cast's end. The magic blade deals its base damage plus 0.7 × missing MP, with 0 under
    /// INFINITYMP, then scaled by MagicDamageBonus percent, which already includes any bonus just
    /// added. For example, base 20, MaxMp 100, MP 40 gives 62, and a 20 bonus makes it 74.4.
    /// </summary>
    void OnBeginCastMagicServerside()
    {
        if (useMagicDamageEnhancement)
        {
            if (currentKatanaGauge >= magicDamageEnhancementCost)
            {
                autoFillDelayTimer.Ratio = 0f;
                currentKatanaGauge -= magicDamageEnhancementCost;
                Networkowner.unitAvatar.AddCustomStat(ECustomStat.MagicDamageBonus, magicDamageEnhancementValue);
                isMagicDamageEnhancementActive = true;
            }
        }

        if (useMagicBlade)
        {
            UnitAvatar ava = Networkowner.unitAvatar;
            float additionalDamageByCurrentMp = Networkowner.unitAvatar.GetCustomStatUnsafe("INFINITYMP") > 0 ? 0f : (Networkowner.unitAvatar.MaxMp - Networkowner.unitAvatar.MP);

            float damage = magicBladeDamge + additionalDamageByCurrentMp * 0.7f;
            damage = damage + (damage * (Networkowner.unitAvatar.GetCustomStat(ECustomStat.MagicDamageBonus) * 0.01f));
            
            Vector3 attackDirection = Networkowner.attackDirection.normalized;
            // Spawn centre is 1.5 units behind the attack direction and 0.3 units to the side,
            // with the side flipped by the sign of the x direction. A random offset within 0.5
            // units is then added.
            Vector3 center = Networkowner.transform.position + (-attackDirection) * 1.5f + BratavexUtility.GetVector3FromAngle(BratavexUtility.GetAngle(attackDirection) + 90f * Mathf.Sign(Networkowner.attackDirection.x)) * 0.3f;
            Vector3 spawnPoint = center + (Vector3)Random.insideUnitCircle * 0.5f;

            Vector3 direction = (Vector3)ava.CurrentLookingPosition - spawnPoint;

            Bullet bullet = Bullet.Pool.Spawn(magicBladePrefab, spawnPoint, true, EDamageFromType.Magic, magicBladeDamageId, damage, 1, 1f, Networkowner.unitAvatar, Networkowner.unitAvatar.GetHostileFactionLayers(), Networkowner.unitAvatar.TopdownActor.CenterYPos, spawnPoint, spawnPoint + direction.normalized * 10f);
            bullet.SetDamage(damage);

            // Homes on the nearest target within 5 units of the looking position, if one is found.
            // Otherwise the bullet flies straight toward that position.
            UnitAvatar enemy = PlayerInputController.SearchTargetNearestPoint(ava, ava.CurrentLookingPosition, 5f);
            if (enemy != null)
                bullet.SetHomingTarget(enemy);
        }
    }

    /// <summary>
    /// Removes the bonus only if this cast added it.
    /// </summary>
    void OnEndCastMagicServerside()
    {
        if (isMagicDamageEnhancementActive)
        {
            Networkowner.unitAvatar.AddCustomStat(ECustomStat.MagicDamageBonus, -magicDamageEnhancementValue);
            isMagicDamageEnhancementActive = false;
        }
    }
    #endregion

    #region Enhanced Dash Attack 
    /// <summary>
    /// 랜덤하게 강화된 대쉬 공격을 활성화하는 함수.
    /// 즉시 특수 대쉬 공격을 하지는 않음.
    /// </summary>
    public void ActivateEnhancedDashAttack()
    {
        // Server only, because the results are synced to clients through sync vars.
        if (!isServer)
            return;

        isEnhancedDashAttackActive = true;

        int physical = Networkowner.unitAvatar.GetCustomStat(ECustomStat.PhysicalDamage);
        int fire = Networkowner.unitAvatar.GetCustomStat(ECustomStat.FireDamage);
        int ice = Networkowner.unitAvatar.GetCustomStat(ECustomStat.IceDamage);
        int lightning = Networkowner.unitAvatar.GetCustomStat(ECustomStat.LightningDamage);

        // Picks the highest of the four elemental damage stats. Tied types are all collected, and
        // one is chosen uniformly. For example, physical 10, fire 30, ice 30 and lightning 5 pick
        // Fire or Ice with equal chance.
        int max = Mathf.Max(physical, fire, ice, lightning);

        // 2개 이상일 경우
        List<EDamageElementalType> maximumTypeResults = new List<EDamageElementalType>();

        if (physical == max)
            maximumTypeResults.Add(EDamageElementalType.Physical);
        if (fire == max)
            maximumTypeResults.Add(EDamageElementalType.Fire);
        if (ice == max)
            maximumTypeResults.Add(EDamageElementalType.Ice);
        if (lightning == max)
            maximumTypeResults.Add(EDamageElementalType.Lightning);

        // The list holds at least one entry because max equals one of the four values. A new
        // System.Random is created on each call.
        System.Random random = new System.Random();
        int randomChoice = random.Next(0, maximumTypeResults.Count);
        enhancedDashAttackElementalType = maximumTypeResults[randomChoice];
    }

    /// <summary>
    /// Clears only the active flag. The chosen element stays as it was until the next activation.
    /// </summary>
    public void DeactivateEnhancedDashAttack()
    {
        isEnhancedDashAttackActive = false;
    }
    #endregion

    #region Dash Stack
    /// <summary>
    /// Runs on clients when the synced dash stack count changes and passes the new count to the UI.
    /// </summary>
    void OnDashStackCounterChanged(int oldValue, int newValue)
    {
        if (dashStackUI)
        {
            dashStackUI.SetStackCount(newValue);
        }
    }
    #endregion

    #region Electric Charge Issen
    /// <summary>
    /// Needs KATANAELECTRICCHARGE. Each lightning elemental effect hit adds one stack, capped at
    /// the maximum and limited to one per frame. The first stack creates the HUD entry, and later
    /// ones update its value only when the count changed.
    /// </summary>
    void OnAttackUnitBeforeOperation(UnitAvatar target, DamageInstance damage)
    {
        if (!(Networkowner.unitAvatar.GetCustomStatUnsafe("KATANAELECTRICCHARGE") > 0))
            return;

        if (isElectricChargeStackCountChangedCurrentFrame)
            return;

        if (damage.damageType == EDamageType.ElementalEffectDamage)
        {
            if (damage.elementalType == EDamageElementalType.Lightning)
            {
                var beforeValue = electricChargeStackCount;
                NetworkelectricChargeStackCount += 1;

                if (electricChargeStackCount >= electricChargeStackCountMax)
                {
                    NetworkelectricChargeStackCount = electricChargeStackCountMax;
                }

                if (beforeValue == 0)
                {
                    Networkowner.unitAvatar.CreateEffectHUD("KATANAELECTRICCHARGE", "KatanaElectricCharge");
                }
                else if (beforeValue != electricChargeStackCount)
                {
                    Networkowner.unitAvatar.SetEffectHUDValue("KatanaElectricCharge", electricChargeStackCount.ToString());
                }

                isElectricChargeStackCountChangedCurrentFrame = true;
            }
        }
    }

    /// <summary>
    /// Any special attack created with enough stacks consumes the electric charge cost. For
    /// example, 5 stacks with a cost of 2 leave 3. The HUD entry is removed when the count reaches
    /// zero.
    /// </summary>
    protected override void OnSpecialAttackCreated(int idx, ProjectileBase projectile)
    {
        base.OnSpecialAttackCreated(idx, projectile);

        if (electricChargeStackCount >= electricChargeIssenCost)
        {
            NetworkelectricChargeStackCount -= electricChargeIssenCost;

            if (electricChargeStackCount == 0)
            {
                Networkowner.unitAvatar.DestroyEffectHUD("KatanaElectricCharge");
            }
            else Networkowner.unitAvatar.SetEffectHUDValue("KatanaElectricCharge", electricChargeStackCount.ToString());
        }
    }

    /// <summary>
    /// Reads the synced flag, so clients choose the same special attack data as the server once the
    /// flag has synced.
    /// </summary>
    public override NewWeaponFireData GetSpecialAttack(int idx)
    {
        if(isElectricChargeIssenAttack)
        {
            return electricChargeIssenFireData;
        }

        return base.GetSpecialAttack(idx);
    }

    /// <summary>
    /// Runs on clients when the synced electric charge count changes and passes the new count to
    /// the UI.
    /// </summary>
    void OnElectricChargeStackCountChanged(int oldValue, int newValue)
    {
        if (electricChargeUI)
        {
            electricChargeUI.SetStackCount(newValue);
        }
    }
    #endregion
}
