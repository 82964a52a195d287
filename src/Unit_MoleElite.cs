/*
 * Drives an elite enemy with three server-started attacks: a melee swing that also throws
 * dynamite, a missile call, and a robot bomb. Each starter method runs only on the server, sets
 * IsAttacking so no second attack can begin, raises the move block, and sends a ClientRpc that
 * sets a Trigger. The animation state machine reads these triggers to enter ATTACK, CALL or BOMB.
 * Animator events then do the work: the fire events create and remove the swing hitbox,
 * DropMissileAnimation and CreateRobotBomb spawn projectiles, and EndAttackAnimation releases the
 * lock. Clients create warning markers and Update drops them once they despawn.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class Unit_MoleElite : UnitAvatar
{
    [Header("Mole Elite")]
    public WeaponShoulder shoulder;
    public Transform attackPoint;
    /// <summary>
    /// Swing projectile handed back by CreateAttack's callback, kept so EndFireAnimation or a
    /// cancel can destroy it before it expires.
    /// </summary>
    ProjectileBase currentSwing;
    /// <summary>
    /// Client-side warning for the pending swing; Update sets it to null once it has despawned on
    /// its own.
    /// </summary>
    UI_AOEWarning_MeleeAttackLine attackWarningObject;

    [Header("Swing Attack")]
    public NewWeaponFireData swingFireData;
    /// <summary>
    /// Passed to the swing's CreateAttack and cleared just before, so it starts empty for every
    /// swing.
    /// </summary>
    List<CombatBehaviour> hit = new();
    /// <summary>
    /// Swing direction scaled by the dash distance; set in SwingAttack and read later by
    /// BeginFireAnimation, so the swing keeps the aim taken when it was ordered.
    /// </summary>
    Vector3 attackDir = Vector3.zero;
    /// <summary>
    /// One entry per missile warning; Update drops the ones that despawned and Die despawns the
    /// rest.
    /// </summary>
    List<UI_AOEWarning> missileWarningObject = new List<UI_AOEWarning>();

    public NewWeaponFireData dynamiteFireData;
    public float swingWarningTime = 0.5f;

    public int dynamiteCount = 3;
    public float dynamaiteDamageRatio = 1f;
    public float dynamiteThrowDistance = 3;
    public float dynamiteThrowRadius = 4;

    Trigger swingAttackTrigger = new Trigger();

    public bool IsAttacking { get; private set; } = false;

    public float GetAttackSpeed()
    {
        // Only the leader gets bonus attack speed, read as a percentage: a bonus of 25 gives (100
        // + 25) / 100 = 1.25, while any other unit returns 1.
        if (NetworkLeader)
            return (100f + GetBonusAttackSpeed()) / 100f;
        return 1f;
    }

    protected override void Update()
    {
        base.Update();
        if (attackWarningObject && !attackWarningObject.IsSpawned)
            attackWarningObject = null;

        for (int i = 0; i < missileWarningObject.Count; i++)
        {
            // RemoveAt(i--) steps the index back so the element that shifts into slot i is checked
            // as well.
            if (!missileWarningObject[i].IsSpawned)
                missileWarningObject.RemoveAt(i--);
        }

        if (shoulder)
        {
            // Turns the shoulder about the z axis each frame so it faces the looking position.
            var angle = BratavexUtility.GetAngle(CurrentLookingPosition, transform.position);
            shoulder.transform.eulerAngles = new Vector3(0, 0, angle);
        }
    }

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        var transitions = base.SetAnimationTransition();

        //move
        transitions.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() => { return IsAvailableMoveByInput; }), false));
        transitions.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() => { return !IsAvailableMoveByInput; }), false));

        // Each attack state is entered from IDLE or MOVE only after the matching ClientRpc has set
        // its trigger; the way back to IDLE has an always-true criteria.
        transitions.Add(new FSMTransitionMetadata("MOVE", "ATTACK", new FSMTransitionCriteria(() => { return swingAttackTrigger.IsTriggered(); }), false));
        transitions.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(() => { return swingAttackTrigger.IsTriggered(); }), false));
        transitions.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));

        transitions.Add(new FSMTransitionMetadata("MOVE", "CALL", new FSMTransitionCriteria(() => { return callMissileTrigger.IsTriggered(); }), false));
        transitions.Add(new FSMTransitionMetadata("IDLE", "CALL", new FSMTransitionCriteria(() => { return callMissileTrigger.IsTriggered(); }), false));
        transitions.Add(new FSMTransitionMetadata("CALL", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));

        transitions.Add(new FSMTransitionMetadata("MOVE", "BOMB", new FSMTransitionCriteria(() => { return robotBombTrigger.IsTriggered(); }), false));
        transitions.Add(new FSMTransitionMetadata("IDLE", "BOMB", new FSMTransitionCriteria(() => { return robotBombTrigger.IsTriggered(); }), false));
        transitions.Add(new FSMTransitionMetadata("BOMB", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));

        return transitions;
    }

    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();

        // Destroyed with the true flag here, unlike the plain DestroySelf in EndFireAnimation;
        // clearing the field means the EndFireAnimation call below finds nothing left.
        if (currentSwing)
        {
            currentSwing.DestroySelf(true);
            currentSwing = null;
        }

        EndFireAnimation();
        // Clears IsAttacking and gives back the move block, so a cancelled attack does not leave
        // the unit locked.
        EndAttackAnimation();
    }

    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();
        if (attackWarningObject)
        {
            attackWarningObject.Despawn();
            attackWarningObject = null;
        }

        // Resets every trigger so one that is still pending cannot start an attack animation after
        // the cancel.
        swingAttackTrigger.SetValue(false);
        callMissileTrigger.SetValue(false);
        robotBombTrigger.SetValue(false);
    }

    public override void Die(int hitLevel, DamageInstance diedFrom)
    {
        base.Die(hitLevel, diedFrom);

        // Despawns each remaining missile warning, skipping null entries, before the list is
        // emptied.
        foreach (var i in missileWarningObject)
        {
            if (i != null)
                i.Despawn();
        }
        missileWarningObject.Clear();

        DespawnAllBullet();
    }

    [AnimatorEvent]
    public void EndAttackAnimation()
    {
        // Server only, and only while an attack is active, so the move block is given back once
        // per attack even if a cancel calls this as well.
        if (!isServer)
            return;

        if (!IsAttacking)
            return;


        IsAttacking = false;
        steeringSpeed = 1f;
        // Undoes the +1 added by SwingAttack, CallMissile and CallRobotBomb; IsAttacking has a
        // private setter and this is the only place that clears it, so all three attacks end here.
        NetworkblockMoveByInput = (sbyte)(blockMoveByInput - 1);

        attackPhase = EMonsterAttackPhase.None;
    }

    [Server]
    public void SwingAttack()
    {
        if (IsAttacking)
            return;

        IsAttacking = true;
        RpcSwingAttack();

        Vector2 attackDashDistance = new Vector2(0, swingFireData.CalculateAttackDashDistance());
        // Steering is stopped and input movement blocked for the whole swing.
        steeringSpeed = 0;
        NetworkblockMoveByInput = (sbyte)(blockMoveByInput + 1);

        // Aim is fixed now toward the looking position, with a length equal to the dash distance.
        attackDir = (CurrentLookingPosition - (Vector2)transform.position).normalized * attackDashDistance.y;


        float projectileAngle = BratavexUtility.GetAngleFromVector(attackDir);

        // Warning area: x is the projectile size x, y is the dash distance plus half the
        // projectile size y; a dash of 2 and a size of (3, 1) give an area of (3, 2.5).
        Vector2 attackOffset = swingFireData.GetProjectileSize(projectileAngle);
        attackDashDistance.x += attackOffset.x;
        attackDashDistance.y += attackOffset.y * 0.5f;

        attackPhase = EMonsterAttackPhase.Fire;

        RpcCreateSwingAttackWarning(attackDir, attackDashDistance);
    }
    [ClientRpc]
    void RpcSwingAttack()
    {
        swingAttackTrigger.SetValue(true);
    }

    [ClientRpc]
    void RpcCreateSwingAttackWarning(Vector2 attackDir, Vector2 attackArea)
    {
        // Removes any earlier swing warning so only one is shown at a time.
        if (attackWarningObject != null)
        {
            attackWarningObject.Despawn();
            attackWarningObject = null;
        }

        // Warnings show when there is no CombatManager, or when it reports them visible for this
        // unit.
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            float projectileAngle = BratavexUtility.GetAngleFromVector((Vector2)attackDir);
            attackWarningObject = AOEWarningFactory.CreateAoe_MeleeAttackLine(attackPoint.position, attackArea, projectileAngle, swingWarningTime, 0.5f, AOEWarningFactory.HostileWarningColor);
        }
    }

    [AnimatorEvent]
    public void BeginFireAnimation()
    {
        if (!isServer)
            return;

        hit.Clear();

        swingFireData.CreateAttack(
            EDamageFromType.DirectAttack,
            RequestStandardDamage(),
            "BasicAttack",
            false,
            this,
            attackPoint.position,
            attackPoint.position + attackDir,
            0,
            (int _, ProjectileBase obj) =>
            {
                currentSwing = obj;
            },
            hit
        );

        // Dynamite aims at the current looking position, not at attackDir: each stick lands near a
        // point dynamiteThrowDistance ahead of attackPoint, scattered by a random point within
        // dynamiteThrowRadius, so with 3 and 4 every target lies within 4 units of a spot 3 units
        // ahead.
        Vector2 dynamitePosOffset = (CurrentLookingPosition - (Vector2)attackPoint.position).normalized * dynamiteThrowDistance;
        for (int i = 0; i < dynamiteCount; i++)
        {
            dynamiteFireData.CreateAttack(
                EDamageFromType.DirectAttack,
                RequestStandardDamage() * dynamaiteDamageRatio,
                "BasicAttack",
                false,
                this,
                attackPoint.position,
                (Vector2)attackPoint.position + dynamitePosOffset + UnityEngine.Random.insideUnitCircle * dynamiteThrowRadius
            );
        }
    }

    [AnimatorEvent]
    public void EndFireAnimation()
    {
        if (!isServer)
            return;

        // Removes the swing hitbox when the fire window ends; after a cancel the field is already
        // null.
        if (currentSwing)
        {
            currentSwing.DestroySelf();
            currentSwing = null;
        }
    }

    [Header("Call Missile")]
    public GameObject missilePrefab;
    public GameObject missileCallFxObject;
    public float missileStartHeight = 10.0f;
    public float missileDamageRatio = 1.0f;
    public float missileWarningTime = 0.5f;
    public float missileWarningRadius = 2.0f;
    public float secondMissileRandomRadius = 1.5f;
    /// <summary>
    /// Missiles dropped since CallMissileAnimation reset it; only the first drop has no offset.
    /// </summary>
    int missileDropDounter = 0;
    Trigger callMissileTrigger = new Trigger();

    [Server]
    public void CallMissile()
    {
        if (IsAttacking)
            return;

        IsAttacking = true;
        RpcCallMissile();
        // Blocks input movement but, unlike the swing and the bomb, leaves steeringSpeed
        // unchanged.
        NetworkblockMoveByInput = (sbyte)(blockMoveByInput + 1);
    }
    [ClientRpc]
    void RpcCallMissile()
    {
        callMissileTrigger.SetValue(true);
    }

    [AnimatorEvent]
    public void CallMissileAnimation()
    {
        // Has no server check, so every client shows the call effect; the counter it resets is
        // read only on the server.
        missileCallFxObject.SetActive(true);
        missileDropDounter = 0;
    }

    [AnimatorEvent]
    public void DropMissileAnimation()
    {
        if (!isServer)
            return;

        // The first missile lands exactly on the looking position, and each later one lands
        // secondMissileRandomRadius away in a random direction, 1.5 units with the default.
        Vector2 targetPos = CurrentLookingPosition + UnityEngine.Random.insideUnitCircle.normalized * (missileDropDounter++ == 0 ? 0 : secondMissileRandomRadius);
        var b = Bullet.Pool.Spawn(missilePrefab, targetPos, false,
             EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * missileDamageRatio, 10, 1, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), missileStartHeight, targetPos, targetPos);
        // Every client adds a warning at the landing point to missileWarningObject.
        RpcCreateMissileWarning(targetPos);
    }

    [ClientRpc]
    public void RpcCreateMissileWarning(Vector2 targetPos)
    {
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            missileWarningObject.Add(
                AOEWarningFactory.CreateAoe_Ellipse(transform.position, targetPos, AOEWarningFactory.HostileWarningColor, missileWarningRadius, missileWarningTime)
             );
        }
    }

    [Header("Robot Bomb")]
    public GameObject robotBombPrefab;
    public Transform robotBombPoint;

    Trigger robotBombTrigger = new Trigger();

    [Server]
    public void CallRobotBomb()
    {
        if (IsAttacking)
            return;

        IsAttacking = true;
        RpcCallRobotBomb();
        // Steering is stopped for the bomb, as for the swing.
        steeringSpeed = 0;
        NetworkblockMoveByInput = (sbyte)(blockMoveByInput + 1);
    }

    [AnimatorEvent]
    public void CreateRobotBomb()
    {
        if (!isServer)
            return;

        // The bomb starts at robotBombPoint's x but the unit's own y, and the point's local y goes
        // in the argument that takes missileStartHeight for missiles.
        Vector2 bombPosOffset = new Vector2(robotBombPoint.position.x, transform.position.y);
        var b = Bullet.Pool.Spawn(robotBombPrefab, bombPosOffset, false,
             EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage(), 10, 1, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), robotBombPoint.localPosition.y, bombPosOffset, bombPosOffset);
    }
    [ClientRpc]
    void RpcCallRobotBomb()
    {
        robotBombTrigger.SetValue(true);
    }

}
