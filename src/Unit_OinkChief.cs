/*
 * Drives a melee unit with two attacks, a basic swing and a spin dash, split between server and
 * clients through Mirror. BasicAttack and SpinAttack run on the server: they lock the synced
 * actionState, restrict movement and store attackAngle, then send an RPC. On every client the RPC
 * sets a trigger for the animation state machine and shows a warning line. Animation-event methods
 * then create and remove the hit projectile on the server and restore movement, keyed on
 * actionState. The synced spinAttackCollision flag drives the dash movement on the server and the
 * afterimage effects on all clients.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class Unit_OinkChief : UnitAvatar
{
    public enum EActionState
    {
        None,
        BasicAttack,
        SpinAttack
    }

    /// <summary>
    /// Only one attack runs at a time: both attack commands return early unless this is None, and
    /// every end or cancel path resets it to None.
    /// </summary>
    [SyncVar]
    public EActionState actionState;

    /// <summary>
    /// True from the start to the end of the spin swing; Update reads it each frame on server and
    /// clients alike.
    /// </summary>
    [SyncVar]
    public bool spinAttackCollision;

    [Header("BasicAttack")]
    public WeaponShoulder shoulder;
    public NewWeaponFireData basicAttackFireData;
    private ProjectileBase swing;
    private UI_AOEWarning_MeleeAttackLine attackWarningObject;

    [Header("Weapon Spin")]
    public NewWeaponFireData spinAttackFireData;
    public GameObject spinSwingFxPrefab;
    private SpriteFx spinSwingFxObject;
    public Transform spinSwingFxPosition;
    public float spinAttackMovementSpeed = 15f;
    private Vector3 spinAttackDirection;
    /// <summary>
    /// Cleared at the start of each spin and passed to CreateAttack with the spin projectile.
    /// </summary>
    private List<CombatBehaviour> spinAttackSharedTarget = new List<CombatBehaviour>();
    /// <summary>
    /// Update spawns one afterimage each time this timer reports its 0.02 interval while spinning.
    /// </summary>
    private Timer spinTrailFxTimer = new Timer(0.02f);

    /// <summary>
    /// Written on the server before each attack RPC, so the server's swing uses the same angle the
    /// clients' warning was drawn with. The cast to short drops any fractional part of the angle.
    /// </summary>
    [SyncVar]
    public short attackAngle;

    private Trigger basicAttackTrigger = new Trigger();
    private Trigger spinAttackTrigger = new Trigger();

    protected override void Update()
    {
        base.Update();

        // Turns the shoulder toward the look position every frame on every instance, even during
        // an attack.
        if (shoulder)
        {
            var angle = BratavexUtility.GetAngle(CurrentLookingPosition, transform.position);

            shoulder.transform.eulerAngles = new Vector3(0, 0, angle);
        }

        if (spinAttackCollision)
        {
            if (spinTrailFxTimer.Update(Time.deltaTime))
            {
                var _fx = SilhouetteFx.Pool.Spawn(transform.position);
                _fx.SetSprite(TopdownActor.bodyRenderer.sprite, Color.white, transform.localScale, .4f);
            }

            // Only the server moves the body. At speed 15 and a 0.02 s frame the step is 0.3 units
            // along the stored spin direction.
            if (isServer)
            {
                TopdownRigidbody.RequestMove((Vector2)(spinAttackMovementSpeed * Time.deltaTime * spinAttackDirection));
            }
        }
    }

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        var _output = base.SetAnimationTransition();

        _output.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() => { return IsAvailableMoveByInput; }), false));
        _output.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() => { return !IsAvailableMoveByInput; }), false));

        _output.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(() => { return basicAttackTrigger.IsTriggered(); }), false));
        _output.Add(new FSMTransitionMetadata("MOVE", "ATTACK", new FSMTransitionCriteria(() => { return basicAttackTrigger.IsTriggered(); }), false));
        // Both return paths from the attack states have an always-true criterion and, unlike the
        // entry transitions, pass true as the last argument.
        _output.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));

        _output.Add(new FSMTransitionMetadata("IDLE", "SPINATTACK", new FSMTransitionCriteria(() => { return spinAttackTrigger.IsTriggered(); }), false));
        _output.Add(new FSMTransitionMetadata("MOVE", "SPINATTACK", new FSMTransitionCriteria(() => { return spinAttackTrigger.IsTriggered(); }), false));
        _output.Add(new FSMTransitionMetadata("SPINATTACK", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));

        return _output;
    }

    /// <summary>
    /// This undoes the same movement limits that the current actionState applied. BasicAttack turns
    /// CanMove off, and SpinAttack raises the blockMoveByInput counter, which must be lowered
    /// exactly once.
    /// </summary>
    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();

        if (actionState == EActionState.BasicAttack)
        {
            CanMove = true;
            steeringSpeed = 1f;
        }
        else if (actionState == EActionState.SpinAttack)
        {
            blockMoveByInput--;
            steeringSpeed = 1f;
        }

        spinAttackCollision = false;
        actionState = EActionState.None;
    }
    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();

        // Clears both triggers so an attack still pending cannot move the state machine after a
        // cancel.
        basicAttackTrigger.SetValue(false);
        spinAttackTrigger.SetValue(false);

        if (swing)
        {
            swing.Despawn();
            swing = null;
        }

        if (spinSwingFxObject)
        {
            spinSwingFxObject.Despawn();
            spinSwingFxObject = null;
        }

        if (attackWarningObject)
        {
            attackWarningObject.Despawn();
            attackWarningObject = null;
        }
    }

    #region Command

    public void BasicAttack()
    {
        if (!isServer)
            return;

        if (actionState != EActionState.None)
            return;

        actionState = EActionState.BasicAttack;

        CanMove = false;
        steeringSpeed = 0;

        // This angle is measured from the swing point. The spin uses the body position instead.
        attackAngle = (short)BratavexUtility.GetAngle(CurrentLookingPosition, shoulder.swingPoint.position);

        RpcBasicAttack(attackAngle);
    }

    #endregion

    #region ClientRPC

    [ClientRpc]
    void RpcBasicAttack(short attackAngle)
    {
        // On each client, this trigger is what lets IDLE or MOVE go to ATTACK.
        basicAttackTrigger.SetValue(true);

        if (attackWarningObject)
        {
            attackWarningObject.Despawn();
            attackWarningObject = null;
        }

        // Height starts at the dash distance. The loop below then adds the projectile width and
        // half its length.
        Vector2 _warningSize = new Vector2(0, basicAttackFireData.CalculateAttackDashDistance()); // 초기 사이즈
        Vector2 _attackDir = BratavexUtility.GetVector2FromAngle(attackAngle);

        // The warning is drawn when there is no CombatManager, or when it allows warnings for this
        // unit.
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            var _attackAngle = BratavexUtility.GetAngleFromVector(_attackDir);
            var _projectileSize = basicAttackFireData.GetProjectileSize(_attackAngle);
            _warningSize.x += _projectileSize.x;
            _warningSize.y += _projectileSize.y * .5f;
            attackWarningObject = AOEWarningFactory.CreateAoe_MeleeAttackLine(shoulder.swingPoint.position, _warningSize, _attackAngle, .5f, .5f, AOEWarningFactory.HostileWarningColor);
        }
    }

    /// <summary>
    /// The warning is removed before the server check, so clients hide it too when the swing
    /// begins.
    /// </summary>
    public void BeginBasicAttackSwingAnimation()
    {
        if (attackWarningObject)
        {
            attackWarningObject.Despawn();
            attackWarningObject = null;
        }

        if (!isServer)
            return;

        if (swing)
        {
            swing.Despawn();
            swing = null;
        }

        Vector2 _attackDir = BratavexUtility.GetVector2FromAngle(attackAngle);
        Vector2 _diff = CurrentLookingPosition - (Vector2)shoulder.swingPoint.position;
        Vector3 _startPos = shoulder.swingPoint.position;
        // The end point follows the stored angle, not the current look point; only the distance
        // comes from it. A look point 5 units from the swing point gives an end point 5 units
        // along attackAngle.
        Vector3 _destPos = _startPos + ((Vector3)_attackDir * _diff.magnitude);

        basicAttackFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this
            , _startPos, _destPos, .3f, (idx, obj) => { swing = obj; });
    }

    public void EndBasicAttackSwingAnimation()
    {
        if (!isServer)
            return;

        if (swing)
        {
            swing.Despawn();
            swing = null;
        }
    }

    /// <summary>
    /// Server-only end of either attack. It mirrors CancelCurrentAction's state cleanup and also
    /// despawns any swing left over.
    /// </summary>
    public void EndAttackAnimation()
    {
        if (!isServer)
            return;

        if (actionState == EActionState.BasicAttack)
        {
            CanMove = true;
            steeringSpeed = 1f;
        }
        else if (actionState == EActionState.SpinAttack)
        {
            blockMoveByInput--;
            steeringSpeed = 1f;
        }

        spinAttackCollision = false;
        actionState = EActionState.None;

        if (swing)
        {
            swing.Despawn();
            swing = null;
        }
    }

    #endregion

    public void SpinAttack()
    {
        if (!isServer)
            return;

        if (actionState != EActionState.None)
            return;

        actionState = EActionState.SpinAttack;

        // This is a counter, not a flag. EndAttackAnimation or CancelCurrentAction must lower it
        // again, or input movement stays blocked.
        blockMoveByInput++;
        steeringSpeed = 0;

        attackAngle = (short)BratavexUtility.GetAngle(CurrentLookingPosition, transform.position);

        RpcSpinAttack(attackAngle);

    }

    [ClientRpc]
    private void RpcSpinAttack(short attackAngle)
    {
        spinAttackTrigger.SetValue(true);

        if (attackWarningObject)
        {
            attackWarningObject.Despawn();
            attackWarningObject = null;
        }

        // Example: at speed 15 the initial height is 3.75. With a projectile size of (2, 4), the
        // warning becomes 2 wide and 3.75 + 2 = 5.75 long.
        Vector2 _warningSize = new Vector2(0, spinAttackMovementSpeed * .25f); // 초기 사이즈
        Vector2 _attackDir = BratavexUtility.GetVector2FromAngle(attackAngle);

        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            var _attackAngle = BratavexUtility.GetAngleFromVector(_attackDir);
            var _projectileSize = spinAttackFireData.GetProjectileSize(_attackAngle);
            _warningSize.x += _projectileSize.x;
            _warningSize.y += _projectileSize.y * .5f;
            attackWarningObject = AOEWarningFactory.CreateAoe_MeleeAttackLine(transform.position, _warningSize, _attackAngle, 1, .5f, AOEWarningFactory.HostileWarningColor);
        }
    }

    public void BeginSpinAttackSwingAnimation()
    {
        if (attackWarningObject)
        {
            attackWarningObject.Despawn();
            attackWarningObject = null;
        }

        if (!isServer)
            return;

        // Old effects are cleared before the state check, so a call after a cancel still removes
        // them without starting a new swing.
        RpcDespawnSwingFx();

        if (actionState != EActionState.SpinAttack)
            return;

        if (swing)
        {
            swing.Despawn();
            swing = null;
        }

        spinAttackSharedTarget.Clear();
        // Stored for Update, which keeps moving the unit along this direction until
        // spinAttackCollision is cleared.
        spinAttackDirection = BratavexUtility.GetVector2FromAngle(attackAngle);
        Vector2 _diff = CurrentLookingPosition - (Vector2)transform.position;
        Vector3 _startPos = transform.position;
        Vector3 _endPos = _startPos + (spinAttackDirection * _diff.magnitude);

        spinAttackFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this
            , _startPos, _endPos, 0, (idx, obj) => { swing = obj; }, spinAttackSharedTarget);
        // This is set only after the projectile exists, so the dash and the afterimages start with
        // the hit.
        spinAttackCollision = true;

        RpcCreateSwingFx();
    }

    /// <summary>
    /// The dash and afterimages stop here. actionState stays SpinAttack until EndAttackAnimation or
    /// a cancel.
    /// </summary>
    public void EndSpinAttackSwingAnimation()
    {
        if (!isServer)
            return;

        RpcDespawnSwingFx();

        if (swing)
        {
            swing.Despawn();
            swing = null;
        }

        spinAttackCollision = false;
    }

    [ClientRpc]
    void RpcCreateSwingFx()
    {
        // When no prefab is set, no effect is spawned. The despawn RPC then finds nothing and does
        // nothing.
        if (spinSwingFxPrefab)
        {
            spinSwingFxObject = SpriteFx.Pool.Spawn(spinSwingFxPrefab, spinSwingFxPosition.position);
            // Parenting keeps the effect on the moving spin anchor during the dash.
            spinSwingFxObject.SetParent(spinSwingFxPosition);
        }
    }

    [ClientRpc]
    void RpcDespawnSwingFx()
    {
        if (spinSwingFxObject)
        {
            spinSwingFxObject.Despawn();
            spinSwingFxObject = null;
        }
    }
}
