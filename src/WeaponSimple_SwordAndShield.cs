/*
 * Runs a networked sword-and-shield weapon. The sub-attack button holds a guard, the attack button
 * swings, and pressing attack while the Guard animator bool is set starts a sweep special attack.
 * On the server, Update and LateUpdate turn held buttons into animator parameters and advance the
 * charge. Successful guards arrive through the avatar's OnGuardSucceeded event, which
 * OnInitialized subscribes; they apply buffs, open a timed guard-sweep window and can fill the
 * charge. AttackButtonDown pays the sweep cost in MP or in dark cloud and picks a SweepNum
 * variant; state reaches clients through SyncVars and ClientRpcs, and cost warnings go only to the
 * owner through TargetRpcs.
 */
using System;
using Mirror;
using UnityEngine;

public class WeaponSimple_SwordAndShield : WeaponSimple
{
    [Header("Sweep")]
    public bool isSweepAvailable = true;

    /// <summary>
    /// Base MP price of a sweep when DARKCLOUDSWEEP is not active. AttackButtonDown first cuts it
    /// by SweepCostReduction percent, truncating to int, then by SPECIALATTACKCOSTREDUCTION
    /// percent, truncating again. Example: 20 with 25% gives 15, then 10% gives 13.5, which becomes
    /// 13.
    /// </summary>
    public int sweepMpCost = 20;

    [Header("Guard Sweep")]
    public bool isGuardAvailable = true;

    public string guardSweepHUD_ID = "GUARDSWEEP";

    /// <summary>
    /// Length of the guard-sweep window. HandleGuard calls SetTimer(0f) on each successful guard;
    /// Update closes the window when the timer's Update reports true, and until then feeds Ratio to
    /// the HUD fill.
    /// </summary>
    private Timer guardSweepTimer = new Timer(5f);

    /// <summary>
    /// Direction of the shield glow pulse in LateUpdate: 1 while the alpha rises, -1 while it
    /// falls. RpcSetGuardSweep(true) resets it to 1.
    /// </summary>
    public int guardSweepAlphaDir = 1;

    /// <summary>
    /// Stops a second sweep from starting until EndAttackAnimation or CancelWeaponAction clears it.
    /// </summary>
    private bool isSweepUsing;

    /// <summary>
    /// While this flag is set and guard is not held, LateUpdate fires a new attack each time the
    /// current swing has ended, so holding the button repeats attacks.
    /// </summary>
    [Header("Hold To Attack")]
    private bool isAttackButtonDown;

    /// <summary>
    /// Tracks whether the sub-attack button is held. Update uses it to raise Guard again after a
    /// swing, and it suppresses hold-to-attack.
    /// </summary>
    private bool isGuardButtonDown;

    [Header("Shield")]
    public SubWeapon shieldBody;

    /// <summary>
    /// Applied for one second on an ordinary guard. Both guard buffs are ended early when a sweep
    /// starts.
    /// </summary>
    public CharacterBuff buffPrefab;

    public CharacterBuff perfectGuardBuffPrefab;

    /// <summary>
    /// Set to 1 for the Rapier form and 0 for any other form by ChangeWeaponFormOnServer.
    /// </summary>
    [Header("Rapier Form")]
    [SyncVar(hook = "HookCurrentWeaponSpriteForm")]
    public int currentWeaponSprite;

    /// <summary>
    /// Weaver-made setter of currentWeaponSprite: stores the value and runs HookCurrentWeaponSpriteForm on a change.
    /// </summary>
    public int NetworkcurrentWeaponSprite
    {
        get { return currentWeaponSprite; }
        set
        {
            int oldValue = currentWeaponSprite;
            if (oldValue == value) return;
            currentWeaponSprite = value;
            HookCurrentWeaponSpriteForm(oldValue, value);
        }
    }

    public Sprite rapierFormSprite;

    public Sprite swordFormSprite;

    /// <summary>
    /// When set, a successful guard opens the guard-sweep window. With no window open and no full
    /// charge, it also selects SweepNum 5.
    /// </summary>
    public bool guardSweep;

    /// <summary>
    /// Current alpha written to shieldBody.weaponAddon. It is animated per frame on every instance,
    /// not synced.
    /// </summary>
    public float guardSweepVisualAlpha;

