/*
 * Runs a networked boss unit with four attack patterns: a chain of close-range swings, a radial
 * and fanned bullet sweep, an aimed rail gun shot, and a ring of rotating laser bullets.
 * Server-side entry methods store the target and call RpcSetAnimationTrigger, which sets a Trigger
 * on every client. The transitions built in SetAnimationTransition read those triggers to move the
 * animation state machine, and its keyframes call back into the Create, Begin and End methods.
 * Those callbacks return early when not on the server, so bullets and damage come only from the
 * server, while warnings, camera shakes and effects go out by ClientRpc. CancelCurrentAction
 * resets triggers, effects, bullets and windmill state so a pattern can be broken off partway
 * through.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;


/// <summary>
/// BABA MERCHANT OBJECT
/// 
/// </summary>

public class Unit_BabaMerchant : UnitAvatar
{
    #region Variable

    [Header("Baba Merchant")]
    public Hitbox hitbox;

    // Unlit Fx
    public Animator2D_Basic unlitFxAnimator;

    // Pattern : Current Target
    UnitAvatar curTarget;

    //Move Point
    [Header("Attack Point")]
    public WeaponShoulder shoulder;
    /// <summary>
    /// Swing attacks start at attackPoint; rail gun and windmill bullets and their warning lines
    /// start at railgunPoint.
    /// </summary>
    public Transform attackPoint;
    public Transform railgunPoint;

    // Attack
    public bool IsAttacking { get; private set; }
    /// <summary>
    /// Filled by the CreateAttack callback in CreateAttackMaguSwing so that CancelCurrentAction can
    /// despawn the latest swing projectile.
    /// </summary>
    ProjectileBase currentAttack;
    /// <summary>
    /// Used by Stamp, which passes a damage value of 0.
    /// </summary>
    public NewWeaponFireData stampFireData;

    // Pattern : Magu Swing
    [Header("Pattern : Magu Swing")]
    public NewWeaponFireData[] maguSwingFireData = new NewWeaponFireData[3];
    /// <summary>
    /// Set on clients by RpcSetAnimationTrigger and read by the MAGUSWING transition criteria.
    /// </summary>
    Trigger maguSwingTrigger = new Trigger();
    /// <summary>
    /// Chooses the entry in maguSwingFireData: 0 for the opening swing, 1 for the four middle
    /// swings, 2 for the last one.
    /// </summary>
    int curMaguSwingIndex;
    /// <summary>
    /// Raised by the BeginMaguSwingAnimation keyframe and lowered by EndMaguSwingAnimation;
    /// MaguSwingCoroutine polls it to know when each swing has started and finished.
    /// </summary>
    bool isMaguSwingAttacking;
    /// <summary>
    /// Set only by the "LastMaguSwing" RPC case, and needed for the MAGUSWING to MAGUSWING_LAST
    /// transition.
    /// </summary>
    bool isLastMaguSwing;
    Coroutine maguSwingCoroutine;

    // Pattern : Sweep
    [Header("Pattern : Sweep")]
    public GameObject sweepBulletPrefab;
    public GameObject sweepAfterBulletPrefab;
    public GameObject sweepAfterBulletLethalPrefab;
    /// <summary>
    /// Number of bullets in the full 360 degree ring from CreateSweepBullet.
    /// </summary>
    public int sweepBulletCount = 30;
    /// <summary>
    /// Bullet count in the 150 degree fan from CreateSweepAfterBullet; half of it, rounded down,
    /// sets how many lethal bullets are added.
    /// </summary>
    public int sweepAfterBulletCount = 15;
    Trigger sweepTrigger = new Trigger();

    // Pattern : RailGun
    [Header("Pattern : RailGun")]
    public GameObject railGunBulletPrefab;
    public Animator2D_Basic railgunFxAnimator;
    Trigger railGunTrigger = new Trigger();
    /// <summary>
    /// Assigned only in CreateRailGun, which runs only on the server.
    /// </summary>
    Bullet curRailGun;
    /// <summary>
    /// At most one warning line exists at a time; Update keeps it aimed while it stays spawned.
    /// </summary>
    UI_AOEWarning_RangeAttackLine railGunWarningInstance;

    // Pattern : RailGun Windmill
    [Header("Pattern : RailGun Windmill")]
    public GameObject windmillBulletPrefab;
    /// <summary>
    /// Passed to each windmill bullet's move module as its destroy time.
    /// </summary>
    public float windmillActiveTime = 3.0f;
    /// <summary>
    /// Number of laser spokes; the spokes are spaced 360 / windmillCount degrees apart.
    /// </summary>
    public int windmillCount = 8;
    /// <summary>
    /// While true, Update rotates every windmill direction each frame. Only the server writes it in
    /// CreateWindmillWarning and CancelCurrentAction; RpcEndWindmill also clears it on each client.
    /// </summary>
    [SyncVar]
    public bool windmillAcivate;
    /// <summary>
    /// Degrees per second, multiplied by windmillRotateDir, so the default 360 makes one full turn
    /// per second.
    /// </summary>
    public float windmillAngleSpeed = 360.0f;
    /// <summary>
    /// Either 1 or -1, picked at random by CreateWindmillWarning and reset to 1 by
    /// CancelCurrentAction.
    /// </summary>
    [SyncVar]
    public int windmillRotateDir = 1;
    Trigger windmillTrigger = new Trigger();
    /// <summary>
    /// The bullet, laser, warning and direction lists are parallel by index. Update only uses index
    /// i of the bullet and warning lists when their counts equal windmillDirList.Count.
    /// </summary>
    List<Bullet> windmillBulletList = new List<Bullet>();
    List<BulletMoveModule_Laser> windmillBulletLaserList = new List<BulletMoveModule_Laser>();
    List<UI_AOEWarning_RangeAttackLine> windmillWarningInstances = new List<UI_AOEWarning_RangeAttackLine>();
    List<float> windmillDirList = new List<float>();

    // Weapon
    [SyncVar]
    public bool weaponOn;
    #endregion

    #region Avatar
    /// <summary>
    /// Adds this unit's states on top of the base list: an idle, peaceful idle and move cycle, plus
    /// a begin, loop and end chain for each pattern. Each pattern leaves IDLE or MOVE when its
    /// Trigger fires. Every transition whose criteria always returns true has true as its last
    /// argument.
    /// </summary>
    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> ret = base.SetAnimationTransition();

        // [MoveCategory]
        {
            // Peaceful idle is reached only while the weapon is off and the unit is out of battle;
            // WeaponOn sets weaponOn, which keeps the unit out of this state.
            ret.Add(new FSMTransitionMetadata("IDLE", "PEACEFUL_IDLE", new FSMTransitionCriteria(() => {
                return !weaponOn && !IsInBattle;
            }), false));

            ret.Add(new FSMTransitionMetadata("PEACEFUL_IDLE", "BATTLEREADY", new FSMTransitionCriteria(() => {
                return IsInBattle;
            }), false));

            ret.Add(new FSMTransitionMetadata("BATTLEREADY", "IDLE", new FSMTransitionCriteria(() => {
                return true;
            }),true));

            ret.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() => {
                return IsAvailableMoveByInput;
            }), false));

            ret.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() => {
                return !IsAvailableMoveByInput;
            }), false));
        }

        // [Attackcategory]
        {
            // Magu Swing
            {
                ret.Add(new FSMTransitionMetadata("IDLE", "MAGUSWING_BEGIN", new FSMTransitionCriteria(() => {
                    return maguSwingTrigger.IsTriggered();
                }), false));

                ret.Add(new FSMTransitionMetadata("MOVE", "MAGUSWING_BEGIN", new FSMTransitionCriteria(() => {
                    return maguSwingTrigger.IsTriggered();
                }), false));

                ret.Add(new FSMTransitionMetadata("MAGUSWING_BEGIN", "MAGUSWING", new FSMTransitionCriteria(() => {
                    return true;
                }), true));

                // When the last swing is triggered, both this criteria and the MAGUSWING
                // self-transition below hold; this one is added to the list first.
                ret.Add(new FSMTransitionMetadata("MAGUSWING", "MAGUSWING_LAST", new FSMTransitionCriteria(() => {
                    return isLastMaguSwing && maguSwingTrigger.IsTriggered();
                }), false));

                ret.Add(new FSMTransitionMetadata("MAGUSWING", "MAGUSWING", new FSMTransitionCriteria(() => {
                    return maguSwingTrigger.IsTriggered();
                }), false));

                ret.Add(new FSMTransitionMetadata("MAGUSWING_LAST", "IDLE", new FSMTransitionCriteria(() => {
                    return true;
                }), true));
            }

            // Sweep
            {
                ret.Add(new FSMTransitionMetadata("IDLE", "SWEEP", new FSMTransitionCriteria(() => {
                    return sweepTrigger.IsTriggered();
                }), false));

                ret.Add(new FSMTransitionMetadata("MOVE", "SWEEP", new FSMTransitionCriteria(() => {
                    return sweepTrigger.IsTriggered();
                }), false));

                ret.Add(new FSMTransitionMetadata("SWEEP", "IDLE", new FSMTransitionCriteria(() => {
                    return true;
                }), true));
            }
            // RailGun
            {
                ret.Add(new FSMTransitionMetadata("IDLE", "RAILGUN_READY", new FSMTransitionCriteria(() => {
                    return railGunTrigger.IsTriggered();
                }), false));
                ret.Add(new FSMTransitionMetadata("MOVE", "RAILGUN_READY", new FSMTransitionCriteria(() => {
                    return railGunTrigger.IsTriggered();
                }), false));

                ret.Add(new FSMTransitionMetadata("RAILGUN_READY", "RAILGUN_FIRE_LOOP", new FSMTransitionCriteria(() => {
                    return true;
                }), true));

                // Ends when the rail gun bullet is gone or despawned. On an instance that is not
                // the server, curRailGun is never assigned, so this holds there as soon as it is
                // checked.
                ret.Add(new FSMTransitionMetadata("RAILGUN_FIRE_LOOP", "RAILGUN_FIRE_END", new FSMTransitionCriteria(() => {
                    return curRailGun == null || !curRailGun.IsSpawned;
                }), false));

                ret.Add(new FSMTransitionMetadata("RAILGUN_FIRE_END", "IDLE", new FSMTransitionCriteria(() => {
                    return true;
                }), true));
            }

            // RailGun Windmill
            {
                ret.Add(new FSMTransitionMetadata("IDLE", "WINDMILL_READY", new FSMTransitionCriteria(() => {
                    return windmillTrigger.IsTriggered();
                }), false));
                ret.Add(new FSMTransitionMetadata("MOVE", "WINDMILL_READY", new FSMTransitionCriteria(() => {
                    return windmillTrigger.IsTriggered();
                }), false));
                
                ret.Add(new FSMTransitionMetadata("WINDMILL_READY", "WINDMILL_FIRE_LOOP", new FSMTransitionCriteria(() => {
                    return true;
                }), true));

                ret.Add(new FSMTransitionMetadata("WINDMILL_FIRE_LOOP", "WINDMILL_FIRE_END", new FSMTransitionCriteria(() => {
                    // The loop ends only once Update on the server has found every windmill bullet
                    // dead and cleared the list. Clients end it when RpcEndWindmill clears the flag.
                    return isServer ? windmillBulletList.Count == 0 : !windmillAcivate;
                }), false));

                ret.Add(new FSMTransitionMetadata("WINDMILL_FIRE_END", "IDLE", new FSMTransitionCriteria(() => {
                    return true;
                }), true));
            }
        }



        return ret;
    }

    /// <summary>
    /// Builds a second transition set for the unlit effect animator. Its criteria read the body
    /// animator's current state name, so the effect layer follows the body: swing, sweep and
    /// windmill effects start when the body enters the matching state.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        List<FSMTransitionMetadata> metadata = new List<FSMTransitionMetadata>();
        // [MoveCategory]
        {
            // Falling states return the effect animator to IDLE from any state.
            metadata.Add(new FSMTransitionMetadata("ANY", "IDLE", new FSMTransitionCriteria(() => {
                return TopdownActor.animator.CurrentStateName == "FALL" || TopdownActor.animator.CurrentStateName == "DEADFALL";
            }), false));
        }

        // [Attack]
        {
            // Magu Swing
            {
                metadata.Add(new FSMTransitionMetadata("IDLE", "MAGUSWING_BEGIN", new FSMTransitionCriteria(() => {
                    return TopdownActor.animator.CurrentStateName == "MAGUSWING_BEGIN";
                }), false));

                // The effect stays in MAGUSWING_BEGIN through every middle swing and moves to
                // MAGUSWING_RECHARGE only once the body reaches MAGUSWING_LAST.
                metadata.Add(new FSMTransitionMetadata("MAGUSWING_BEGIN", "MAGUSWING_RECHARGE", new FSMTransitionCriteria(() => {
                    return TopdownActor.animator.CurrentStateName == "MAGUSWING_LAST";
                }), true));

                metadata.Add(new FSMTransitionMetadata("MAGUSWING_RECHARGE", "IDLE", new FSMTransitionCriteria(() => {
                    return true;
                }), true));
            }

            // Sweep
            {
                metadata.Add(new FSMTransitionMetadata("IDLE", "SWEEP", new FSMTransitionCriteria(() => {
                    return TopdownActor.animator.CurrentStateName == "SWEEP";
                }), false));

                metadata.Add(new FSMTransitionMetadata("SWEEP", "IDLE", new FSMTransitionCriteria(() => {
                    return true;
                }), true));
            }

            // RailGun Windmill
            {
                metadata.Add(new FSMTransitionMetadata("IDLE", "WINDMILL_READY", new FSMTransitionCriteria(() => {
                    return TopdownActor.animator.CurrentStateName == "WINDMILL_READY";
                }), false));

                metadata.Add(new FSMTransitionMetadata("WINDMILL_READY", "IDLE", new FSMTransitionCriteria(() => {
                    return true;
                }), true));

            }

            // This is the same list instance, not a copy.
            List<FSMTransitionMetadata> fxMetadata = metadata;
            unlitFxAnimator.SetTransition(fxMetadata);
        }
    }
    #endregion

    #region SyncVar & Rpc

    /// <summary>
    /// Runs on every client and turns a pattern name into its Trigger. "MaguSwing" and
    /// "LastMaguSwing" set the same Trigger and differ only in isLastMaguSwing. Any other name
    /// matches no case and does nothing.
    /// </summary>
    [ClientRpc]
    public void RpcSetAnimationTrigger(string name)
    {
        switch (name)
        {
            case "MaguSwing":
                {
                    isLastMaguSwing = false;
                    maguSwingTrigger.SetValue(true);
                }
                break;
            case "LastMaguSwing":
                {
                    isLastMaguSwing = true;
                    maguSwingTrigger.SetValue(true);
                }
                break;
            case "Sweep":
                {
                    sweepTrigger.SetValue(true);
                }
                break;
            case "RailGun":
                {
                    railGunTrigger.SetValue(true);
                }
                break;
            case "Windmill":
                {
                    windmillTrigger.SetValue(true);
                }
                break;
        }
    }

    /// <summary>
    /// Sent by BeginAttackAnimation (0), EndAttackAnimation (1), BeginMaguSwingAnimation and
    /// StartRailGunAim (0.75), and EndRailGunAim (0).
    /// </summary>
    [ClientRpc]
    public void RpcSetSteeringSpeed(float value)
    {
        steeringSpeed = value;
    }

    [ClientRpc]
    public void RpcSetCanMove(bool value)
    {
        CanMove = value;
    }
    #endregion
    /// <summary>
    /// Keeps the rail gun warning aimed, spins the windmill spokes, and on the server ends the
    /// windmill once every bullet is gone.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        // Draw Rail Gun Warning
        if (railGunWarningInstance != null)
        {
            // The warning runs from railgunPoint to the current look position each frame, so it
            // follows aiming changes; once it has been despawned elsewhere, the reference is
            // dropped.
            if (railGunWarningInstance.IsSpawned)
            {
                railGunWarningInstance.SetFromTo(railgunPoint.position, CurrentLookingPosition);
            }
            else
            {
                railGunWarningInstance = null;
            }
        }

        // Windmill
        if(windmillAcivate == true)
        {
            // Starts at the number of spokes and loses one for each dead bullet, so it reaches 0
            // only when every tracked bullet is dead. Before CreateWindmill has filled the bullet
            // list, the counts differ, nothing is subtracted, and the windmill keeps running.
            int disabledCount = windmillDirList.Count;

            // 이동
            for(int i = 0; i < windmillDirList.Count; i++)
            {
                // With the defaults (speed 360, direction -1, frame 0.016 s), a spoke angle drops
                // by about 5.76 degrees.
                windmillDirList[i] += windmillAngleSpeed * windmillRotateDir * Time.deltaTime;

                // 경고선 업데이트
                if (windmillWarningInstances.Count == windmillDirList.Count && windmillWarningInstances[i].IsSpawned)
                {
                    // The line keeps its own start point and is re-aimed 10 units along the
                    // rotated angle.
                    Vector3 from = windmillWarningInstances[i].transform.position;
                    windmillWarningInstances[i].SetFromTo(windmillWarningInstances[i].transform.position, from + BratavexUtility.GetVector3FromAngle(windmillDirList[i]) * 10);
                }

                // 총알 경로 업데이트
                if(isServer)
                {
                    // Only the server moves the lasers; clients see only the rotating warning
                    // lines.
                    if (windmillBulletList.Count == windmillDirList.Count && windmillBulletList[i] != null)
                    {
                        if (windmillBulletList[i].IsSpawned && !windmillBulletList[i].DestroyModule.IsDestroyed)
                        {
                            // Also applies when the bullet slot is null: such a slot is never
                            // subtracted, so a null entry keeps disabledCount above 0.
                            windmillBulletLaserList[i].SetLaserAngle(windmillDirList[i], false);
                        }
                        else
                        {
                            disabledCount--;
                        }
                    }
                }
            }

            // 모든 총알 꺼졌는지 확인
            if(isServer)
            {
                // EndWindmill sends RpcEndWindmill, which clears windmillAcivate and the direction
                // list. The bullet lists are then emptied, which meets the server's
                // WINDMILL_FIRE_LOOP end criteria.
                if (disabledCount == 0)
                {
                    EndWindmill();
                    windmillBulletList.Clear();
                    windmillBulletLaserList.Clear();
                }
            }
        }
    }

    #region Pattern Management
    /// <summary>
    /// Breaks off any pattern. It clears all four triggers so no queued attack starts, resets
    /// effects, releases the movement lock, despawns the swing projectile, rail gun bullet and
    /// warnings, stops the swing coroutine, and tears down windmill state.
    /// </summary>
    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();

        // WeaponOn changes nothing off the server, so this re-arms the weapon only there.
        if(weaponOn == false)
        {
            WeaponOn();
        }

        maguSwingTrigger.SetValue(false);
        sweepTrigger.SetValue(false);
        railGunTrigger.SetValue(false);
        windmillTrigger.SetValue(false);

        // Fx Management

        unlitFxAnimator.SetEntryState();
        // Off the server this sends nothing; clients hide the rail gun effect only when the
        // server's cancel reaches them.
        TurnOffRailgunReadyFx();

        // Clear RailGun Warning and Bullet
        if (IsAttacking)
        {
            EndAttackAnimation();
        }

        if (currentAttack != null)
        {
            currentAttack.Despawn();
            currentAttack = null;
        }

        isMaguSwingAttacking = false;
        // Stopping the coroutine here keeps it from sending further swing triggers after the
        // cancel.
        if (maguSwingCoroutine != null)
        {
            StopCoroutine(maguSwingCoroutine);
            maguSwingCoroutine = null;
        }

        // The reference is cleared even when the bullet had already despawned, which also
        // satisfies the RAILGUN_FIRE_LOOP end criteria.
        if (curRailGun != null && curRailGun.IsSpawned)
        {
            curRailGun.Despawn();
        }
        curRailGun = null;

        if (railGunWarningInstance != null)
        {
            railGunWarningInstance.Despawn();
            railGunWarningInstance = null;
        }

        // Windmill
        EndWindmill();

        // Null entries are skipped; only bullets still spawned are despawned before the lists are
        // emptied.
        foreach(Bullet bullet in windmillBulletList)
        {
            if(bullet != null && bullet.IsSpawned)
            {
                bullet.Despawn();
            }
        }
        windmillBulletList.Clear();
        windmillBulletLaserList.Clear();
        foreach (UI_AOEWarning_RangeAttackLine warning in windmillWarningInstances)
        {
            if (warning.IsSpawned)
            {
                warning.Despawn();
            }
        }
        windmillWarningInstances.Clear();
        windmillDirList.Clear();

        // windmillAcivate is a SyncVar, so it is set here only on the server and reaches clients
        // by sync.
        if (isServer)
        {
            windmillAcivate = false;
        }

        // Runs on every instance regardless of authority.
        windmillRotateDir = 1;
    }

    #region Weapon

    /// <summary>
    /// Only the server writes weaponOn; clients receive it through the SyncVar.
    /// </summary>
    public void WeaponOn()
    {
        if (!isServer)
            return;

        weaponOn = true;
    }

    #endregion

    #region == Common ==
    /// <summary>
    /// IsAttacking is set on whichever instance calls this, but the movement lock and zero steering
    /// are broadcast only from the server. EndAttackAnimation undoes both.
    /// </summary>
    public void BeginAttackAnimation()
    {
        IsAttacking = true;

        if (!isServer)
            return;

        RpcSetCanMove(false);
        RpcSetSteeringSpeed(0.0f);
    }

    /// <summary>
    /// Restores movement and full steering speed (1.0). CancelCurrentAction calls this when an
    /// attack was in progress.
    /// </summary>
    public void EndAttackAnimation()
    {
        IsAttacking = false;

        if (!isServer)
            return;

        RpcSetCanMove(true);
        RpcSetSteeringSpeed(1.0f);
    }
    #endregion


    // Pattern : Magu Swing

    #region Magu Swing
    public void MaguSwing(UnitAvatar target)
    {
        if (!isServer)
            return;

        // Setting
        curTarget = target;

        maguSwingCoroutine = StartCoroutine(MaguSwingCoroutine());
    }


    // Call Animation Keyframe : Close Attack
    List<CombatBehaviour> hit = new List<CombatBehaviour>();
    /// <summary>
    /// Called from an animation keyframe. It shakes cameras on clients and creates the stamp attack
    /// aimed straight up from the unit's own position.
    /// </summary>
    public void Stamp()
    {
        if (!isServer)
            return;

        RpcStampCameraEffect();
        stampFireData.CreateAttack(EDamageFromType.DirectAttack,0.0f,null,false, this, transform.position, transform.position + Vector3.up, 0.0f);
    }

    [ClientRpc]
    public void RpcStampCameraEffect()
    {
        // The shake is a small upward impact of 0.1 for 0.2, together with a weak radial
        // distortion at the unit.
        GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, Vector2.up * 0.1f, 0.2f, 1.0f);
        GameCamera.Instance.radialDistortion.Play(transform.position, RadialDistortion.Type.Weak);
    }


    // Call Animation Keyframe : Start of Attack Animation
    public void BeginMaguSwingAnimation()
    {
        if (!isServer)
            return;

        // Slows turning to 0.75 while a swing plays and tells MaguSwingCoroutine the swing has
        // started.
        RpcSetSteeringSpeed(0.75f);
        isMaguSwingAttacking = true;
    }

    // Call Animation Keyframe : End of Attack Animation
    public void EndMaguSwingAnimation()
    {
        if (!isServer)
            return;

        isMaguSwingAttacking = false;
    }

    // Call Animation Keyframe : On Attack
    public void CreateAttackMaguSwing()
    {
        if (!isServer)
            return;

        // curMaguSwingIndex is set by MaguSwingCoroutine before each trigger, so the keyframe
        // picks the fire data for the current stage. The callback stores the created projectile in
        // currentAttack.
        maguSwingFireData[Mathf.Clamp(curMaguSwingIndex, 0, maguSwingFireData.Length)].CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this, attackPoint.position, CurrentLookingPosition, 0.0f,
           (idx, obj) =>
           {
               currentAttack = obj;
           });
    }

    /// <summary>
    /// Drives the swing chain on the server. Each step sends a trigger, then waits for the
    /// keyframes to raise and lower isMaguSwingAttacking. If those keyframes never fire, the
    /// coroutine waits forever.
    /// </summary>
    private IEnumerator MaguSwingCoroutine()
    {
        curMaguSwingIndex = 0;
        isLastMaguSwing = false;
        RpcSetAnimationTrigger("MaguSwing");
        // Waits for the swing to start, then for it to finish, so the next trigger is never sent
        // while a swing is still playing.
        while (!isMaguSwingAttacking)
        {
            yield return null;
        }
        while (isMaguSwingAttacking)
        {
            yield return null;
        }

        yield return new WaitForSeconds(0.25f);

        int count = 0;
        curMaguSwingIndex = 1;
        // Four middle swings with a 0.25 s pause before the third. Trace: i=0 count 0 to 1, i=1
        // count 1 to 2, i=2 sees count 2, waits and resets to 1, i=3 count 2. That gives six
        // swings in all with the first and last.
        for (int i = 0; i < 4; i++)
        {
            if (count == 2)
            {
                yield return new WaitForSeconds(0.25f);
                count = 0;
            }
            count++;

            RpcSetAnimationTrigger("MaguSwing");

            while (!isMaguSwingAttacking)
            {
                yield return null;
            }
            while (isMaguSwingAttacking)
            {
                yield return null;
            }
        }

        curMaguSwingIndex = 2;
        // The coroutine ends here without waiting for the last swing, and maguSwingCoroutine keeps
        // its reference until a cancel clears it.
        RpcSetAnimationTrigger("LastMaguSwing");
    }
    #endregion

    // Pattern : Sweep

    #region Sweep
    public void Sweep(UnitAvatar target)
    {
        if (!isServer)
            return;

        // Setting
        curTarget = target;

        RpcSetAnimationTrigger("Sweep");
    }

    // Call Animation Keyframe : Emit Bullet
    public void CreateSweepBullet()
    {
        if (!isServer)
            return;

        RpcCreateSweepBulletCameraShake();

        // With 30 bullets, gap is 12 degrees. The whole ring is rotated by a random 0 to 12
        // degrees so the gaps differ on each cast.
        float gap = 360.0f / sweepBulletCount;
        float startAngle = UnityEngine.Random.Range(0.0f, gap);

        for (int i = 0; i < sweepBulletCount; i++)
        {
            Vector3 dir = BratavexUtility.GetVector3FromAngle(startAngle + gap * i);
            Vector3 spawnPos = transform.position + dir * 0.5f;
            Vector3 endPos = transform.position + dir * 10;

            // Each bullet starts 0.5 units out and is aimed at a point 10 units out along its
            // angle.
            Bullet.Pool.Spawn(sweepBulletPrefab, spawnPos, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage(), 25, 2.0f, this,
                GetHostileFactionLayers(EDamageFromType.DirectAttack), TopdownActor.CenterYPos, spawnPos, endPos);
        }
    }

    [ClientRpc]
    public void RpcCreateSweepBulletCameraShake()
    {
        GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, Vector2.up * 0.3f, 0.3f, 1.0f);
    }

    // Call Animation Keyframe : Emit Bullet 2
    public void CreateSweepAfterBullet()
    {
        if (!isServer)
            return;

        // Spreads the bullets evenly over 150 degrees centred on the target. With 15 bullets, gap
        // is 10 and startAngle is 70, so the angles run from target-70 to target+70, each with up
        // to 5 degrees of jitter. curTarget must have been set by an entry method.
        float gap = 150.0f / sweepAfterBulletCount;
        float startAngle = gap * (sweepAfterBulletCount - 1) * 0.5f;

        float dirAngle = BratavexUtility.GetAngle(curTarget.transform.position - transform.position);
        for (int i = 0; i < sweepAfterBulletCount; i++)
        {
            Vector3 dir = BratavexUtility.GetVector3FromAngle(dirAngle - startAngle + gap * i + UnityEngine.Random.Range(-5.0f, 5.0f));
            Vector3 spawnPos = transform.position + dir * 0.5f;
            Vector3 endPos = transform.position + dir * 10;

            Bullet.Pool.Spawn(sweepAfterBulletPrefab, spawnPos, false, EDamageFromType.None, "BasicAttack", RequestStandardDamage(), 25, 2.0f, this,
                GetHostileFactionLayers(EDamageFromType.None), TopdownActor.CenterYPos, spawnPos, endPos);
        }

        // With 15 bullets, lethalCount is 7 and gap2 is about 4.29, so the lethal group spans
        // about 25.7 degrees. Its centre is shifted by a random amount of up to about 62 degrees
        // either way, keeping it inside the 150 degree fan. With fewer than 2 after-bullets,
        // lethalCount is 0 and no lethal bullet spawns.
        int lethalCount = (int)(sweepAfterBulletCount * 0.5f);
        float gap2 = 30.0f / lethalCount;
        float startAngle2 = gap2 * (lethalCount - 1);
        float halfAngle2 = startAngle2 * 0.5f;
        float dirAngle2 = BratavexUtility.GetAngle(curTarget.transform.position - transform.position);
        float ranOffsetAngle = 150.0f - startAngle2;

        float randomizeRange = UnityEngine.Random.Range(-ranOffsetAngle * 0.5f, ranOffsetAngle * 0.5f);
        for (int i = 0; i < lethalCount; i++)
        {
            Vector3 dir = BratavexUtility.GetVector3FromAngle(dirAngle2 + randomizeRange - halfAngle2 + gap2 * i + UnityEngine.Random.Range(-5.0f, 5.0f));
            Vector3 spawnPos = transform.position + dir * 0.5f;
            Vector3 endPos = transform.position + dir * 10;

            Bullet.Pool.Spawn(sweepAfterBulletLethalPrefab, spawnPos, false, EDamageFromType.None, "BasicAttack", RequestStandardDamage(), 25, 2.0f, this,
                GetHostileFactionLayers(EDamageFromType.None), TopdownActor.CenterYPos, spawnPos, endPos);
        }
    }

    #endregion

    // Pattern : RailGun

    #region RailGun
    public void RailGun(UnitAvatar target)
    {
        if (!isServer)
            return;

        // Setting
        curTarget = target;

        // The animation triggered here calls StartRailGunAim, EndRailGunAim, TurnOnRailgunReadyFx
        // and CreateRailGun from its keyframes.
        RpcSetAnimationTrigger("RailGun");
    }

    // Call Animation Keyframe : Aim Rail Gun
    public void StartRailGunAim()
    {
        if (!isServer)
            return;

        RpcSetSteeringSpeed(0.75f);
        RpcCreateRailGunWarning();
    }

    [ClientRpc]
    public void RpcCreateRailGunWarning()
    {
        // Despawns any earlier line first, so repeated aims leave only one warning.
        if (railGunWarningInstance != null)
        {
            railGunWarningInstance.Despawn();
            railGunWarningInstance = null;
        }

        // Shows the warning when no CombatManager exists, or when it reports warnings visible for
        // this unit.
        if (CombatManager.Instance == null || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            railGunWarningInstance = AOEWarningFactory.CreateAoe_RangeAttackLine(railgunPoint.position, CurrentLookingPosition, AOEWarningFactory.HostileWarningColor, 0.75f);
        }
    }

    public void EndRailGunAim()
    {
        if (!isServer)
            return;

        // Locks turning just before firing, so the shot follows the last look direction the
        // warning showed.
        RpcSetSteeringSpeed(0.0f);
    }

    // Call Animation Keyframe : Fire Rail Gun
    public void CreateRailGun()
    {
        if (!isServer)
            return;

        Vector3 spawnPos = railgunPoint.position;
        // Fired from railgunPoint to the current look position. Keeping the result in curRailGun
        // lets the FSM wait for it and lets CancelCurrentAction despawn it.
        curRailGun = Bullet.Pool.Spawn(railGunBulletPrefab, spawnPos, false, EDamageFromType.None, "BasicAttack", RequestStandardDamage(), 100, 4.5f, this,
                GetHostileFactionLayers(EDamageFromType.None), 0.0f, (Vector2)spawnPos, CurrentLookingPosition);
    }

    // Call Animation Keyframe : Rail Gun Ready
    public void TurnOnRailgunReadyFx()
    {
        if (!isServer)
            return;

        RpcTurnOnRailGunReady();
    }

    [ClientRpc]
    public void RpcTurnOnRailGunReady()
    {
        // Enabling the object and resetting it to its entry state replays the ready effect from
        // the start on each shot.
        railgunFxAnimator.gameObject.SetActive(true);
        railgunFxAnimator.SetEntryState();
    }

    public void TurnOffRailgunReadyFx()
    {
        if (!isServer)
            return;

        RpcTurnOffRailGunReady();
    }

    [ClientRpc]
    public void RpcTurnOffRailGunReady()
    {
        railgunFxAnimator.gameObject.SetActive(false);
    }
    #endregion

    // Pattern : Windmill

    #region Windmill
    public void Windmill(UnitAvatar target)
    {
        if (!isServer)
            return;

        // Setting
        curTarget = target;

        RpcSetAnimationTrigger("Windmill");
    }

    public void EndWindmill()
    {
        if (!isServer)
            return;

        RpcEndWindmill();
    }

    [ClientRpc]
    public void RpcEndWindmill()
    {
        // Clears the local direction list and warning lines on every client, and on the server
        // when it also runs as a client. The bullet lists are cleared by Update or
        // CancelCurrentAction.
        windmillAcivate = false;
        windmillDirList.Clear();
        foreach(UI_AOEWarning_RangeAttackLine warning in windmillWarningInstances)
        {
            warning.Despawn();
        }
        windmillWarningInstances.Clear();
    }

    public void CreateWindmillWarning()
    {
        if (!isServer)
            return;

        // Activation comes first; until CreateWindmill spawns bullets, Update rotates only the
        // warning lines.
        windmillAcivate = true;
        windmillRotateDir = UnityEngine.Random.Range(0, 2) == 0 ? 1 : -1;

        // With 8 spokes, rotateGap is 45. Every spoke is offset by one random 0 to 45 degree
        // start, then jittered by up to 13.5 degrees (0.3 of the gap) either way.
        float rotateGap = 360.0f / windmillCount;
        float randomOffsetStart = UnityEngine.Random.Range(0.0f, rotateGap);

        

        for (int i = 0; i < windmillCount; i++)
        {
            float angle = randomOffsetStart + rotateGap * i;

            // Each angle is sent as its own RPC, and the order of sending is the index order
            // shared by the parallel lists.
            RpcSetWindmilDir(angle + UnityEngine.Random.Range(rotateGap * -0.3f, rotateGap * 0.3f));
        }

        RpcCreateWindmillWarning();
    }

    [ClientRpc]
    public void RpcSetWindmilDir(float angle)
    {
        windmillDirList.Add(angle);
    }

    [ClientRpc]
    public void RpcCreateWindmillWarning()
    {
        float gap = 360.0f / windmillCount;
        float randomOffsetStart = UnityEngine.Random.Range(0.0f, gap);

        // Check Visible
        if (CombatManager.Instance == null || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            // The warnings are drawn from whatever windmillDirList holds on this instance, so they
            // must come after the RpcSetWindmilDir calls.
            for (int i = 0; i < windmillDirList.Count; i++)
            {
                Vector3 dir = BratavexUtility.GetVector3FromAngle(windmillDirList[i]);
                Vector3 spawnPos = railgunPoint.position;
                Vector3 endPos = railgunPoint.position + dir * 10;

                windmillWarningInstances.Add(AOEWarningFactory.CreateAoe_RangeAttackLine(spawnPos, endPos, AOEWarningFactory.HostileWarningColor, 0.75f));
            }
        }
    }

    public void CreateWindmill()
    {
        if (!isServer)
            return;

        // The spokes come from this instance's windmillDirList, which only RpcSetWindmilDir fills.
        // One bullet is spawned per angle at the matching index.
        for (int i = 0; i < windmillDirList.Count; i++)
        {
            Vector3 dir = BratavexUtility.GetVector3FromAngle(windmillDirList[i]);
            Vector3 spawnPos = railgunPoint.position;
            Vector3 endPos = railgunPoint.position + dir * 10;

            Bullet windmillBullet = Bullet.Pool.Spawn(windmillBulletPrefab, spawnPos, false, EDamageFromType.None, "BasicAttack", RequestStandardDamage(), 25, 3.0f, this,
                GetHostileFactionLayers(EDamageFromType.None), 0.0f, spawnPos, endPos);
            // The bullets expire after windmillActiveTime; Update then counts them as dead and
            // ends the windmill.
            windmillBullet.MoveModule.SetDestroyTime(windmillActiveTime);

            // The bullet and its laser move module are added together so they stay at the same
            // index as their direction.
            windmillBulletList.Add(windmillBullet);
            windmillBulletLaserList.Add(windmillBullet.MoveModule as BulletMoveModule_Laser);
        }
    }
    #endregion

    public void EndBusiness()
    {

    }
    #endregion
}
