/*
 * A networked statue enemy. Once activated on the server, it hops on a timer while it can move.
 * When stomp attacks are enabled, it instead rises toward attackTargetHeight, hovers until
 * fallTimer elapses, then drops with heavier gravity. attackState carries the phase and is synced
 * to clients. The rigidbody's grounded callback ends the drop, invokes onEndAttack, spawns the
 * area attack and requests a camera shake. Client RPCs show the eye and a ground warning that
 * follows the statue. They also swap sprites and release fragments as HP falls or on death.
 */
using FMODUnity;
using Mirror;
using System;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;

public class Unit_LibraryLivingStatue : UnitAvatar
{
    [Header("Jump")]
    public Timer selfJumpTimer = new Timer(2.5f);
    public float selfJumpPower = 3;
    public StudioEventEmitter selfJumpLandingSound;

    /// <summary>
    /// Set only by Activate; until then Update never advances the jump timer.
    /// </summary>
    private bool isActivated;

    [Header("Attack")]
    public NewWeaponFireData fireData;
    [SyncVar]
    public int attackState;
    public float attackTargetHeight = 6f;
    /// <summary>
    /// Set through SetAttackState; when true, the next jump-timer tick starts a stomp instead of a
    /// hop.
    /// </summary>
    private bool canStompAttack;

    [Header("Sprite")]
    public GameObject eyeObject;
    public SpriteRenderer[] renderers = new SpriteRenderer[0];
    public Sprite[] spritesByHPState = new Sprite[0];
    public FragmentGroup[] fragmentsByHPState = new FragmentGroup[0];
    public FragmentGroup fragmentsOnDie = new FragmentGroup();
    public Sprite spriteOnDie;

    [Header("공격 경고")]
    UI_AOEWarning_MeleeAttackLine_Windmill currentWarning;

    public bool IsAttackMove
    {
        // True only during the rise phase while airborne.
        get { return attackState == 1 && TopdownRigidbody.IsGrounded == false; }
    }

    /// <summary>
    /// Length of the hover before the drop; its time also sets how long the warning in
    /// RpcCreateFlyingSmashAOE lasts.
    /// </summary>
    public Timer fallTimer = new Timer(1.5f);

    public event Action onEndAttack;

    protected override void Awake()
    {
        base.Awake();

        TopdownRigidbody.OnGroundedAuthority += HandleGrounded;
        OnDamagedClientside += Unit_LibraryLivingStatue_OnDamagedClientside;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        TopdownRigidbody.OnGroundedAuthority -= HandleGrounded;
        OnDamagedClientside -= Unit_LibraryLivingStatue_OnDamagedClientside;
    }

    protected override void Update()
    {
        base.Update();

        // Runs on every peer before the server check, so the client-side warning stays centred on
        // the statue.
        if (currentWarning)
        {
            currentWarning.transform.position = transform.position;
        }

        if (IsDead || !isServer)
            return;

        if (attackState == 1)
        {
            // Each frame closes a fraction of the remaining gap: at YPosition 0, target 6 and
            // deltaTime 0.02, the step is 6*0.02*4 = 0.48, so the height eases toward 6.
            var attakHeight = attackTargetHeight - TopdownRigidbody.YPosition;
            TopdownRigidbody.YPosition += attakHeight * Time.deltaTime * 4;

            fallTimer.AddTimer(Time.deltaTime);

            if (fallTimer.Check())
            {
                // Reset so the next stomp gets the full hover time again.
                fallTimer.SetTimer(0);

                // Starts the drop with velocity -3 and gravity scale 4; the landing then reaches
                // HandleGrounded with state 2.
                TopdownRigidbody.SetGravityVelocityAndScale(-3, 4);
                attackState = 2;
            }

            // The jump logic is skipped while hovering.
            return;
        }

        bool isJumpTimerReady = isActivated && CanMove;
        bool isFalling = TopdownRigidbody.IsPitFalling;

        // selfJumpTimer only advances while the statue is not pit-falling, is activated and can
        // move.
        if (isFalling == false && isJumpTimerReady && selfJumpTimer.Update(Time.deltaTime) == true)
        {
            if (canStompAttack)
            {
                // 강공격의 경우 경고 출현 딜레이 없이 위로 뛰어 올랐다가 내려 찝는다.
                attackState = 1;
                // Zero velocity and gravity leave the height lerp above in sole control of Y.
                TopdownRigidbody.SetGravityVelocityAndScale(0, 0);
                RpcCreateFlyingSmashAOE();
            }
            else if (IsInputReceived == true)
            {
                // An ordinary hop needs input; its landing gives the light shake.
                TopdownRigidbody.SetGravityVelocity(selfJumpPower);
            }
        }
    }

    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();

