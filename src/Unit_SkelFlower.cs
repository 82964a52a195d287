/*
 * A unit that hides and shows, and fires one delayed strike along a warning line. Attack needs
 * isReadyToAttack, which SetReadyToAttack sets. It marks the server-side IsAttacking flag and
 * tells clients to draw the warning line. The server's Update then counts attackDelayTimer, sets
 * isFiring and picks the upper or lower fire point from the aim angle. The animation state machine
 * reads those values to enter ATTACK or ATTACK_LOWER. FireAnimation creates the hit, and
 * EndAttackAnimation resets the flags. Hide and Show flip the synced isHiding, which drives the
 * IN/OUT animation states, while TurnOnHide/TurnOffHide set the local IsHide and raise
 * OnHide/OnShow on the server.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class Unit_SkelFlower : UnitAvatar
{
    public Hitbox hitbox;
    public NewWeaponFireData fireData;
    public Transform firePoint;
    public Transform firePoint_lower;
    /// <summary>
    /// 0 selects firePoint and 1 selects firePoint_lower; it is synced so clients play the matching
    /// attack animation.
    /// </summary>
    [SyncVar]
    public int firePointIndex;
    public int NetworkfirePointIndex { get => firePointIndex; set => GeneratedSyncVarSetter(value, ref firePointIndex, 1uL, null); }

    [Header("SkelFlower")]
    public List<Unit_LibraryLivingStatue_Fragment> showFragments = new List<Unit_LibraryLivingStatue_Fragment>();
    public List<Unit_LibraryLivingStatue_Fragment> dieFragments = new List<Unit_LibraryLivingStatue_Fragment>();

    private UI_AOEWarning_RangeAttackLine warningInstance;

    /// <summary>
    /// Sets the windup between Attack and firing; its time is also how long the warning line lasts.
    /// </summary>
    public Timer

        attackDelayTimer = new Timer(1f);

    public event Action OnHide;
    public event Action OnShow;
    /// <summary>
    /// Local and not synced, set only by TurnOnHide/TurnOffHide; IDLE→HIDE needs both this and
    /// isHiding.
    /// </summary>
    public bool IsHide
    {
        get;
        private set;
    } = true;
    [SyncVar]
    public bool isHiding = true;
    public bool NetworkisHiding { get => isHiding; set => GeneratedSyncVarSetter(value, ref isHiding, 2uL, null); }
    public bool IsHiding
    {
        get
        { 
            return isHiding;
        }
    }
    /// <summary>
    /// False until SetReadyToAttack; Hide and Attack clear it, and EndAttackAnimation sets it
    /// again.
    /// </summary>
    [SyncVar]
    public bool isReadyToAttack = false;
    public bool NetworkisReadyToAttack { get => isReadyToAttack; set => GeneratedSyncVarSetter(value, ref isReadyToAttack, 4uL, null); }
    public bool IsReadyToAttack
    {
        get
        {
            return isReadyToAttack;
        }
    }
    /// <summary>
    /// Server-side only; true from Attack until EndAttackAnimation or a cancel.
    /// </summary>
    public bool IsAttacking
    {
        get;
        private set;
    }
    [SyncVar]
    public bool isFiring;
    public bool NetworkisFiring { get => isFiring; set => GeneratedSyncVarSetter(value, ref isFiring, 8uL, null); }

    public override void OnStartServer()
    {
        base.OnStartServer();
        TurnOffCollider();
    }

    protected override void Update()
    {
        base.Update();
        var dir = (Vector3)CurrentLookingPosition - transform.position;
        // Every peer that has a live warning line keeps it aligned with the current aim each
        // frame.
        if (warningInstance && warningInstance.IsSpawned)
        {
            var dirVec = BratavexUtility.GetVector3FromAngle(BratavexUtility.GetAngle(dir));
            // The line reaches one unit past the target but is capped at 6: a target 3 away gives
            // 4, and one 8 away gives 6.
            float warningLength = 6f;
            if (dir.magnitude + 1f < warningLength)
            {
                warningLength = dir.magnitude + 1f;
            }
            warningInstance.SetFromTo(transform.position, transform.position + dirVec * warningLength);
        }
        if (isServer == false)
        {
            return;
        }

        // This is the windup phase: an attack has started but firing has not yet been flagged.
        if (IsAttacking && !isFiring)
        {
            if (attackDelayTimer.Update(Time.deltaTime))
            {
                lookAtAimedDir = true;
                NetworkisFiring = true;
                // An aim angle of magnitude up to 90 uses the upper point; 45 gives index 0, while
                // 135 or -120 gives index 1.
                if (Mathf.Abs(BratavexUtility.GetAngle(dir)) <= 90f)
                {
                    NetworkfirePointIndex = 0;
                }
                else
                {
                    NetworkfirePointIndex = 1;
                }
            }
            else if (attackDelayTimer.Ratio > 0.75f && steeringSpeed > 0.1f)
            {
                steeringSpeed = 0f;
            }
        }
    }

    /// <summary>
    /// Clearing readiness here means no attack can start while hidden. Show does not restore it, so
    /// SetReadyToAttack must be called again.
    /// </summary>
    public void Hide()
    {
        if (IsHiding)
        {
            return;
        }
        NetworkisHiding = true;
        NetworkisReadyToAttack = false;
    }
    public void Show()
    {
        if (!IsHiding)
        {
            return;
        }
        NetworkisHiding = false;
    }

    public void TurnOnHide()
    {
        IsHide = true;
        lookAtAimedDir = true;
        if (isServer == false)
        {
            return;
        }
        OnHide?.Invoke();
    }
    /// <summary>
    /// Each call makes new copies of the show fragments under this unit's parent on every peer; the
    /// template fragments stay as they are.
    /// </summary>
    public void TurnOffHide()
    {
        IsHide = false;
        lookAtAimedDir = false;
        if (showFragments.Count > 0)
        {
            foreach (var fragment in showFragments)
            {
                var obj = Instantiate(fragment.gameObject, fragment.transform.position, Quaternion.identity, transform.parent);
                obj.SetActive(true);
            }
        }
        if (isServer == false)
        {
            return;
        }
        OnShow?.Invoke();
    }

    /// <summary>
    /// Guards the canBeTarget counter so each off/on change moves it by exactly one. Without it,
    /// repeated calls would unbalance the counter. OnStartServer turns the collider off, so the
    /// unit starts untargetable.
    /// </summary>
    private bool isColliderOn = true;
    public void TurnOffCollider()
    {
        if (isServer == false)
        {
            return;
        }
        if (isColliderOn)
        {
            hitbox.gameObject.SetActive(false);
            isColliderOn = false;
            NetworkcanBeTarget = (sbyte)(canBeTarget - 1);
        }
    }
    public void TurnOnCollider()
    {
        if (isServer == false)
        {
            return;
        }
        if (!isColliderOn)
        {
            hitbox.gameObject.SetActive(true);
            NetworkcanBeTarget = (sbyte)(canBeTarget + 1);
            isColliderOn = true;
        }
    }
    public void SetReadyToAttack()
    {
        NetworkisReadyToAttack = true;
    }


    /// <summary>
    /// The hide cycle runs IDLE→IN when isHiding, IN→HIDE with no condition, HIDE→OUT when no
    /// longer hiding, then OUT→IDLE. Attacks start only from IDLE, and firePointIndex picks ATTACK
    /// or ATTACK_LOWER. The unconditional exits carry the final flag set to true.
    /// </summary>
    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        var transitions = base.SetAnimationTransition();
        transitions.Add(new FSMTransitionMetadata("IDLE", "HIDE", new FSMTransitionCriteria(() => { return IsHiding && IsHide; }), false));
        transitions.Add(new FSMTransitionMetadata("HIDE", "OUT", new FSMTransitionCriteria(() => { return !IsHiding; }), false));
        transitions.Add(new FSMTransitionMetadata("IDLE", "IN", new FSMTransitionCriteria(() => { return IsHiding; }), false));
        transitions.Add(new FSMTransitionMetadata("HIDE", "MOVE", new FSMTransitionCriteria(() => { return IsAvailableMoveByInput; }), false));
        transitions.Add(new FSMTransitionMetadata("MOVE", "HIDE", new FSMTransitionCriteria(() => { return !IsAvailableMoveByInput; }), false));
        transitions.Add(new FSMTransitionMetadata("IN", "HIDE", new FSMTransitionCriteria(() => { return true; }), true));
        transitions.Add(new FSMTransitionMetadata("OUT", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));
        transitions.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(() => { return isFiring && firePointIndex == 0; }), false));
        transitions.Add(new FSMTransitionMetadata("IDLE", "ATTACK_LOWER", new FSMTransitionCriteria(() => { return isFiring && firePointIndex == 1; }), false));
        transitions.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));
        transitions.Add(new FSMTransitionMetadata("ATTACK_LOWER", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));

        return transitions;
    }

    public void DespawnWarning()
    {
        if (warningInstance)
        {
            warningInstance.Despawn();
        }
        // The reference is cleared even when nothing was despawned, so a later spawn check starts
        // fresh.
        warningInstance = null;
    }
    /// <summary>
    /// EndAttackAnimation returns early on clients, so the attack flags reset only on the server,
    /// while every peer removes its warning line.
    /// </summary>
    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();
        DespawnWarning();
        EndAttackAnimation();
    }

    /// <summary>
    /// Unlike showFragments, these are the fragment objects themselves: they are reparented and
    /// then enabled, not copied.
    /// </summary>
    protected override void DieClientside()
    {
        base.DieClientside();
        if (dieFragments.Count > 0)
        {
            foreach (var fragment in dieFragments)
            {
                fragment.transform.SetParent(transform.parent);
                fragment.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Readiness is used up here and comes back only through EndAttackAnimation or
    /// SetReadyToAttack.
    /// </summary>
    public void Attack()
    {
        if (!IsReadyToAttack || isFiring || IsAttacking)
        {
            return;
        }
        NetworkisFiring = false;
        NetworkisReadyToAttack = false;
        IsAttacking = true;
        RpcCreateAttackWarning();
    }
    [ClientRpc]
    private void RpcCreateAttackWarning()
    {
        // Any earlier warning line is removed first, so a client never shows two at once.
        DespawnWarning();
        // The line is drawn when there is no CombatManager, or when it reports that this unit's
        // warnings are visible.
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            var dir = (Vector3)CurrentLookingPosition - transform.position;
            var dirVec = BratavexUtility.GetVector3FromAngle(BratavexUtility.GetAngle(dir));
            float warningLength = 6f;
            if(dir.magnitude + 1f < warningLength)
            {
                warningLength = dir.magnitude + 1f;
            }
            warningInstance = AOEWarningFactory.CreateAoe_RangeAttackLine(transform.position, transform.position + dirVec * warningLength, AOEWarningFactory.HostileWarningColor, attackDelayTimer.time);
        }
    }
    public void EndAttackAnimation()
    {
        if (isServer == false)
        {
            return;
        }
        IsAttacking = false;
        NetworkisFiring = false;
        // Readiness is restored here, so Attack can begin again straight away.
        NetworkisReadyToAttack = true;
        steeringSpeed = 1f;
        lookAtAimedDir = false;
    }
    public void FireAnimation()
    {
        
        if (isServer == false)
        {
            return;
        }

        // The direction is flattened to 2D and normalized, so the hit always reaches 5 units from
        // the chosen pivot. A zero direction normalizes to zero, which leaves endPos at the pivot.
        var dir = (Vector2)CurrentLookingPosition - (Vector2)transform.position;
        var pivot = firePointIndex == 0 ? firePoint.position : firePoint_lower.position;
        var endPos = pivot + (Vector3)dir.normalized * 5f;
        fireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this, pivot, endPos, 0.25f);
    }

}