    private bool _guardSweepEnabled;

    [Header("Charged Sweep")]
    public bool chargedSweep;

    public float chargeTime = 1.3f;

    /// <summary>
    /// Server-side charge in seconds. It is clamped to chargeTime and reset when guard drops or a
    /// sweep starts; a perfect guard sets it straight to chargeTime.
    /// </summary>
    private float chargedSweepTimer;

    /// <summary>
    /// Follows the guard button, not the animator bool. It is set on press when chargedSweep is on
    /// and cleared on release or cancel; its hook shows the charging effect.
    /// </summary>
    [SyncVar(hook = "HookChargingState")]
    public bool isCharging;

    /// <summary>
    /// Weaver-made setter of isCharging: stores the value and runs HookChargingState on a change.
    /// </summary>
    public bool NetworkisCharging
    {
        get { return isCharging; }
        set
        {
            bool oldValue = isCharging;
            if (oldValue == value) return;
            isCharging = value;
            HookChargingState(oldValue, value);
        }
    }

    public GameObject chargeFxPrefab;

    public GameObject chargeCompleteFxPrefab;

    /// <summary>
    /// Kept so the looping charge effect can be despawned by the hook, OnStopClient or OnDestroy.
    /// </summary>
    private SpriteFx currentChargingFx;

    /// <summary>
    /// Makes sure the complete-charge effect fires once per charge rather than every frame at full
    /// charge.
    /// </summary>
    private bool isCompleteCharging;

    [Header("Shield Throwing")]
    public bool shieldThrowing;

    /// <summary>
    /// True between the StartGuard and StopGuard messages. It guards against double
    /// StartGuard/StopGuard calls and blocks casting.
    /// </summary>
    [SyncVar]
    public bool isGuardAnimationTurnedOn;
    public bool NetworkisGuardAnimationTurnedOn { get => isGuardAnimationTurnedOn; set => isGuardAnimationTurnedOn = value; }

    /// <summary>
    /// Controller whose avatar event is subscribed to. Update also writes the charge ratio to it,
    /// so it must be set before chargedSweep charging runs.
    /// </summary>
    private WeaponControllerSimple applied;

    /// <summary>
    /// The setter acts on every assignment, even when the value does not change. Assigning true
    /// flashes and recreates the weapon's effect HUD, and assigning false destroys it; both tell
    /// clients through RpcSetGuardSweep.
    /// </summary>
    private bool GuardSweepEnabled
    {
        get
        {
            return _guardSweepEnabled;
        }
        set
        {
            _guardSweepEnabled = value;
            if (value)
            {
                Networkowner.unitAvatar.SetEffectHUDFlash(GetWeaponHUDID());
                Networkowner.unitAvatar.CreateEffectHUD(guardSweepHUD_ID, GetWeaponHUDID());
                RpcSetGuardSweep(true);
            }
            else
            {
                Networkowner.unitAvatar.DestroyEffectHUD(GetWeaponHUDID());
                RpcSetGuardSweep(false);
            }
        }
    }

    public override bool CanCast => !isGuardAnimationTurnedOn;

    private string GetWeaponHUDID()
    {
        // Gives one key per weapon for flashing, filling and destroying its effect HUD; an
        // entityId of 7 yields "Weapon_7".
        return $"Weapon_{entityId}";
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        // Applies the current form once when the client starts, passing -1 as an old value that no
        // real form uses.
        HookCurrentWeaponSpriteForm(-1, currentWeaponSprite);
    }