        // Restores gravity scale 1, so a cancel during the hover does not leave gravity at 0.
        if (attackState != 0)
        {
            attackState = 0;
            TopdownRigidbody.SetGravityScale(1);
        }
    }

    [ClientRpc]
    public void SetCanMoveThroughTileLayer(bool value)
    {
        TopdownRigidbody.canMoveThroughTileLayer = value;
    }

    protected override Vector3 MoveUpdate(Vector3 currentVelocity)
    {
        Vector3 addVelocity = new Vector3(0, 0);
        // Base movement is applied only while airborne and not dropping: the statue steers during
        // hops and the rise, falls straight during the drop, and keeps its current velocity on the
        // ground.
        if (TopdownRigidbody.IsGrounded == false && attackState != 2)
        {
            addVelocity = base.MoveUpdate(currentVelocity) - currentVelocity;
        }
        return currentVelocity + addVelocity;
    }

    public void Activate()
    {
        isActivated = true;
        RpcActivateEye();
    }

    public void SetAttackState(bool value)
    {
        canStompAttack = value;
    }

    [ClientRpc]
    public void RpcActivateEye()
    {
        eyeObject.SetActive(true);
    }

    [ClientRpc]
    void RpcCreateShake(bool attack)
    {
        if (attack == false)
        {
            GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, new Vector2(0, 0.3f), 0.25f);

            if (selfJumpLandingSound != null)
            {
                selfJumpLandingSound.Play();
            }
        }
        else
        {
            GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, new Vector2(0, 0.6f), 0.25f);
        }
    }

    void HandleGrounded()
    {
        // Landing from an ordinary hop.
        if (attackState == 0)
        {
            RpcCreateShake(false); // 착지 이펙트
        }
        else if(attackState == 2)
        {
            // Listeners run while attackState is still 2.
            if (onEndAttack != null)
            {
                onEndAttack();
            }

            attackState = 0;
            // A small upward velocity and scale 1 undo the drop's gravity scale of 4.
            TopdownRigidbody.SetGravityVelocityAndScale(1, 1);
            {
                int damage = RequestStandardDamage();
                NewWeaponFireData attackData = fireData;
                // The hit is centred on the landing point and uses the standard damage.
                attackData.CreateAttack(EDamageFromType.DirectAttack, damage,
                "BasicAttack", false, this, transform.position, transform.position, 0, null, null, 1, null, false, 0, 1f);
            }

            RpcCreateShake(true); // 착지 이펙트
        }
    }

    void Unit_LibraryLivingStatue_OnDamagedClientside(DamageData obj) // 클라이언트 측에서 맞았을 때
    {
        // Picks a damage band: with 4 sprites and HpRatio 0.6, floor(0.4*4) = 1; at full HP the
        // index is 0.
        int index = (int)math.floor((1 - HpRatio) * spritesByHPState.Length);
        foreach (var iter in renderers)
        {
            iter.sprite = spritesByHPState.SafeRandomAccess(index);
        }

        // Each fragment is reparented, shown and its slot nulled, so repeated hits in the same
        // band release it only once.
        for (int i = 0; i < fragmentsByHPState.SafeRandomAccess(index).fragments.Length; ++i)
        {
            if (fragmentsByHPState.SafeRandomAccess(index).fragments[i])
            {
                fragmentsByHPState.SafeRandomAccess(index).fragments[i].transform.SetParent(transform.parent);
                fragmentsByHPState.SafeRandomAccess(index).fragments[i].gameObject.SetActive(true);
                fragmentsByHPState.SafeRandomAccess(index).fragments[i] = null;
            }
        }
    }

    public override void Die(int hitLevel, DamageInstance diedFrom)
    {
        base.Die(hitLevel, diedFrom);

        // The death visuals play on clients.
        RpcActiveDieFragment(); // 클라측 추가 연출에 대해
    }

    [ClientRpc]
    public void RpcActiveDieFragment()
    {
        foreach (var iter in renderers)
        {
            iter.sprite = spriteOnDie;
        }

        for (int i = 0; i < fragmentsOnDie.fragments.Length; ++i)
        {
            if (fragmentsOnDie.fragments[i])
            {
                fragmentsOnDie.fragments[i].transform.SetParent(transform.parent);
                fragmentsOnDie.fragments[i].gameObject.SetActive(true);
                fragmentsOnDie.fragments[i] = null;
            }
        }

        // The eye is hidden on death.
        eyeObject.gameObject.SetActive(false);
    }

    [ClientRpc]
    public void RpcCreateFlyingSmashAOE()
    {
        // Shown when there is no CombatManager or it allows warnings for this unit; any earlier
        // warning is despawned first.
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            if (currentWarning)
            {
                currentWarning.Despawn();
                currentWarning = null;
            }

            // Sized by fireData's projectile size and lasting fallTimer.time, matching the hover
            // before the drop.
            currentWarning = AOEWarningFactory.CreateAoe_MeleeAttackLine_Windmill(transform.position, fireData.GetProjectileSize(0), 0, fallTimer.time, 0.5f, AOEWarningFactory.HostileWarningColor);
        }
    }

    [Serializable]
    public class FragmentGroup
    {
        public Unit_LibraryLivingStatue_Fragment[] fragments = new Unit_LibraryLivingStatue_Fragment[0];
    }
}
