/*
 * A networked companion follows its owner's avatar. On the server it turns queued attack requests
 * into delayed dash-attack projectiles and client-side effects. SetWeapon must run first: it
 * stores the weapon and subscribes to the owner's dash event and the weapon's counter event, and
 * both feed requests into one shared list. Each server Update fires one queued entry per interval
 * tick and hides the body while attacking. Once the list is empty and the end timer elapses, it
 * shows the body again beside the owner. The synced showBody, isLower and lookDirection drive the
 * animator state machine built in Start on every instance.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class KatanaGhost : NetworkBehaviour
{
    public Animator2D_Basic bodyAnimator;
    /// <summary>
    /// Null until SetWeapon is called; the server branch of Update does nothing while it is null.
    /// </summary>
    [SyncVar]
    public WeaponSimple_Katana weapon;
    
    /// <summary>
    /// Reset to zero every frame that requests are pending, so the body stays hidden until the
    /// queue is empty and this timer then completes.
    /// </summary>
    public Timer attackEndTimer = new Timer(0.5f);
    
    [SyncVar]
    public bool showBody = true;
    /// <summary>
    /// True when the owner's look point is at or below the ghost; selects the upper or lower
    /// animation loop and the vertical follow offset.
    /// </summary>
    [SyncVar]
    public bool isLower = true;
    /// <summary>
    /// Only its sign is used, to flip the body; Mathf.Sign(0) returns 1, so a zero value flips the
    /// same way as a positive one.
    /// </summary>
    [SyncVar]
    public sbyte lookDirection = 1;

    /// <summary>
    /// Advanced faster when more requests are queued; each completion fires one request.
    /// </summary>
    public Timer attackIntervalTimer = new Timer(0.5f, false, false);
    [Header("Follow Owner")]
    public float followOwnerSpeed = 5;
    public float stopDistance = 0.5f;
    /// <summary>
    /// Multiplied by the owner's facing direction, so the ghost keeps to the same side relative to
    /// where the owner faces.
    /// </summary>
    public float offsetFromOwnerX = -0.55f;
    public float offsetFromOwnerY = -0.0625f;
    public float offsetFromOwnerY_Lower = 0.5f;
    [Header("Attack")]
    public GameObject attackFxPrefab_Lower;
    public GameObject attackFxPrefab_Upper;

    [Header("Dash Attack")]
    public Timer dashAttackIntervalTimer = new Timer(2.5f);
    /// <summary>
    /// Window after a paid dash during which Update keeps searching for an enemy.
    /// </summary>
    public Timer dashAttackCheckTimer = new Timer(0.2f);
    public float dashAttackCheckRadius = 1.5f;
    /// <summary>
    /// Number of requests queued per dash attack.
    /// </summary>
    public int dashAttackCount = 2;

    /// <summary>
    /// Set by OnDashServerside; cleared when a target is found or the check window runs out.
    /// </summary>
    bool dashAttackCheck;
    bool canDashAttack = true;
    public bool CanDashAttack => canDashAttack;
    Vector2 dashDirection = Vector2.zero;

    [Header("Counter Attack")]
    public Timer counterAttackCooldownTimer = new Timer(0.2f, false, false);

    /// <summary>
    /// Pending attacks in firing order: dash requests are inserted at the front, counter requests
    /// appended at the back.
    /// </summary>
    List<AttackRequestData> attackRequestDirections = new List<AttackRequestData>();


    public void SetWeapon(WeaponSimple_Katana weapon)
    {
        this.weapon = weapon;
        // attach callbacks
        weapon.owner.unitAvatar.OnDashServerside += OnDashServerside;
        weapon.onCounter += OnCounter;
    }

    // detach callbacks
    public override void OnStopServer()
    {
        base.OnStopServer();

        weapon.owner.unitAvatar.OnDashServerside -= OnDashServerside;
        weapon.onCounter -= OnCounter;
    }

    /// <summary>
    /// Maps the synced fields onto animation states. IDLE appears into the upper or lower variant,
    /// each appear state leads to its loop, and the loops swap on isLower. Any appear or loop state
    /// goes to DISAPPEAR when showBody is false and returns to IDLE once it is true again.
    /// </summary>
    private void Start()
    {
        var anim = bodyAnimator;
        
        List<FSMTransitionMetadata> transitions = new List<FSMTransitionMetadata>();
        
        transitions.Add(new FSMTransitionMetadata(
            "IDLE", 
            "APPEAR_UPPER", 
            new FSMTransitionCriteria(() => { return showBody && !isLower; }), 
            false));

        transitions.Add(new FSMTransitionMetadata(
            "IDLE", 
            "APPEAR_LOWER", 
            new FSMTransitionCriteria(() => { return showBody && isLower; }), 
            false));

        transitions.Add(new FSMTransitionMetadata(
            "APPEAR_UPPER",
            "LOOP_UPPER",
            new FSMTransitionCriteria(() => { return true; }),
            true));

        transitions.Add(new FSMTransitionMetadata(
            "APPEAR_LOWER",
            "LOOP_LOWER",
            new FSMTransitionCriteria(() => { return true; }),
            true));

        transitions.Add(new FSMTransitionMetadata(
            "LOOP_LOWER",
            "LOOP_UPPER",
            new FSMTransitionCriteria(() => { return showBody && !isLower; }),
            false));

        transitions.Add(new FSMTransitionMetadata(
            "LOOP_UPPER",
            "LOOP_LOWER",
            new FSMTransitionCriteria(() => { return showBody && isLower; }),
            false));

        transitions.Add(new FSMTransitionMetadata(
            "APPEAR_UPPER",
            "DISAPPEAR",
            new FSMTransitionCriteria(() => { return !showBody; }),
            false));

        transitions.Add(new FSMTransitionMetadata(
            "APPEAR_LOWER",
            "DISAPPEAR",
            new FSMTransitionCriteria(() => { return !showBody; }),
            false));

        transitions.Add(new FSMTransitionMetadata(
            "LOOP_UPPER",
            "DISAPPEAR",
            new FSMTransitionCriteria(() => { return !showBody; }),
            false));

        transitions.Add(new FSMTransitionMetadata(
            "LOOP_LOWER",
            "DISAPPEAR",
            new FSMTransitionCriteria(() => { return !showBody; }),
            false));

        transitions.Add(new FSMTransitionMetadata(
            "DISAPPEAR",
            "IDLE",
            new FSMTransitionCriteria(() => { return showBody; }),
            true));
        
        anim.SetTransition(transitions);
    }

    private void Update()
    {
        // Only the server simulates; clients get the SyncVars and apply just the flip at the end.
        if (isServer && weapon != null)
        {
            // Counts up every frame so OnCounter can test whether its 0.2 s cooldown has passed.
            counterAttackCooldownTimer.AddTimer(Time.deltaTime);

            if(!canDashAttack && dashAttackIntervalTimer.Update(Time.deltaTime))
            {
                canDashAttack = true;
            }

            if (dashAttackCheck)
            {
                // check enemy
                UnitAvatar target = PlayerInputController.SearchTargetNearestPoint(weapon.owner.unitAvatar, weapon.owner.transform.position, dashAttackCheckRadius * dashAttackCheckRadius);
                if (target != null)
                {
                    // Starting the interval half-way makes the first dash swing come sooner than a
                    // freshly queued counter. The next frame takes the already-hidden branch
                    // below, which does not reset it.
                    if (showBody)
                    {
                        showBody = false;
                        
                        attackIntervalTimer.Ratio = 0.5f;
                        attackEndTimer.Ratio = 0;
                    }

                    for (int i = 0; i < dashAttackCount; i++)
                    {
                        // The offset is a random whole number from 10 to 19, because the int
                        // overload excludes the upper bound, multiplied by GetRandomSign(0).
                        var ang = BratavexUtility.GetAngle(dashDirection) + UnityEngine.Random.Range(10, 20) * BratavexUtility.GetRandomSign(0);

                        // Inserted at the front so dash swings fire before any queued counter
                        // attacks.
                        AddAttackRequest(BratavexUtility.GetVector2FromAngle(ang), target, true);
                    }

                    dashAttackCheck = false;
                    dashAttackCheckTimer.Ratio = 0;

                    canDashAttack = false;
                    dashAttackIntervalTimer.SetTimer(0);
                }
                else
                {
                    // If no target appears before the window ends, the dash is spent without
                    // attacking and canDashAttack stays true.
                    if (dashAttackCheckTimer.Update(Time.deltaTime))
                    {
                        dashAttackCheck = false;
                    }
                }
            }

            if (attackRequestDirections.Count > 0)
            {
                // The first frame with requests hides the body and restarts the interval. Later
                // frames keep resetting the end timer, which delays reappearance.
                if (showBody)
                {
                    showBody = false;
                    attackIntervalTimer.Ratio = 0;
                }
                else
                {
                    attackEndTimer.Ratio = 0;
                }

                // The queue length is clamped to 4..8 and remapped onto a speed factor between 1
                // and 6, so longer queues drain faster.
                float s = BratavexUtility.Remap(Mathf.Clamp(attackRequestDirections.Count, 4, 8), 4, 8, 1, 6);
                if(attackIntervalTimer.Update(Time.deltaTime * s))
                {
                    Vector3 startV = weapon.owner.transform.position;

                    var tg = attackRequestDirections[0].target;

                    // A dead or destroyed target is replaced by the nearest one to the owner, with
                    // 2 passed as the same distance argument the dash check fills with a squared
                    // radius.
                    if(tg == null || tg.IsDead)
                    {
                        tg = PlayerInputController.SearchTargetNearestPoint(weapon.owner.unitAvatar, weapon.owner.transform.position, 2);
                    }

                    if (tg != null)
                    {
                        // Strikes land at a random point 0.25 to 0.5 units from the target; with
                        // no target they start at the owner's position.
                        startV = tg.transform.position + (Vector3)UnityEngine.Random.insideUnitCircle.normalized * UnityEngine.Random.Range(0.25f, 0.5f);
                    }

                    var v = attackRequestDirections[0].direction;

                    // Moves the start point 1 to 1.5 units back against the attack direction.
                    startV += (Vector3)v * UnityEngine.Random.Range(-1, -1.5f);


                    CreateAttack(startV, v);



                    // Exactly one request is consumed per completed interval.
                    attackRequestDirections.RemoveAt(0);
                    attackIntervalTimer.Ratio = 0;
                }
            }
            else
            {
                if (!showBody)
                {
                    if (attackEndTimer.Update(Time.deltaTime))
                    {
                        // Teleports to the follow slot, using the same offset as the follow step,
                        // before showing the body, so it reappears in place instead of gliding
                        // from the last strike.
                        Vector3 offset = new Vector3(offsetFromOwnerX * weapon.owner.unitAvatar.TopdownRigidbody.Direction, isLower? offsetFromOwnerY : offsetFromOwnerY_Lower, 0);
                        transform.position = weapon.owner.transform.position + offset;
                        showBody = true;
                    }
                }
            }

            if (weapon != null && weapon.owner != null)
            {
                // Compared against the ghost's position before this frame's follow movement.
                isLower = weapon.owner.unitAvatar.CurrentLookingPosition.y <= transform.position.y;

                // The cast truncates toward zero, so a horizontal gap of 0.4 becomes 0.
                lookDirection = (sbyte)(weapon.owner.unitAvatar.CurrentLookingPosition.x - transform.position.x);

                if (showBody)
                {
                    Vector3 offset = new Vector3(offsetFromOwnerX * weapon.owner.unitAvatar.TopdownRigidbody.Direction, isLower ? offsetFromOwnerY : offsetFromOwnerY_Lower, 0);

                    Vector3 dif = weapon.owner.transform.position + offset - transform.position;

                    var dist = dif.magnitude;

                    if (dist > stopDistance)
                    {
                        Vector3 dr = dif.normalized;

                        // The follow speed scales with distance; the remap runs from 0.1 to 1.5
                        // units onto a factor of 0.3 to 5. No movement happens within
                        // stopDistance.
                        float s = BratavexUtility.Remap(dist, 0.1f, 1.5f, 0.3f, 5);
                        
                        Vector3 moveAmount = dr * s * followOwnerSpeed * Time.deltaTime;
                        
                        transform.position += moveAmount;
                    }    
                }

                
            }
        }

        if (showBody)
        {
            // Runs on every peer so clients flip the sprite from the synced lookDirection.
            bodyAnimator.transform.localScale = new Vector3(1 * Mathf.Sign(lookDirection), 1, 1);
        }
    }

    /// <summary>
    /// Only paid dashes arm the check, and only when off cooldown. Re-arming restarts the window
    /// and replaces the stored direction.
    /// </summary>
    void OnDashServerside(Vector2 direction, bool isDashCostPaid)
    {
        if (isDashCostPaid)
        {
            if (canDashAttack)
            {
                dashAttackCheck = true;
                dashAttackCheckTimer.SetTimer(0);
                dashDirection = direction;
            }
        }
    }

    /// <summary>
    /// Needs the KATANAGHOSTCOUNTER stat above zero and an elapsed cooldown. It queues one request
    /// per dash: FIXEDDASH if positive, else DASHCOUNT, e.g. 0 and 3 give three requests, all
    /// sharing one random direction.
    /// </summary>
    void OnCounter(DamageInstance damage)
    {
        if(weapon.owner.unitAvatar.GetCustomStatUnsafe(CustomStat.KATANAGHOSTCOUNTER) > 0)
        {
            if (!counterAttackCooldownTimer.Check())
                return;

            counterAttackCooldownTimer.Ratio = 0;

            UnityEngine.Vector2 v = UnityEngine.Random.insideUnitCircle.normalized;

            var uc = weapon.owner.unitAvatar;

            var val = uc.GetCustomStatUnsafe(CustomStat.FIXEDDASH);
            var cnt = uc.GetCustomStatUnsafe(CustomStat.DASHCOUNT);

            int c = val > 0 ? val : cnt;

            for (int i = 0; i < c; i++)
            {
                UnitAvatar ta = null;
                // Only a UnitAvatar origin becomes the target; otherwise Update picks the nearest
                // enemy when the request fires.
                if(damage.origin != null)
                {
                    if(damage.origin is UnitAvatar ua)
                    {
                        ta = ua;
                    }
                }
                AddAttackRequest(v, ta);
            }
        }
    }

    public void AddAttackRequest(Vector2 direction, UnitAvatar target, bool addFirst = false)
    {
        AttackRequestData rd = new AttackRequestData();
        rd.direction = direction;
        rd.target = target;

        if (addFirst)
        {
            attackRequestDirections.Insert(0, rd);
            return;
        }
        
        attackRequestDirections.Add(rd);
    }

    /// <summary>
    /// Sends both client effects immediately; the damaging projectile follows on the server 0.1 s
    /// later.
    /// </summary>
    public void CreateAttack(Vector3 targetPosition, Vector2 direction)
    {
        RpcCreateDashSwingFx(targetPosition, new Vector3(0, 0, BratavexUtility.GetAngle(direction)));
        RpcCreateAttackGhostFx(direction, targetPosition);
        StartCoroutine(CreateDashAttack(targetPosition, direction));
    }

    private IEnumerator CreateDashAttack(Vector3 targetPosition, Vector2 direction)
    {
        yield return new WaitForSeconds(0.1f);

        // Rechecked because the weapon can be cleared during the delay.
        if (weapon != null)
        {
            weapon.CreateDashAttackProjectile(0, targetPosition, direction, null, 0, 1, 0);
        }
    }

    [ClientRpc]
    public void RpcCreateDashSwingFx(Vector3 position, Vector3 eulerAngles)
    {
        if(weapon != null)
        {
            weapon.CreateDashSwingFx(0, position, eulerAngles);
        }
    }

    [ClientRpc]
    public void RpcCreateAttackGhostFx(Vector2 direction, Vector2 position)
    {

        // This local shadows the SyncVar; it only picks the effect prefab, using an angle strictly
        // between 90 and 270.
        bool isLower = BratavexUtility.GetAngle(direction) > 90 && BratavexUtility.GetAngle(direction) < 270;
        
        SpriteFx fx = SpriteFx.Pool.Spawn(isLower ? attackFxPrefab_Lower : attackFxPrefab_Upper, position, null);

        // Passes 1 when the weapon's owner is owned by this client, otherwise 0.
        fx.SetTransparentOnMultiplayer(true, weapon.owner.isOwned ? 1 : 0);
        fx.Direction = direction.x;

        Transform rootTransform = fx.transform.GetChild(0);

        if (rootTransform)
        {
            // The angle is multiplied by the sign of x to match the horizontal flip set through
            // Direction.
            rootTransform.localEulerAngles = new Vector3(0, 0, BratavexUtility.GetAngle(direction)  * Mathf.Sign(direction.x));
        }
    }

    /// <summary>
    /// One queued strike; target may be null.
    /// </summary>
    public class AttackRequestData
    {
        public Vector2 direction;
        public UnitAvatar target;
    }
}
