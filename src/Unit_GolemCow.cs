/*
 * Runs a charging melee unit whose second, unlit animator copies the main animator's state. On the
 * server, ChargeAttack raises IsAttacking and sends clients the ATTACK trigger and a line warning.
 * StartCharge then sets the synced isCharging flag, fixes the direction, freezes steering and
 * spawns the charged projectile. Update moves the unit while it charges. A wall hit after a short
 * minimum time ends the charge with camera effects and a scattered volley of building bullets,
 * while the end timer ends it quietly. CancelCurrentAction and EndAttackAnimation clear this state
 * and restore steering.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using Random = UnityEngine.Random;

public class Unit_GolemCow : UnitAvatar
{
    [Header("Golem Cow")] public Hitbox hitbox;

    public Animator2D_Basic unlitAnimator;

    public bool IsAttacking { get; private set; }

    public List<Unit_LibraryLivingStatue_Fragment> breakFxFragments = new List<Unit_LibraryLivingStatue_Fragment>();

    /// <summary>
    /// The array is split into equal angle sectors, so its length sets how finely the charge
    /// direction picks an effect.
    /// </summary>
    public GameObject[] chargingFxByDirection = new GameObject[0];

    private Timer chargingFxTimer = new Timer(0.2f);

    protected override void Start()
    {
        base.Start();
        // A state change fires only when the main animator is in that state and the unlit one is
        // not, so the unlit animator follows the main one without re-entering its current state.
        unlitAnimator.SetTransition(new List<FSMTransitionMetadata>()
        {
            new FSMTransitionMetadata("ANY", "IDLE",
                () => CheckUnlitAnimatorCriteria("IDLE"), false),
            new FSMTransitionMetadata("ANY", "ATTACK",
                () => CheckUnlitAnimatorCriteria("ATTACK"), false),
            new FSMTransitionMetadata("ANY", "CHARGE",
                () => CheckUnlitAnimatorCriteria("CHARGE"), false),
            new FSMTransitionMetadata("ANY", "AIRBORNE",
                () => CheckUnlitAnimatorCriteria("AIRBORNE"), false),
            new FSMTransitionMetadata("ANY", "FALL",
                () => CheckUnlitAnimatorCriteria("FALL"), false),
            new FSMTransitionMetadata("ANY", "MOVE",
                () => CheckUnlitAnimatorCriteria("MOVE"), false),
        });
    }

    protected override void Update()
    {
        base.Update();

        // Keeps the warning line turned toward the look position, and drops the reference once the
        // warning has despawned.
        if (attackWarningObject)
        {
            if (!attackWarningObject.IsSpawned)
            {
                attackWarningObject = null;
            }
            else
            {
                float angle = BratavexUtility.GetAngleFromVector((CurrentLookingPosition - (Vector2)transform.position).normalized);
                attackWarningObject.SetAngle(angle);
            }
        }

        // Effects spawn on every peer while isCharging holds, but the timers, wall checks and
        // movement below run on the server only.
        if (isCharging)
        {
            if (chargingFxTimer.Update(Time.deltaTime))
            {
                if (chargingFxByDirection.Length > 0)
                {
                    // Adding half a sector centres each sector on its direction. With 8 entries a
                    // sector is 45 degrees: 350 becomes 372.5, floors to 8, which is past the end,
                    // and wraps to 0; -10 becomes 12.5, which is also sector 0.
                    float dirOffset = 360f / chargingFxByDirection.Length;
                    float dir = BratavexUtility.GetAngleFromVector(chargeDir) + dirOffset * 0.5f;
                    if (dir < 0f)
                    {
                        dir += 360f;
                    }

                    int idx = Mathf.FloorToInt(dir / dirOffset);
                    if (idx >= chargingFxByDirection.Length)
                    {
                        idx = 0;
                    }

                    SpriteFx.Pool.Spawn(chargingFxByDirection[idx], transform.position);
                }
            }

            if (!isServer)
            {
                return;
            }

            // Walls are ignored until chargeMinTimer passes, so a charge begun against a wall
            // still moves briefly; until then the timer is only advanced.
            if (chargeMinTimer.Check())
            {
                if (TopdownRigidbody.collisions.left ||
                    TopdownRigidbody.collisions.right ||
                    TopdownRigidbody.collisions.below ||
                    TopdownRigidbody.collisions.above)
                {
                    if (isServer)
                    {
                        RpcChargeEndCameraEffect();
                    }

                    isCharging = false;
                    EndAttackAnimation();

                    if (currentChargedAttack)
                    {
                        currentChargedAttack.Despawn();
                        currentChargedAttack = null;
                    }

                    StartCoroutine(CreateBuildingBullet());
                }

                // chargeEndTimer only advances after the minimum time has passed, so its length
                // counts on top of it. Reaching it ends the charge without crash effects or
                // bullets.
                if (isCharging)
                {
                    if (chargeEndTimer.Update(Time.deltaTime))
                    {
                        isCharging = false;
                        if (currentChargedAttack)
                        {
                            currentChargedAttack.Despawn();
                            currentChargedAttack = null;
                        }

                        EndAttackAnimation();
                    }
                }
            }

            else
            {
                chargeMinTimer.AddTimer(Time.deltaTime);
            }

            if (transformAuthority)
            {
                if (isCharging)
                {
                    TopdownRigidbody.RequestMove(chargingMoveSpeed * Time.deltaTime * chargeDir);
                }
            }
        }
    }

    //건물 총알 생성
    private IEnumerator CreateBuildingBullet()
    {
        // Integer Random.Range excludes its maximum, so this adds -1 or 0: the default of 4 gives
        // 3 or 4 bullets.
        int type = buildingBulletCount + UnityEngine.Random.Range(-1, 1);

        List<int> indexs = new List<int>();
        for (int i = 0; i < type; i++)
        {
            indexs.Add(i);
        }

        while (indexs.Count > 0)
        {
            int idx = ArrayExtensions.GetRandom(indexs);
            // The index sets the scatter. The unit-circle point is scaled by a value between idx
            // and idx+1, so index 0 lands within 1 unit of AimedPosition and index 3 within 4.
            // Each bullet deals half the standard damage.
            Vector2 pos = AimedPosition + Random.insideUnitCircle * Random.Range(idx * 1.0f, idx * 1.0f + 1.0f);
            CreateBuildingBullet(RequestStandardDamage() * 0.5f, this, transform.position, pos);
            indexs.Remove(idx);
            yield return new WaitForSeconds(Random.Range(0.1f, 0.2f));
        }
    }

    [Header("Building Bullet")]
    public int buildingBulletCount = 4;

    public NewWeaponFireData buildingBulletPrefab;

    /// <summary>
    /// Spawns one building bullet on the server and shows an elliptical hit warning along its path
    /// on clients.
    /// </summary>
    public void CreateBuildingBullet(float damage, UnitAvatar owner, Vector3 motionFrom, Vector3 motionTo)
    {
        buildingBulletPrefab.CreateAttack(
            EDamageFromType.DirectAttack, damage, "BasicAttack", false,
            owner,
            motionFrom, motionTo,
            20f, null);
        RpcHitWarning(motionFrom, motionTo);
    }

    [ClientRpc]
    private void RpcHitWarning(Vector3 motionFrom, Vector3 motionTo)
    {
        AOEWarningFactory.CreateAoe_Ellipse(motionFrom, motionTo, AOEWarningFactory.HostileWarningColor, 1.5f, 1.0f);
    }


    /// <summary>
    /// Crash feedback when a charge hits a wall: a sound, a camera shake along chargeDir and a
    /// radial distortion at the unit.
    /// </summary>
    [ClientRpc]
    public void RpcChargeEndCameraEffect()
    {
        crashSoundEvent.Play();
        GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, chargeDir, 0.2f, 1.0f);
        GameCamera.Instance.radialDistortion.Play(transform.position, RadialDistortion.Type.Minimal);
    }


    [Header("Charge")]
    public NewWeaponFireData chargedFireData;

    public StudioEventEmitter crashSoundEvent;

    private bool CheckUnlitAnimatorCriteria(string state)
    {
        if (GetCurUlitAniState() != state)
        {
            if (GetCurAniState() == state)
            {
                return true;
            }
        }

        return false;
    }

    private string GetCurUlitAniState()
    {
        return unlitAnimator.CurrentStateName;
    }

    private string GetCurAniState()
    {
        return TopdownActor.animator.CurrentStateName;
    }

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> metas = base.SetAnimationTransition();
        metas.Add(new FSMTransitionMetadata("IDLE", "MOVE", () => IsAvailableMoveByInput, false));
        metas.Add(new FSMTransitionMetadata("MOVE", "IDLE", () => !IsAvailableMoveByInput, false));
        // IDLE and MOVE enter ATTACK when the trigger from RpcSetChargeAttackAnimation fires.
        // ATTACK goes to CHARGE once the synced isCharging turns true, and CHARGE returns to IDLE
        // when it clears.
        metas.Add(new FSMTransitionMetadata("IDLE", "ATTACK", () => chargeAttackTrigger.IsTriggered(), false));
        metas.Add(new FSMTransitionMetadata("MOVE", "ATTACK", () => chargeAttackTrigger.IsTriggered(), false));
        metas.Add(new FSMTransitionMetadata("ATTACK", "CHARGE", () => isCharging, true));
        metas.Add(new FSMTransitionMetadata("CHARGE", "IDLE", () => !isCharging, false));
        return metas;
    }

    [ClientRpc]
    public void RpcSetChargeAttackAnimation()
    {
        chargeAttackTrigger.SetValue(true);
    }

    protected override void DieClientside()
    {
        base.DieClientside();
        // Hides the unlit layer, then re-parents each break fragment to the unit's parent before
        // enabling it, so the fragments stop being children of the dying unit.
        unlitAnimator.gameObject.SetActive(false);
        if (breakFxFragments.Count > 0)
        {
            foreach (var item in breakFxFragments)
            {
                item.transform.SetParent(transform.parent);
                item.gameObject.SetActive(true);
            }
        }
    }

    //-------------------Charge---------------
    [SyncVar]
    public bool isCharging;

    /// <summary>
    /// Set only on the server in StartCharge; used for the move, the effect sector and the camera
    /// shake.
    /// </summary>
    private Vector2 chargeDir = Vector2.zero;

    private Trigger chargeAttackTrigger = new Trigger();

    private Timer chargeMinTimer = new Timer(0.5f, false, false);
    private Timer chargeEndTimer = new Timer(1.25f);

    public float chargingMoveSpeed = 10f;

    private ProjectileBase currentChargedAttack;

    private UI_AOEWarning_MeleeAttackLine attackWarningObject;

    [ClientRpc]
    public void RpcSetSteeringSpeed(float value)
    {
        steeringSpeed = value;
    }

    /// <summary>
    /// Each peer clears its own warning, projectile and animation trigger; only the server resets
    /// isCharging and broadcasts steering back to 1.
    /// </summary>
    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();
        EndAttackAnimation();

        if (isServer)
        {
            isCharging = false;
        }

        chargeAttackTrigger.SetValue(false);

        if (attackWarningObject)
        {
            attackWarningObject.Despawn();
            attackWarningObject = null;
        }

        if (currentChargedAttack)
        {
            currentChargedAttack.Despawn();
            currentChargedAttack = null;
        }

        if (isServer)
        {
            RpcSetSteeringSpeed(1f);
        }
    }

    public void BeginAttackAnimation()
    {
        if (!isServer)
        {
            return;
        }

        IsAttacking = true;
    }

    /// <summary>
    /// Does nothing unless an attack is active, so repeated calls send the steering reset only
    /// once.
    /// </summary>
    public void EndAttackAnimation()
    {
        if (!isServer)
        {
            return;
        }

        if (!IsAttacking)
        {
            return;
        }

        IsAttacking = false;
        RpcSetSteeringSpeed(1f);
    }

    /// <summary>
    /// Ignored while an attack is already active, so overlapping calls cannot restart the warning
    /// or the animation.
    /// </summary>
    public void ChargeAttack()
    {
        if (!isServer)
        {
            return;
        }

        if (IsAttacking)
        {
            return;
        }

        IsAttacking = true;
        RpcSetChargeAttackAnimation();
        RpcCreateChargeAttackWarning();
    }

    public void SteeringStop()
    {
        if (!isServer)
        {
            return;
        }

        RpcSetSteeringSpeed(0f);
    }

    /// <summary>
    /// Locks chargeDir to the current look position, resets both timers, stops steering and spawns
    /// the charged projectile. The callback keeps a reference to the projectile so that every way
    /// of ending the charge can despawn it.
    /// </summary>
    public void StartCharge()
    {
        if (!isServer)
        {
            return;
        }

        isCharging = true;

        chargeDir = (CurrentLookingPosition - (Vector2)transform.position).normalized;

        chargeMinTimer.SetTimer(0f);
        chargeEndTimer.SetTimer(0f);

        RpcSetSteeringSpeed(0f);
        chargedFireData.CreateAttack(
            EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false,
            this,
            transform.position, CurrentLookingPosition, 0f,
            (idx, obj) => { currentChargedAttack = obj; });
    }

    /// <summary>
    /// Shown only when there is no CombatManager or it allows warnings for this unit. The width
    /// follows the charged projectile's size at the look angle, and the length is fixed at 8.
    /// </summary>
    [ClientRpc]
    public void RpcCreateChargeAttackWarning()
    {
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            float angle = BratavexUtility.GetAngleFromVector((CurrentLookingPosition - (Vector2)transform.position).normalized);
            Vector2 size = new Vector2(chargedFireData.GetProjectileSize(angle).x, 8f);
            attackWarningObject = AOEWarningFactory.CreateAoe_MeleeAttackLine(transform.position,
                size, angle, 0.75f, 0.5f, AOEWarningFactory.HostileWarningColor);
        }
    }
}
