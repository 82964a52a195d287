/*
 * Runs a networked laser sweep for a Unit_Askard_Chapter2 owner: the server calls StartLaser,
 * whose coroutine aims at the owner's looking position, waits through a staggered warning, spawns
 * a laser bullet and sweeps it with growing speed until it reaches the mirrored end angle. Clients
 * follow through ClientRpcs that set facing, draw the warning arc, fire the animator triggers
 * registered in Start and manage the ready effect. Destroy ends the sequence on the server and
 * network-destroys the object, while OnStopClient clears any leftover ready effect.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class AskardGlitchObject_Laser : NetworkBehaviour
{
    Trigger laserFireTrigger = new Trigger();
    /// <summary>
    /// Set by RpcEndLaser; it is the only condition for leaving the loop state.
    /// </summary>
    Trigger laserEndTrigger = new Trigger();

    /// <summary>
    /// Scaled by the stored moveIdx, e.g. 0.3 with moveIdx argument 1 gives 0.3 * 2 = 0.6 seconds.
    /// </summary>
    public float areWarningDelayTimer = 0.3f;
    private Unit_Askard_Chapter2 owner;
    public Animator2D_SpriteRenderer animator;
    public TopdownRigidbody topdownRigidbody;
    public TopdownActorRenderingMetadata topdownActor;

    [Header("Laser Bullet")]
    public GameObject laserBulletPrefab;
    public GameObject laserReadyFxPrefab;
    public Transform laserReadyFxPoint;
    SpriteFx laserReadyFx;
    BulletMoveModule_Laser curLaser;

    /// <summary>
    /// Defaults only; StartLaser overwrites these on the server.
    /// </summary>
    float laserStartAngle = 120f;
    float laserMoveSpeedAngle = 200;
    int laserMoveDir = 1;
    float laserStartTime = 1f;
    float laserWarningTime = 1f;

    Vector2 targetPos = Vector2.zero;
    Coroutine curCoroutine;

    /// <summary>
    /// True from target lock until Destroy.
    /// </summary>
    [SyncVar]
    public bool laserTargetLocked = false;
    Vector3 laserTargetPoint;
    int laserPointIndex;

    private void Start()
    {
        // IDLE enters the loop state at once because its criteria always returns true.
        animator.SetTransition(new List<FSMTransitionMetadata>()
        {
            new FSMTransitionMetadata("IDLE", "PHASE_1_LASER_LOOP", new FSMTransitionCriteria(()=>{
                return true;
            }), true),
             new FSMTransitionMetadata("PHASE_1_LASER_LOOP", "PHASE_1_LASER_END", new FSMTransitionCriteria(()=>{
                return laserEndTrigger.IsTriggered();
            }), false)
        });
    }

    int moveIdx;
    public void StartLaser(Unit_Askard_Chapter2 owner, float startAngle, float speed, int moveDir, float startTime, float warningTime, int laserPointIndex, int moveIdx)
    {
        // Only the server runs the sequence; clients learn of it through the Rpc methods and the
        // SyncVar.
        if(!isServer)
        {
            return;
        }

        this.owner = owner;
        this.laserStartAngle = startAngle;
        this.laserMoveSpeedAngle = speed;
        this.laserMoveDir = moveDir;
        this.laserStartTime = startTime;
        this.laserWarningTime = warningTime;
        this.laserPointIndex = laserPointIndex;
        // The +1 makes an index of 0 still wait one delay unit.
        this.moveIdx = moveIdx + 1;
        curCoroutine = StartCoroutine(LaserCoroutine());
    }

    public void Destroy()
    {
        if(!isServer)
        {
            return;
        }

        if (curLaser != null)
        {
            curLaser.Bullet.DestroySelf(true);
            curLaser = null;
        }
        owner.FireLaserWarning(laserPointIndex);
        laserTargetLocked = false;
        if (gameObject)
        {
            NetworkServer.Destroy(this.gameObject);
        }
    }

    public override void OnStopClient()
    {
        base.OnStopClient();

        if (laserReadyFx != null)
        {
            laserReadyFx.Despawn();
            laserReadyFx = null;
        }
    }

    IEnumerator LaserCoroutine()
    {
        Vector3 delta;

        Vector3 targetPoint = owner.CurrentLookingPosition;
        // Keeps the target inside a 14 by 8 box around centerPoint.
        targetPoint.x = Mathf.Clamp(targetPoint.x, owner.centerPoint.x - 7f, owner.centerPoint.x + 7f);
        targetPoint.y = Mathf.Clamp(targetPoint.y, owner.centerPoint.y - 4f, owner.centerPoint.y + 4f);

        laserTargetPoint = targetPoint;

        Vector3 delta2 = laserTargetPoint - transform.position ;

        int dir = this.laserMoveDir;

        laserTargetLocked = true;

        // Measured from the effect point and kept fixed, so the whole sweep is relative to this
        // first aim.
        delta = laserTargetPoint - laserReadyFxPoint.position;

        // Starts on the side opposite dir: aim 0, start 120, dir 1 gives -120, and the loop's
        // target is +120, a 240 degree sweep.
        float curAngle = delta.GetAngle() + laserStartAngle * -dir;

        RpcSetDir(Mathf.Sign(delta2.x));

        // Waits from here to firing add up to laserStartTime + laserWarningTime, e.g. 0.6 + 0.4 +
        // 0.9 + 0.1 = 2 seconds with both times 1.
        float cuclatedAreWarningDelayTimer = areWarningDelayTimer * moveIdx;
        yield return new WaitForSeconds(cuclatedAreWarningDelayTimer);

        RpcCreateLaserAreaWarning(curAngle, dir);

        yield return new WaitForSeconds(laserStartTime - cuclatedAreWarningDelayTimer);

        yield return new WaitForSeconds(laserWarningTime - 0.1f);

        yield return new WaitForSeconds(0.1f);

        RpcFireLaser();

        // Grows by laserMoveSpeedAngle each second, so the sweep accelerates from rest.
        float angleTurnSpeed = 0f;

        // Damage is the owner's standard damage times laserBulletDamage; the bullet first points
        // along curAngle.
        Bullet bullet = Bullet.Pool.Spawn(laserBulletPrefab, laserReadyFxPoint.position, false, EDamageFromType.DirectAttack, "BasicAttack", owner.RequestStandardDamage() * owner.laserBulletDamage, 5, 5f, owner, owner.GetHostileFactionLayers(EDamageFromType.DirectAttack), 0f, laserReadyFxPoint.position, laserReadyFxPoint.position + curAngle.GetVector3FromAngle(), null, null, 0, EDamageElementalType.Physical, true) as Bullet;
        curLaser = bullet.GetComponent<BulletMoveModule_Laser>();

        owner.FireLaserWarning(laserPointIndex);

        // Ends either when the bullet is no longer spawned or when the break below runs.
        while (curLaser.Bullet.IsSpawned)
        {
            float angle = delta.GetAngle() + laserStartAngle * dir;
            curAngle = Mathf.MoveTowards(curAngle, angle, angleTurnSpeed * Time.deltaTime);
            curLaser.SetLaserAngle(curAngle, false);
            angleTurnSpeed += laserMoveSpeedAngle * Time.deltaTime;
            // MoveTowards lands exactly on the target, so this ends the sweep. The loop also
            // stops early if the bullet despawns on its own.
            if (Mathf.Abs(curAngle - angle) <= Mathf.Epsilon)
            {
                curLaser.Bullet.DestroySelf(false);
                RpcDespawnLaserReadyFx();
                break;
            }
            yield return new WaitForEndOfFrame();
        }
        // Runs on both exits, so clients always get the end trigger before Destroy.
        RpcEndLaser();
        yield return new WaitForSeconds(0.1f);
        Destroy();
    }

    /// <summary>
    /// Server-only entry point that forwards to all clients.
    /// </summary>
    public void CreateLaserReadyFx()
    {
        if(isServer)
            RpcCreateLaserFx();
    }

    // ============== Rpc

    [ClientRpc]
    public void RpcCreateLaserFx()
    {
        laserReadyFx = SpriteFx.Pool.Spawn(laserReadyFxPrefab, laserReadyFxPoint.position, null) as SpriteFx;
        // Copies the facing that RpcSetDir set earlier.
        laserReadyFx.Direction = topdownRigidbody.Direction;
    }

    [ClientRpc]
    public void RpcDespawnLaserReadyFx()
    {
        if (laserReadyFx != null)
        {
            laserReadyFx.Despawn();
            laserReadyFx = null;
        }
    }

    [ClientRpc]
    public void RpcFireLaser()
    {
        laserFireTrigger.SetValue(true);
    }

    [ClientRpc]
    public void RpcEndLaser()
    {
        laserEndTrigger.SetValue(true);
    }

    [ClientRpc]
    public void RpcSetDir(float dir)
    {
        topdownRigidbody.Direction = dir;
    }

    [ClientRpc]
    public void RpcCreateLaserAreaWarning(float startAngle, int moveDir)
    {
        UI_AOEWarning_AskardLaser missile = UIManager.Pool.Spawn<UI_AOEWarning_AskardLaser>(laserReadyFxPoint.position);
        // A moveDir of 1 adds 90 degrees to the arc's rotation.
        missile.transform.localEulerAngles = new Vector3(0f, 0f, startAngle + (moveDir == 1 ? 90f : 0f));
        // The arc width is twice laserStartAngle, the same span the server sweeps.
        missile.SetAngle(laserStartAngle * 2f, laserMoveSpeedAngle * 0.75f);
        missile.SetColor(AOEWarningFactory.HostileWarningColor);
        missile.SetClockwise(moveDir != 1);
    }
}
