/*
 * A boss hand whose server side drives its height, position and attack phases, and which reports
 * hits, effects and state changes to clients through client RPCs. Server-only entry points (laser,
 * stomp, move and shockwave calls) change handState through RpcSetHandState. Update then advances
 * the synced height handYPos and the position each frame. Every peer copies handYPos into the
 * rendering metadata. A stomp runs StompUp, then an optional StompWait, then StompDown, which
 * lands, spawns the hit and calls the stored callback. The laser runs LaserReady, LaserFire,
 * LaserEnd, and the animator transitions set up in Start follow the same state.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class Unit_ArmadilloGolem_Hand : UnitAvatar
{
    /// <summary>
    /// When set, FireShockwave uses hardShockwaveBulletPrefab for the even-indexed bullets.
    /// </summary>
    public bool hardPatternActivated;
    private const string HitFxId = "CommonHitFx";
    /// <summary>
    /// Gets the damage forwarded from ApplyDamage, and supplies the damage amount, owner and
    /// hostile layers for the stomp, shockwave and laser spawns.
    /// </summary>
    public UnitAvatar parent;
    public GameObject stampFxPrefab;
    public EHandSide handSide;
    /// <summary>
    /// Changed in this class only through RpcSetHandState; read by the server branch of Update and
    /// by the animator transition criteria.
    /// </summary>
    private EHandState handState;
    [Header("Stomp")]
    public MeleeCollision stompCollisionPrefab;
    /// <summary>
    /// While set and the hand is moving, it replaces moveTargetPosition every frame so the hand
    /// tracks it; StompDown and Cancel clear it.
    /// </summary>
    public Transform stompTarget;
    public float stompTargetHeight = 6f;
    public float stompUpSpeed = 2f;
    public float stompDownSpeed = 40f;
    /// <summary>
    /// Indexed by direction around the circle; StompDown maps each dust angle to an index here.
    /// </summary>
    public GameObject[] stompDustFxPrefabsByDirection = new GameObject[0];
    public float stompWarningTime = 0.5f;
    private Vector3 stompBeginPosition;
    private float stompStartHeight;
    /// <summary>
    /// Created on each client by RpcCreateWarning, made to follow the hand in Update, and dropped
    /// once it is no longer spawned.
    /// </summary>
    private UI_AOEWarning_MeleeAttackLine_Windmill attackWarningObject;
    [Header("Laser")]
    public Vector3 laserFireOffset = new Vector3(0f, 0.625f);
    public GameObject laserPrefab;
    private Bullet currentLaser;
    [Header("Shockwave Smash")]
    public GameObject shockwaveBulletPrefab;
    public GameObject hardShockwaveBulletPrefab;
    [Header("Move")] 
    public float nearMoveSpeed = 5f;
    public  float MaximumMoveSpeed = 12f;
    public float downSpeed = 35f;
    public float upSpeed = 15f;
    public float maximumMoveDistance = 1.25f;
    bool isMoving;
    float movementSpeed;
    float moveMultiplier = 1f;
    Vector3 moveTargetPosition = Vector3.zero;
    private TopdownActorRenderingMetadata topdownActor;
    /// <summary>
    /// Height above the ground in the top-down view; written by the server and copied into
    /// topdownActor.YPos on every peer.
    /// </summary>
    [SyncVar]
    public float handYPos;
    /// <summary>
    /// The hand is put on this layer only while it is idle and not moving.
    /// </summary>
    public int BlockableLayer { get; private set; } = 0;
    protected override void Awake()
    {
        base.Awake();
        topdownActor = GetComponent<TopdownActorRenderingMetadata>();
        BlockableLayer = LayerMask.NameToLayer("Blockable");
        // Starts at the spawn position so the move target holds a real point before the first
        // SetMove.
        moveTargetPosition = transform.position;
    }
    
    protected override void Start()
    {
        base.Start();
        // Only the laser clips are driven here: LASERFIRE and LASEREND advance with an always-true
        // criterion, and from either fire state handState returning to Idle leads to LASEREND.
        List<FSMTransitionMetadata> states = new List<FSMTransitionMetadata>();
        states.Add(new FSMTransitionMetadata("IDLE", "LASERREADY", new FSMTransitionCriteria(() => handState == EHandState.LaserReady), false));
        states.Add(new FSMTransitionMetadata("LASERREADY", "LASERFIRE", new FSMTransitionCriteria(() => handState == EHandState.LaserFire), false));
        states.Add(new FSMTransitionMetadata("LASERFIRE", "LASERFIRE_LOOP", new FSMTransitionCriteria(() => true), true));
        states.Add(new FSMTransitionMetadata("LASERFIRE_LOOP", "LASEREND", new FSMTransitionCriteria(() => handState == EHandState.Idle), false));
        states.Add(new FSMTransitionMetadata("LASERFIRE", "LASEREND", new FSMTransitionCriteria(() => handState == EHandState.Idle), false));
        states.Add(new FSMTransitionMetadata("LASEREND", "IDLE", new FSMTransitionCriteria(() => true), true));
        
        topdownActor.animator.SetTransition(states);
    }

    /// <summary>
    /// Every state change in the class goes through this RPC, so the animator criteria on clients
    /// see the new state.
    /// </summary>
    [ClientRpc]
    public void RpcSetHandState(EHandState state)
    {
        handState = state;
    }

    
    protected override void Update()
    {
        base.Update();
        
        // The warning follows the hand at the same 0.75 offset used for the stomp collision.
        if (attackWarningObject)
        {
            if(!attackWarningObject.IsSpawned)
                attackWarningObject = null;
            else
                attackWarningObject.transform.position = transform.position + new Vector3(0f, 0.75f);
        }
        
        if (isServer)
        {
            if (handState == EHandState.StompUp)
            {
                // Rise speed is proportional to the remaining height, with a floor of 7. Example:
                // target 6, stompUpSpeed 2, height 0 gives 12 units/s. At height 4.5 it gives 3,
                // which is raised to 7, so the rise never stalls.
                float applySpeed = (stompTargetHeight - handYPos) * stompUpSpeed;
                if (applySpeed < 7f) applySpeed = 7f;
                handYPos += applySpeed * Time.deltaTime;
                // The height is clamped to the top and the hand hovers in StompWait until
                // StompDown is called.
                if (handYPos >= stompTargetHeight)
                {
                    handYPos = stompTargetHeight;
                    RpcSetHandState(EHandState.StompWait);
                }
            }
            else if (handState == EHandState.StompDown)
            {
                // The fall is at constant speed; with the defaults, a 6-unit drop at 40 units/s
                // takes 0.15 s.
                handYPos -= stompDownSpeed * Time.deltaTime;
                if (handYPos < 0f) handYPos = 0f;
                
                if (handYPos <= 0f)
                {
                    // A safety stomp lands without the damaging collision, and the flag is
                    // consumed by that one landing.
                    if (!isSafetyStampDown)
                    {
                        Vector3 createPosition = transform.position + new Vector3(0f, 0.75f);
                        MeleeCollision.Pool.Spawn(stompCollisionPrefab.gameObject, createPosition, false, EDamageFromType.DirectAttack,
                                            "BasicAttack", parent.RequestStandardDamage(), 25, 5f, parent, parent.GetHostileFactionLayers(EDamageFromType.DirectAttack), 0, createPosition, createPosition, null, null, 
                                            0f, EDamageElementalType.Physical, true);
                    }
                    else
                    {
                        isSafetyStampDown = false;
                    }

                    RpcStompDown();

                    // The state goes back to Idle before the callback runs. The callback is then
                    // cleared so it fires at most once per stomp.
                    RpcSetHandState(EHandState.Idle);
                    onStampDown?.Invoke();
                    onStampDown = null;
                }
            }
            else
            {
                switch (handState)
                {
                    case EHandState.Idle: break;
                    case EHandState.LaserReady:
                    case EHandState.LaserFire:
                        // In the laser states, gravityVelocity grows more negative by 12.5 per
                        // second, pulling the hand toward the ground; the height is clamped at
                        // zero.
                        gravityVelocity += -12.5f * Time.deltaTime;
                        handYPos += gravityVelocity * Time.deltaTime;
                        if (handYPos < 0f) handYPos = 0f;
                        break;
                    case EHandState.ShockwaveSmashUp: break;
                    case EHandState.ShockwaveSmashWait: break;
                    case EHandState.ShockwaveSmashDown: break;
                }
            }

            if (isMoving)
            {
                if (stompTarget)
                {
                    moveTargetPosition = stompTarget.position;
                }
                
                // Converting to Vector2 drops z, so only the planar distance chooses the speed and
                // the stopping point.
                Vector2 moveDirection = moveTargetPosition - transform.position;
                // Example: at distance 2 (over 1.25) the target speed is 12, and from 0 it climbs
                // at 15/s, reaching 12 in 0.8 s. Inside 1.25 the target becomes 5 and speed falls
                // at 35/s.
                float targetMoveSpeed = nearMoveSpeed;
                if (moveDirection.magnitude > maximumMoveDistance)
                {
                    targetMoveSpeed = MaximumMoveSpeed;
                }

                movementSpeed = Mathf.MoveTowards(movementSpeed, targetMoveSpeed, movementSpeed > targetMoveSpeed ? downSpeed*Time.deltaTime : upSpeed*Time.deltaTime);
                transform.position = Vector3.MoveTowards(transform.position, moveTargetPosition, movementSpeed * moveMultiplier * Time.deltaTime);
                
                // With a stomp target the hand keeps following it and does not stop on arrival;
                // StompDown later clears isMoving.
                if (!stompTarget && moveDirection.magnitude <= 0.1f)
                {
                    isMoving = false;
                }
            }
            
            // The RPC is sent only when the layer differs, so the layer is not re-sent every
            // frame.
            if (handState == EHandState.Idle && !isMoving)
            {
                if (gameObject.layer != BlockableLayer)
                {
                    RpcChangeLayer(BlockableLayer);
                }
            }
            else
            {
                if (gameObject.layer != 0)
                {
                    RpcChangeLayer(0);
                }
            }
        }
        
        // Runs on all peers so clients render the synced height.
        topdownActor.YPos = handYPos;
    }
    
    [ClientRpc]
    public void RpcStompDown()
    {
        Vector3 cameraShakePosition = transform.position + new Vector3(0f, 0.75f, 0f);
        GameCamera.Instance.targetTracker.CreateCameraShaking(cameraShakePosition, EShakeCameraType.Impact, Vector2.up * 3f / 16f);
    }
    
    [ClientRpc]
    public void RpcChangeLayer(int layer)
    {
        gameObject.layer = layer;
    }

    /// <summary>
    /// Runs after Update has moved the hand, so the laser sits at the hand's final position for the
    /// frame.
    /// </summary>
    private void LateUpdate()
    {
        if (!isServer)
            return;
        
        if (currentLaser)
        {
            // The laser was despawned elsewhere, so the reference is dropped.
            if (!currentLaser.IsSpawned)
            {
                currentLaser = null;
                return;
            }
            
            currentLaser.transform.position = transform.position + laserFireOffset;
        }
    }

    /// <summary>
    /// Aborts the current attack: despawns the warning and the laser, stops stomp tracking, zeroes
    /// the ramped speed and returns to Idle.
    /// </summary>
    public void Cancel()
    {
        if (attackWarningObject)
        {
            attackWarningObject.Despawn();
            attackWarningObject = null;
        }
        
        if (currentLaser)
        {
            currentLaser.Despawn();
            currentLaser = null;
        }
        stompTarget = null;
        movementSpeed = 0f;
        
        RpcSetHandState(EHandState.Idle);
        
    }

    public override EApplyDamageResult ApplyDamage(DamageInstance damage)
    {
        // With a parent, hits on the hand are passed to the boss body, and only a Success result
        // flashes the hand red. Without a parent, the hand takes damage itself.
        if (parent)
        {
            EApplyDamageResult result = parent.ApplyDamage(damage);
            if (result == EApplyDamageResult.Success)
            {
                RpcDamageRed();
            }
            return result;
        }
        else
        {
            return base.ApplyDamage(damage);
        }
    }

    [ClientRpc]
    private void RpcDamageRed()
    {
        if (unitOverlaySprite)
        {
            unitOverlaySprite.SetDamaged();
        }
    }

    /// <summary>
    /// Flashes the sprite and spawns blood rotated to the hit direction. The damage number is shown
    /// only when requested and the UI is visible. Critical hits are yellow, others white, and a
    /// custom color overrides both.
    /// </summary>
    [ClientRpc]
    public void RpcOnApplyDamage(int damageResult, Vector3 direction, bool isCritical, 
        bool showDamage, bool useCustomColor, Color customColor)
    {
        if (unitOverlaySprite)
        {
            unitOverlaySprite.SetDamaged();
        }

        ParticleFx particle = ParticleFx.Pool.Spawn("Blood", transform.position + new Vector3(0f, 0.0001f));
        particle.SetBodyYPos(topdownActor.CenterYPos);
        particle.SetRotation(new Vector3(0f, 0f, BratavexUtility.GetAngleFromVector(direction)));

        if (showDamage && !UIManager.Instance.IsHidden)
        {
            var damageObject = UIManager.Pool.Spawn<UI_DamageParticle>(transform.position);
            Color damageColor = isCritical ? Color.yellow : Color.white;
            if (useCustomColor)
            {
                damageColor = customColor;
            }
            damageObject.SetDamage(damageResult.ToString(), damageColor);        
        }
        
    }

    /// <summary>
    /// LaserReady, LaserFire and LaserEnd each act only from the preceding state, so calls made out
    /// of order are ignored.
    /// </summary>
    public void LaserReady()
    {
        if (!isServer) return;
        if (handState != EHandState.Idle) return;
        RpcSetHandState(EHandState.LaserReady);
    }

    public void LaserFire()
    {
        if (!isServer) return;
        if (handState != EHandState.LaserReady) return;
        RpcSetHandState(EHandState.LaserFire);
    }
    
    public void LaserEnd()
    {
        if (!isServer) return;
        if (handState != EHandState.LaserFire) return;
        RpcSetHandState(EHandState.Idle);
    }
    
    /// <summary>
    /// The multiplier scales the movement speed and stays in effect until StopMove resets it to 1.
    /// </summary>
    public void SetMove(Vector3 targetPosition, float moveMultiplier = 1f)
    {
        if (!isServer) return;
        
        isMoving = true;
        moveTargetPosition = targetPosition;
        this.moveMultiplier = moveMultiplier;
    }

    public void SetStompTarget(Transform target)
    {
        if (!isServer) return;

        stompTarget = target;
    }

    public void StopMove()
    {
        if (!isServer) return;
        isMoving = false;
        moveMultiplier = 1f;
    }
    
    /// <summary>
    /// A stomp can only start from Idle. With no target, the hand moves to its own position, which
    /// means it rises in place.
    /// </summary>
    public void StompUp(Transform target, float moveMultiplier = 1f)
    {
        if (!isServer) return;
        
        if (handState != EHandState.Idle) return;
        stompTarget = target;
        if (stompTarget != null)
        {
            SetMove(target.position, moveMultiplier);
        }
        else
        {
            SetMove(transform.position, moveMultiplier);
        }

        RpcSetHandState(EHandState.StompUp);
    }

    public void ShowStompWarning(float warningTime)
    {
        // The warning is shown when there is no CombatManager, or when it allows warnings for the
        // parent.
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(parent))
        {
            RpcCreateWarning(warningTime);
        }
    }
    
    [ClientRpc]
    public void RpcCreateWarning(float time)
    {
        Vector2 size = stompCollisionPrefab.GetSize(0f);
        // The warning is 1.2 times as wide as the collision and keeps its height.
        size.x *= 1.2f;
        size.y *= 1f;
        attackWarningObject = AOEWarningFactory.CreateAoe_MeleeAttackLine_Windmill(
            transform.position + new Vector3(0f, 0.75f), size, 0f, time, 0f, AOEWarningFactory.HostileWarningColor);
    }
    
    public void StompDown(Action stompAction, bool isSafetyStampDown = false)
    {
        if (!isServer) return;
        // A stomp can land from StompUp too, so it may slam before reaching full height. Movement
        // and tracking stop so the hand lands where it is.
        if (handState != EHandState.StompUp && handState != EHandState.StompWait) return;
        isMoving = false;
        stompTarget = null;
        
        stompBeginPosition = transform.position;
        stompStartHeight = topdownActor.YPos;
        onStampDown = stompAction;
        this.isSafetyStampDown = isSafetyStampDown;
        
        if (stompDustFxPrefabsByDirection.Length > 0)
        {
            // Unity's integer Range excludes the upper bound, so with 8 prefabs this gives 4 to 7
            // dust puffs.
            int angleCount = UnityEngine.Random.Range(4, stompDustFxPrefabsByDirection.Length);
            float angleFrom = 360f / angleCount;
            for (int i = 0; i < angleCount; i++)
            {
                // The puffs are evenly spaced, then each is shifted by a random 0 to 90 degrees.
                float angle = angleFrom * i + UnityEngine.Random.Range(0, 90f);
                // Example with 8 prefabs: angle 200 gives 4.44, rounded to 4; angle 350 gives
                // 7.78, rounded to 8, which wraps to 0.
                int idx = Mathf.RoundToInt(angle / 360f * stompDustFxPrefabsByDirection.Length) % stompDustFxPrefabsByDirection.Length;

                float dist = Mathf.Lerp(0.4f, 0.6f, UnityEngine.Random.Range(0f, 1f));
                // Each puff sits 0.4 to 0.6 units from a point 1.2 above the hand, on the side
                // opposite its angle.
                Vector3 createPos = transform.position + Vector3.up * 1.2f + BratavexUtility.GetVector3FromAngle(angle+180) * dist;
                RpcCreateStompDustFx(idx, createPos);
            }
        }
        
        RpcSetHandState(EHandState.StompDown);
    }
    
    [ClientRpc]
    public void RpcCreateStompDustFx(int idx, Vector3 createPos)
    {
        SpriteFx.Pool.Spawn(stompDustFxPrefabsByDirection[idx], createPos);
    }

    /// <summary>
    /// Set by StompDown and consumed when the hand reaches the ground.
    /// </summary>
    Action onStampDown;
    private bool isSafetyStampDown;

    [Header("Idle Gravity")]
    private float gravityVelocity;

    [Header("Blocking Tile Area")]
    public BoxCollider2D tileArea;

    //////////////////SmashShockwave//////////////////
    ////////////////////////////////////////////////////

    public void FireShockwave()
    {
        if (!isServer) return;
        
        // 360/angleTimes is integer 60, so six bullets go out 60 degrees apart, all rotated by one
        // random 0 to 90 degree offset.
        const int angleTimes = 6;  
        
        Vector3 createPosition = transform.position + new Vector3(0f, 0.75f);

        float angle = UnityEngine.Random.Range(0f, 90);
        int i = 0;
        for (float a = 0; a < 360; a += (360/angleTimes))
        {
            Vector3 createDirection = createPosition + BratavexUtility.GetVector3FromAngle(a+angle);

            GameObject prefab = shockwaveBulletPrefab;
            // In the hard pattern, bullets 0, 2 and 4 use the hard prefab.
            if (hardPatternActivated && i % 2 == 0)
                prefab = hardShockwaveBulletPrefab;
            
            // createDirection is a point one unit along the firing angle, passed as the aim
            // target.
            Bullet.Pool.Spawn(prefab, createPosition, false, 
                EDamageFromType.DirectAttack, "BasicAttack", parent.RequestStandardDamage(), 25, 1.5f, 
                parent, parent.GetHostileFactionLayers(EDamageFromType.DirectAttack), 0, createPosition, createDirection,
                null, null, 0f);
            i++;
        }
        
        RpcShockwaveCameraShakeing(createPosition);
    }
    
    [ClientRpc]
    public void RpcShockwaveCameraShakeing(Vector3 position)
    {
        GameCamera.Instance.targetTracker.CreateCameraShaking(position, EShakeCameraType.Continous, 0.125f * Vector2.one);
    }
    
    ///////////////FireLaser///////////////////////////
    /////////////////////////////////////////////////////
    
    public void FireLaserAnimation()
    {
        if (!isServer) return;

        // Any earlier laser is despawned first, so a hand holds at most one laser.
        if (currentLaser)
        {
            currentLaser.Despawn();
            currentLaser = null;
        }
        
        Vector3 createPos = transform.position + laserFireOffset;

        // The left hand aims toward +x and the right toward -x; both use half the parent's
        // standard damage.
        if (handSide == EHandSide.Left)
        {
            currentLaser = Bullet.Pool.Spawn(laserPrefab, createPos, false, EDamageFromType.DirectAttack, "BasicAttack", 
                parent.RequestStandardDamage() * 0.5f, 0, 0f, parent, parent.GetHostileFactionLayers(EDamageFromType.DirectAttack), 
                1.5f, createPos, createPos + Vector3.right * 3);
        }
        else
        {
            currentLaser = Bullet.Pool.Spawn(laserPrefab, createPos, false, EDamageFromType.DirectAttack, "BasicAttack", 
                parent.RequestStandardDamage()*0.5f, 0, 0f, parent, parent.GetHostileFactionLayers(EDamageFromType.DirectAttack), 
                1.5f, createPos, createPos + Vector3.left * 3);
        }
    }

    public void EndLaserAnimation()
    {
        if (!isServer) return;
        
        // Despawns the active laser; it does nothing when none is held.
        if (currentLaser)
        {
            currentLaser.Despawn();
            currentLaser = null;
        }
    }
    
    public enum EHandSide
    {
        Left,
        Right
    }
    
    public enum EHandState
    {
        Idle,
        StompUp,
        StompWait,
        StompDown,
        LaserReady,
        LaserFire,
        ShockwaveSmashUp,
        ShockwaveSmashWait,
        ShockwaveSmashDown
    }
}