    public override void OnStopClient()
    {
        base.OnStopClient();
        if ((bool)currentChargingFx)
        {
            currentChargingFx.Despawn();
            currentChargingFx = null;
        }
        // OnInitialized reparents the stencil renderer under the controller, outside this object's
        // hierarchy, so it has to be destroyed explicitly here and in OnDestroy.
        if ((bool)shieldBody && (bool)shieldBody.weaponStencilRenderer)
        {
            UnityEngine.Object.Destroy(shieldBody.weaponStencilRenderer.gameObject);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if ((bool)currentChargingFx)
        {
            currentChargingFx.Despawn();
            currentChargingFx = null;
        }
        if ((bool)shieldBody && (bool)shieldBody.weaponStencilRenderer)
        {
            UnityEngine.Object.Destroy(shieldBody.weaponStencilRenderer.gameObject);
        }
    }

    [ServerCallback]
    protected void Update()
    {
        if (!NetworkServer.active)
        {
            return;
        }
        // Raises Guard again once the current swing has ended (currentWeaponSwing == -1) while the
        // button is still held, so guarding resumes after an attack.
        if (isGuardAvailable && isGuardButtonDown && Networkowner.currentWeaponSwing == -1 && !Networkowner.animator.GetBool(AnimHashContainer.Instance.GuardHash))
        {
            Networkowner.SetAnimationBool(AnimHashContainer.Instance.GuardHash, value: true);
        }
        // The getter reads _guardSweepEnabled, which the setter writes on the server and
        // RpcSetGuardSweep writes on clients.
        if (GuardSweepEnabled)
        {
            if (guardSweepTimer.Update(Time.deltaTime))
            {
                GuardSweepEnabled = false;
            }
            else
            {
                Networkowner.unitAvatar.SetEffectHUDFillAmount(GetWeaponHUDID(), guardSweepTimer.Ratio);
            }
        }
        if (chargedSweep)
        {
            // Example: with chargeTime 1.3 the charge fills after 1.3 seconds of guarding, and the
            // UI ratio reads 0.5 after 0.65 seconds.
            if (Networkowner.animator.GetBool(AnimHashContainer.Instance.GuardHash))
            {
                chargedSweepTimer += Time.deltaTime;
                if (chargedSweepTimer >= chargeTime)
                {
                    chargedSweepTimer = chargeTime;
                    if (!isCompleteCharging)
                    {
                        isCompleteCharging = true;
                        RpcCreateCompleteChargeFx();
                    }
                }
                applied.NetworkchargingRatioForUI = chargedSweepTimer / chargeTime;
            }
            else
            {
                // Dropping guard at any point loses the whole charge.
                chargedSweepTimer = 0f;
                applied.NetworkchargingRatioForUI = 0f;
                isCompleteCharging = false;
            }
        }
    }

    private void LateUpdate()
    {
        // Server-only hold-to-attack. It needs the attack button held with guard released, no
        // swing in progress, no DASHATTACK input buffer, and an avatar that can move and is not
        // input-blocked.
        if (base.isServer && !isGuardButtonDown && isAttackButtonDown && Networkowner.currentWeaponSwing == -1 && !Networkowner.allowedInputBufferName.Equals("DASHATTACK", StringComparison.OrdinalIgnoreCase) && Networkowner.unitAvatar.CanMove && Networkowner.unitAvatar.blockMoveByInput <= 0)
        {
            // Aims the repeated attack from the owner's current position toward the
            // client-reported aim point.
            Networkowner.NetworkattackDirection = Networkowner.aimedPositionClientside - Networkowner.transform.position;
            Networkowner.SetAnimationTrigger(AnimHashContainer.Instance.AttackHash);
            Networkowner.SetAnimationBool(AnimHashContainer.Instance.GuardHash, value: false);
        }
        // Runs on both server and clients, because the getter reads the backing field that
        // RpcSetGuardSweep keeps in step on clients.
        if (GuardSweepEnabled)
        {
            if (guardSweepAlphaDir == 1)
            {
                // The glow moves 0.1 per second toward 0.3 but turns around at 0.2. It therefore
                // rises from 0 to 0.2 in 2 seconds and falls back in 2 seconds, a 4-second cycle.
                guardSweepVisualAlpha = Mathf.MoveTowards(guardSweepVisualAlpha, 0.3f, 0.1f * Time.deltaTime);
                if ((double)guardSweepVisualAlpha >= 0.2)
                {
                    guardSweepAlphaDir = -1;
                }
            }
            else
            {
                guardSweepVisualAlpha = Mathf.MoveTowards(guardSweepVisualAlpha, 0f, 0.1f * Time.deltaTime);
                if (guardSweepVisualAlpha <= 0f)
                {
                    guardSweepAlphaDir = 1;
                }
            }
            if ((bool)shieldBody && guardSweepVisualAlpha > 0f)
            {
                shieldBody.weaponAddon.color = new Color(1f, 1f, 1f, guardSweepVisualAlpha);
            }
        }
        else if ((bool)shieldBody && guardSweepVisualAlpha > 0f)
        {
            // After the window closes, the glow fades out at the same rate instead of vanishing.
            guardSweepVisualAlpha = Mathf.MoveTowards(guardSweepVisualAlpha, 0f, 0.1f * Time.deltaTime);
            shieldBody.weaponAddon.color = new Color(1f, 1f, 1f, guardSweepVisualAlpha);
        }
    }

    protected override void OnInitialized(WeaponControllerSimple controller)
    {
        base.OnInitialized(controller);
        // Unsubscribes from the previous avatar first, so reinitialising never attaches
        // HandleGuard twice or leaves it on an old avatar.
        if ((bool)applied)
        {
            applied.unitAvatar.OnGuardSucceeded -= HandleGuard;
        }
        applied = controller;
        if ((bool)applied)
        {
            applied.unitAvatar.OnGuardSucceeded += HandleGuard;
        }
        if ((bool)controller && (bool)shieldBody && (bool)shieldBody.weaponStencilRenderer)
        {
            // Moves the shield's stencil renderer under the controller's subWeaponParent and
            // resets its local transform so it follows that anchor exactly.
            shieldBody.weaponStencilRenderer.transform.SetParent(controller.subWeaponParent);
            shieldBody.weaponStencilRenderer.transform.localEulerAngles = Vector3.zero;
            shieldBody.weaponStencilRenderer.transform.localScale = Vector3.one;
            shieldBody.weaponStencilRenderer.transform.localPosition = Vector3.zero;
        }
    }

    public override void EndAttackAnimation()
    {
        base.EndAttackAnimation();
        // Ending the attack animation frees the sweep lock for the next sweep.
        isSweepUsing = false;
    }

    public override void CancelWeaponAction()
    {
        // Clears every held input and the charging state, and stops an active guard, so no
        // hold-to-attack or guard re-raise survives the cancel.
        base.CancelWeaponAction();
        NetworkisCharging = false;
        isAttackButtonDown = false;
        isGuardButtonDown = false;
        if (isGuardAnimationTurnedOn)
        {
            Networkowner.StopGuard();
            NetworkisGuardAnimationTurnedOn = false;
        }
        isSweepUsing = false;
    }

    public override void AttackButtonDown(int dashAttack)
    {
        base.AttackButtonDown(dashAttack);
        // While the Guard bool is set, an attack press means a sweep. The method returns in every
        // case, so guarding never falls through to a normal attack.
        if (Networkowner.animator.GetBool(AnimHashContainer.Instance.GuardHash))
        {
            // A sweep may start when idle, or mid-swing if the input buffer currently accepts
            // "SWEEP".
            if ((Networkowner.currentWeaponSwing == -1 || Networkowner.allowedInputBufferName.Equals("SWEEP", StringComparison.OrdinalIgnoreCase)) && isSweepAvailable)
            {
                if (!isSweepUsing)
                {
                    int spentMp = 0;
                    bool flag;
                    // Dark cloud path. The cost is 4 reduced by SweepCostReduction percent: 50%
                    // gives 2, and 100% or more gives 0, which makes the sweep free.
                    if (Networkowner.unitAvatar.GetCustomStatUnsafe("DARKCLOUDSWEEP") > 0)
                    {
                        int num = 4;
                        int cost = (int)((float)num - (float)num * (Networkowner.unitAvatar.GetCustomStat(ECustomStat.SweepCostReduction) / 100f));
                        if (cost < 0)
                        {
                            cost = 0;
                        }
                        if (cost == 0)
                        {
                            flag = true;
                        }
                        else if ((bool)Networkowner.unitAvatar.Inventory)
                        {
                            ComboEffectBase comboEffect = Networkowner.unitAvatar.Inventory.FindComboEffect("DARKCLOUD");
                            if (comboEffect != null && comboEffect.isEnabled && comboEffect is ComboEffect_DarkCloud comboEffect_DarkCloud)
                            {
                                // After the balance check, each unit of cost is kept with
                                // DARKCLOUDKEEP percent chance. Random.Range(0, 100) returns
                                // 0..99, so a keep of 30 spends each unit 70% of the time, and 100
                                // or more spends none. spentMp stays 0 on this path.
                                flag = comboEffect_DarkCloud.darkCloud >= cost;
                                if (flag)
                                {
                                    int num2 = Networkowner.unitAvatar.GetCustomStatUnsafe("DARKCLOUDKEEP");
                                    for (int i = 0; i < cost; i++)
                                    {
                                        if (UnityEngine.Random.Range(0, 100) >= num2)
                                        {
                                            comboEffect_DarkCloud.NetworkdarkCloud = comboEffect_DarkCloud.darkCloud - 1;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                flag = false;
                            }
                        }
                        else
                        {
                            flag = false;
                        }
                    }
                    else
                    {
                        float num3 = (int)((float)sweepMpCost - (float)sweepMpCost * (Networkowner.unitAvatar.GetCustomStat(ECustomStat.SweepCostReduction) / 100f));
                        if (num3 < 0f)
                        {
                            num3 = 0f;
                        }
                        num3 -= num3 * ((float)Networkowner.unitAvatar.GetCustomStatUnsafe("SPECIALATTACKCOSTREDUCTION") / 100f);
                        if (num3 < 0f)
                        {
                            num3 = 0f;
                        }
                        int num4 = (int)num3;
                        // The price must be covered in full; a price of 0 always succeeds.
                        flag = Networkowner.unitAvatar.MP >= num4;
                        if (flag)
                        {
                            Networkowner.unitAvatar.UseMp(num4);
                            spentMp = num4;
                        }
                    }
                    if (flag)
                    {
                        isSweepUsing = true;
                        // Ends any guard buffs as the sweep begins.
                        Networkowner.unitAvatar.ForcedEndBuff(buffPrefab);
                        Networkowner.unitAvatar.ForcedEndBuff(perfectGuardBuffPrefab);
                        Networkowner.SetAnimationTrigger(AnimHashContainer.Instance.SweepHash);
                        Networkowner.SetMpConsumedAttackTriggerFromAnimationValue(spentMp);
                        // SweepNum choice: dark cloud gives 11 with DARKCLOUDLUCK percent chance,
                        // else 10. Shield throwing gives 4. An open guard-sweep window gives 2
                        // when fully charged, else 1. Otherwise full charge gives 3, guardSweep
                        // gives 5, and with neither no SweepNum is set.
                        if (Networkowner.unitAvatar.GetCustomStatUnsafe("DARKCLOUDSWEEP") > 0)
                        {
                            if (UnityEngine.Random.Range(0, 100) < Networkowner.unitAvatar.GetCustomStatUnsafe("DARKCLOUDLUCK"))
                            {
                                Networkowner.SetAnimationInt(AnimHashContainer.Instance.SweepNumHash, 11);
                            }
                            else
                            {
                                Networkowner.SetAnimationInt(AnimHashContainer.Instance.SweepNumHash, 10);
                            }
                        }
                        else if (shieldThrowing)
                        {
                            Networkowner.SetAnimationInt(AnimHashContainer.Instance.SweepNumHash, 4);
                            if (GuardSweepEnabled)
                            {
                                GuardSweepEnabled = false;
                            }
                        }
                        else if (GuardSweepEnabled)
                        {
                            if (chargedSweepTimer >= chargeTime)
                            {
                                Networkowner.SetAnimationInt(AnimHashContainer.Instance.SweepNumHash, 2);
                            }
                            else
                            {
                                Networkowner.SetAnimationInt(AnimHashContainer.Instance.SweepNumHash, 1);
                            }
                            GuardSweepEnabled = false;
                        }
                        else
                        {
                            if (chargedSweepTimer >= chargeTime)
                            {
                                Networkowner.SetAnimationInt(AnimHashContainer.Instance.SweepNumHash, 3);
                            }
                            else if (guardSweep)
                            {
                                Networkowner.SetAnimationInt(AnimHashContainer.Instance.SweepNumHash, 5);
                            }
                            if (GuardSweepEnabled)
                            {
                                GuardSweepEnabled = false;
                            }
                        }
                        // Each sweep uses up the charge, so the next sweep has to build it again.
                        chargedSweepTimer = 0f;
                        isCompleteCharging = false;
                    }
                    else if (base.connectionToClient == null)
                    {
                        if (Networkowner.unitAvatar.GetCustomStatUnsafe("DARKCLOUDSWEEP") > 0)
                        {
                            UIManager.Pool.Spawn<UI_DamageParticle>(Networkowner.transform.position + (Vector3)UnityEngine.Random.insideUnitCircle).SetDamage("Low Cloud!", Color.gray);
                        }
                        else
                        {
                            UIManager.Pool.Spawn<UI_DamageParticle>(Networkowner.transform.position + (Vector3)UnityEngine.Random.insideUnitCircle).SetDamage("Low MP!", Color.gray);
                        }
                    }
                    else if (Networkowner.unitAvatar.GetCustomStatUnsafe("DARKCLOUDSWEEP") > 0)
                    {
                        TargetDarkCloudWarning(base.connectionToClient);
                    }
                    else
                    {
                        TargetMpWarning(base.connectionToClient);
                    }
                }
                else
                {
                    UnityEngine.Debug.Log("Already Sweep Using. Ignore.");
                }
            }
            return;
        }
        // Guard is held but the Guard bool is off, for example when guard is unavailable, so the
        // attack press is ignored.
        if (isGuardButtonDown)
        {
            return;
        }
        isAttackButtonDown = true;
        // Clears Guard directly on the animator rather than through SetAnimationBool.
        Networkowner.animator.SetBool(AnimHashContainer.Instance.GuardHash, value: false);
        // A dash attack needs a positive dashAttack, an idle or ATTACK-buffered state, and at
        // least one available dash attack; otherwise the same gate leads to a plain attack.
        if (dashAttack > 0 && (Networkowner.currentWeaponSwing == -1 || Networkowner.allowedInputBufferName.Equals("ATTACK", StringComparison.OrdinalIgnoreCase)) && isDashAttackAvailable >= 1)
        {
            Networkowner.SetAnimationTrigger(AnimHashContainer.Instance.DashAttackHash);
        }
        else if (Networkowner.currentWeaponSwing == -1 || Networkowner.allowedInputBufferName.Equals("ATTACK", StringComparison.OrdinalIgnoreCase))
        {
            Networkowner.SetAnimationTrigger(AnimHashContainer.Instance.AttackHash);
        }
    }

    public override void AttackButtonUp()
    {
        // Releasing stops the LateUpdate auto-repeat. It does not cancel an attack already
        // triggered.
        isAttackButtonDown = false;
    }

    [TargetRpc]
    private void TargetMpWarning(NetworkConnectionToClient conn)
    {
        UIManager.Pool.Spawn<UI_DamageParticle>(Networkowner.transform.position + (Vector3)UnityEngine.Random.insideUnitCircle).SetDamage("Low MP!", Color.gray);
    }

    [TargetRpc]
    private void TargetDarkCloudWarning(NetworkConnectionToClient conn)
    {
        UIManager.Pool.Spawn<UI_DamageParticle>(Networkowner.transform.position + (Vector3)UnityEngine.Random.insideUnitCircle).SetDamage("Low Cloud!", Color.gray);
    }

    /// <summary>
    /// Guard is shown only when available, but charging starts whenever chargedSweep is on. The
    /// server timer still advances only while the Guard bool is set.
    /// </summary>
    public override void SubAttackButtonDown()
    {
        isGuardButtonDown = true;
        if (isGuardAvailable)
        {
            Networkowner.animator.SetBool(AnimHashContainer.Instance.GuardHash, value: true);
        }
        else
        {
            Networkowner.animator.SetBool(AnimHashContainer.Instance.GuardHash, value: false);
        }
        if (chargedSweep)
        {
            NetworkisCharging = true;
        }
    }

    public override void SubAttackButtonUp()
    {
        isGuardButtonDown = false;
        // Clears the charging SyncVar at once; chargedSweepTimer is reset by the next server
        // Update once Guard is false.
        Networkowner.animator.SetBool(AnimHashContainer.Instance.GuardHash, value: false);
        NetworkisCharging = false;
    }

    public override void ChangeWeaponFormOnServer(string formName)
    {
        base.ChangeWeaponFormOnServer(formName);
        // Only the exact name "Rapier" selects that form; any other name returns to the sword form
        // 0.
        if (formName == "Rapier")
        {
            Networkowner.animator.SetBool("Rapier", value: true);
            NetworkcurrentWeaponSprite = 1;
        }
        else
        {
            Networkowner.animator.SetBool("Rapier", value: false);
            NetworkcurrentWeaponSprite = 0;
        }
    }

    protected override void OnServerReceivedMessage(string message)
    {
        base.OnServerReceivedMessage(message);
        // StartGuard and StopGuard each act only when the flag shows a change is needed, so
        // repeated messages do not repeat the owner's guard calls.
        if (message.Equals("StartGuard"))
        {
            if (!isGuardAnimationTurnedOn)
            {
                Networkowner.StartGuard();
                NetworkisGuardAnimationTurnedOn = true;
            }
            return;
        }
        if (message.Equals("StopGuard") && isGuardAnimationTurnedOn)
        {
            Networkowner.StopGuard();
            NetworkisGuardAnimationTurnedOn = false;
        }
    }

    /// <summary>
    /// Runs for each successful guard on the subscribed avatar. Each call reopens the window when
    /// guardSweep is set, and a perfect guard also fills the charge at once.
    /// </summary>
    private void HandleGuard(DamageInstance obj, bool perfectGuard)
    {
        if (guardSweep)
        {
            GuardSweepEnabled = true;
            guardSweepTimer.SetTimer(0f);
        }
        if (perfectGuard)
        {
            Networkowner.unitAvatar.ApplyBuff(perfectGuardBuffPrefab, 1f, null, true);
            if (chargedSweep)
            {
                chargedSweepTimer = chargeTime;
            }
        }
        else
        {
            Networkowner.unitAvatar.ApplyBuff(buffPrefab, 1f, null, true);
        }
    }

    private void HookChargingState(bool oldValue, bool newValue)
    {
        // Runs through the SyncVar setter on the server and through the hook on clients. False
        // despawns the tracked effect, and true spawns one at the hilt and parents it there so it
        // moves with the weapon.
        if (!newValue)
        {
            if ((bool)currentChargingFx)
            {
                currentChargingFx.Despawn();
                currentChargingFx = null;
            }
            return;
        }
        currentChargingFx = SpriteFx.Pool.Spawn(chargeFxPrefab, mainWeaponBody.hiltArea.transform.position, null);
        currentChargingFx.SetParent(mainWeaponBody.hiltArea.transform);
    }

    [ClientRpc]
    private void RpcCreateCompleteChargeFx()
    {
        // A one-shot effect parented to the hilt. It is not tracked, so nothing here despawns it.
        SpriteFx.Pool.Spawn(chargeCompleteFxPrefab, mainWeaponBody.hiltArea.transform.position, null).SetParent(mainWeaponBody.hiltArea.transform);
    }

    [ClientRpc]
    private void RpcSetGuardSweep(bool value)
    {
        // Restarts the glow pulse from zero whenever a window opens.
        if (value)
        {
            guardSweepAlphaDir = 1;
            guardSweepVisualAlpha = 0f;
        }
        // Writes only the backing field, so clients avoid the setter's HUD changes and its
        // repeated RPC.
        _guardSweepEnabled = value;
    }

    private void HookCurrentWeaponSpriteForm(int oldValue, int newValue)
    {
    }

    public override int GetAdditionalSpecialAttackDamagePercent(int idx)
    {
        // Sweeps add DARKCLOUDDAMAGE percent only while DARKCLOUDSWEEP is active; idx plays no
        // part.
        if (Networkowner.unitAvatar.GetCustomStatUnsafe("DARKCLOUDSWEEP") > 0)
        {
            return Networkowner.unitAvatar.GetCustomStatUnsafe("DARKCLOUDDAMAGE");
        }
        return 0;
    }

    public override bool Weaved()
    {
        return true;
    }
}
