/*
 * Simulates a crystal thrown by a Unit_CrystalDemon. The server slides it along throwDirection,
 * bounces it off tiles via periodic raycasts, and arcs the body under gravity until it lands.
 * After landing and laserFireDelayTimer, the server detaches it from the owner, aims at the
 * target's last seen position, starts the fire animation on clients with RpcFire, and shows a
 * warning line. Animation events then call FireLaserForAnimation, where the server spawns the
 * laser, and DestoryForAnimation, which destroys the object. ForceEnd stops it early.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using FMODUnity;

public class DemonLaserCrystal : NetworkBehaviour
{
    public Transform body;
    public Animator2D_SpriteRenderer animator;

    // 던지기
    [SyncVar]
    public float gravity = 9.81f;
    /// <summary>
    /// Gravity is scaled once by a random factor in [1-r, 1+r]; with 0.4, 9.81 becomes roughly 5.89
    /// to 13.73, so crystals land at varied times.
    /// </summary>
    public float gravityRandomRange = 0.4f;
    /// <summary>
    /// The body's local y at which it counts as landed.
    /// </summary>
    public float defaultGroundHeight = 0.5f;
    // 발사체 회전 속도
    public float rotationSpeed = 720f;
    /// <summary>
    /// Set to ±1 in Initialize, choosing the spin direction.
    /// </summary>
    int rotationDirection = 1;

    Trigger fireTrigger = new Trigger();
    Trigger forceEndTrigger = new Trigger();

    /// <summary>
    /// Refreshed every frame while the target exists, so the laser still aims at the last seen spot
    /// if the target is gone.
    /// </summary>
    private Vector3 prevTargetPosition = Vector3.zero;
    #region 발사체 운동
    private Unit_CrystalDemon owner;
    private UnitAvatar target;

    private Vector3 throwDirection = Vector3.zero;
    private float throwSpeed = 5f;

    /// <summary>
    /// The body's vertical speed; it starts at throwPower and gravity reduces it each frame.
    /// </summary>
    private float curHeightVelocity;
    private Timer raycastIntervalTimer = new Timer(0.1f);
    /// <summary>
    /// Set once the crystal has stopped and landed; it gates the laser countdown.
    /// </summary>
    private bool isReady;
    private bool isStopped;
    private bool isDestroyed;
    [SyncVar]
    public bool isGrounded;
    #endregion

    #region 레이저 발사
    [HeaderAttribute("Laser")]
    public GameObject laserPrefab;
    public Transform laserFirePoint;
    public Timer laserFireDelayTimer = new Timer(1f);
    private bool isLaserFired;
    #endregion

    #region 사운드
    public StudioEventEmitter bounceSoundEvent;
    public StudioEventEmitter fireSoundEvent;
    #endregion

    #region 레이저 경고 표시
    [HeaderAttribute("Laser Warning")]
    public float laserWarningTime = 1f;
    private UI_AOEWarning_RangeAttackLine laserWarning;
    private float laserAngle;
    #endregion
    private void Start()
    {
        // fireTrigger is set by RpcFire and forceEndTrigger by RpcForceEnd, so both transitions
        // run on every client.
        animator.SetTransition(new List<FSMTransitionMetadata>()
        {
            new FSMTransitionMetadata("IDLE", "FIRE", new FSMTransitionCriteria( () => fireTrigger.IsTriggered()), false),
            new FSMTransitionMetadata("ANY", "END", new FSMTransitionCriteria( () => forceEndTrigger.IsTriggered()), false),
        });
    }
    public void Initialize(Unit_CrystalDemon owner, UnitAvatar target, Vector3 throwDirection, float throwSpeed, float throwPower)
    {
        this.owner = owner;
        this.target = target;
        // target is dereferenced here, so Initialize needs a non-null target.
        prevTargetPosition = target.transform.position;

        this.throwDirection = throwDirection;
        this.throwSpeed = throwSpeed;

        curHeightVelocity = throwPower;

        isStopped = false;

        rotationDirection = BratavexUtility.GetRandomSign();

        this.gravity = this.gravity * Random.Range(1f - gravityRandomRange, 1f + gravityRandomRange);
        // An immediate raycast lets a crystal spawned against a wall turn before its first move.
        RaycastUpdate();
    }
    private void Update()
    {
        if(target != null)
            prevTargetPosition = target.transform.position;

        // Movement, landing and firing are decided only on the server; every instance spins the
        // body.
        if (isServer)
        {
            if (!isStopped && raycastIntervalTimer.Update(Time.deltaTime))
            {
                RaycastUpdate();
            }

            if (!isDestroyed)
            {
                if (!isStopped)
                {
                    this.transform.position += throwDirection * throwSpeed * Time.deltaTime;
                }
                if (!isGrounded)
                {
                    // The body rises by the vertical speed while gravity lowers that speed. It
                    // lands only while falling and at or below defaultGroundHeight, where it is
                    // clamped. With throwPower 5 and gravity 10, the peak comes after 0.5s.
                    Vector3 bodyPos = body.localPosition;
                    bodyPos.y += curHeightVelocity * Time.deltaTime;

                    curHeightVelocity -= gravity * Time.deltaTime;
                    if (curHeightVelocity <= 0f)
                    {
                        if (bodyPos.y <= defaultGroundHeight)
                        {
                            this.isGrounded = true;
                            bodyPos.y = defaultGroundHeight;
                            // Landing also stops horizontal travel and further bounce raycasts.
                            isStopped = true;
                        }
                    }
                    body.localPosition = bodyPos;
                }

                if (isStopped && isGrounded && !isReady)
                {
                    isReady = true;
                }
            }

            // isLaserFired makes this run once per crystal.
            if (isReady && !isDestroyed && !isLaserFired)
            {
                if (laserFireDelayTimer.Update(Time.deltaTime))
                {
                    if (this.owner != null)
                        this.owner.RemoveCrystal(this);

                    // Aims at where the target was last seen, not at the target itself.
                    Vector3 dirToTarget = prevTargetPosition - this.transform.position;
                    laserAngle = BratavexUtility.GetAngle(dirToTarget);
                    isLaserFired = true;
                    RpcFire();

                    CreateLaserWarning();
                }
            }
        }

        // isGrounded is a SyncVar, so clients stop spinning once the server lands the crystal.
        if (!isGrounded && !isDestroyed)
        {
            float curRotation = body.transform.eulerAngles.z;
            curRotation += rotationSpeed * Time.deltaTime * rotationDirection;
            body.transform.eulerAngles = new Vector3(0f, 0f, curRotation);
        }

        if(this.laserWarning != null)
        {
            // Drops the reference once the warning has despawned, so RpcForceEnd does not despawn
            // it a second time.
            if(!laserWarning.IsSpawned)
            {
                this.laserWarning = null;
            }
        }
    }
    private void RaycastUpdate()
    {
        // Probes 0.25 units ahead on the tile layer for a bounce.
        RaycastHit2D hit = Physics2D.Raycast(transform.position, throwDirection, 0.25f, CombatManager.TileLayerMask);
        if (hit)
        {
            Vector2 direction = new Vector2(throwDirection.x, throwDirection.y).normalized;
            // Reflects only when moving into the surface (negative dot), so a hit while already
            // moving away is not flipped back.
            if (Vector2.Dot(direction, hit.normal) < 0f)
            {
                // This is the mirror reflection d - 2(d·n)n. For d=(1,0) and n=(-1,0), the dot is
                // -1, so the result is (1,0)+(-2,0)=(-1,0).
                Vector2 reflectVector = direction - 2 * Vector2.Dot(direction, hit.normal) * hit.normal;
                // Keeps the original z and speed magnitude.
                throwDirection = new Vector3(reflectVector.x, reflectVector.y, throwDirection.z).normalized * throwDirection.magnitude;

                this.RpcPlayBounceSound();
            }
        }
    }

    [ClientRpc]
    public void RpcPlayBounceSound()
    {
        if(bounceSoundEvent)
        {
            bounceSoundEvent.Play();
        }
    }
    [ClientRpc]
    public void RpcFire()
    {
        this.fireTrigger.SetValue(true);
    }
    /// <summary>
    /// Called by an animation event on every instance: the sound plays everywhere, but only the
    /// server spawns the laser.
    /// </summary>
    public void FireLaserForAnimation()
    {
        if(fireSoundEvent)
        {
            fireSoundEvent.Play();
        }

        if (!isServer)
            return;

        if (this.target)
        {
            // The laser starts 0.46875 behind the crystal along its direction, and distance gets
            // the same padding, so its length is measured from that start.
            Vector3 from = this.transform.position - BratavexUtility.GetVector3FromAngle(laserAngle) * 0.46875f;
            Vector2 to;
            float distance = 0f;

            RaycastHit2D hit = Physics2D.Raycast(this.transform.position, BratavexUtility.GetVector3FromAngle(laserAngle), 15f, CombatManager.TileLayerMask);
            if (hit)
            {
                // 0.9375 = 15 tile / 16 tile
                if (hit.distance <= 0.9375f)
                {
                    to = this.transform.position + BratavexUtility.GetVector3FromAngle(laserAngle) * 0.9375f;
                    distance = 0.9375f;
                }
                else
                {
                    to = hit.point;
                    distance = hit.distance;
                }
            }
            else
            {
                to = this.transform.position + BratavexUtility.GetVector3FromAngle(laserAngle) * 15f;
                distance = 15f;
            }
            distance += 0.46875f;

            // Damage and hostile layers come from the owner.
            GameObject laser = Bullet.Pool.Spawn(laserPrefab,
                from, true, EDamageFromType.DirectAttack, null, this.owner.RequestStandardDamage(), 0, 0f, owner, this.owner.GetHostileFactionLayers(EDamageFromType.DirectAttack), 3f, from, to,
                null, null, 0f, EDamageElementalType.Normal, true).gameObject;
            BulletMoveModule_Laser laserScript = laser.GetComponent<BulletMoveModule_Laser>();
            laserScript.maxLaserDistance = distance;
        }
    }

    public void CreateLaserWarning()
    {
        if (!isServer)
            return;

        // The server sends the aim angle and hostile layers so each client decides whether to show
        // the warning.
        this.RpcCreateLaserWarning(this.laserAngle, owner.GetHostileFactionLayers(EDamageFromType.None));
    }

    [ClientRpc]
    public void RpcCreateLaserWarning(float angle, long hostileFactionLayer)
    {
        // The warning is drawn if there is no CombatManager or if it allows warnings for these
        // hostile layers.
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(hostileFactionLayer))
        {
            RaycastHit2D hit = Physics2D.Raycast(this.transform.position, BratavexUtility.GetVector3FromAngle(angle), 15f, CombatManager.TileLayerMask);
            if (hit)
            {
                float distance = hit.distance;
                // Uses the same 0.9375 minimum and 0.46875 padding as FireLaserForAnimation, so
                // the warning length matches the laser's.
                if (distance < 0.9375f)
                    distance = 0.9375f;
                distance += 0.46875f;
                laserWarning = AOEWarningFactory.CreateAoe_RangeAttackLine(transform.position, transform.position + BratavexUtility.GetVector3FromAngle(angle) * distance, AOEWarningFactory.HostileWarningColor, laserWarningTime);
            }
            else
            {
                laserWarning = AOEWarningFactory.CreateAoe_RangeAttackLine(transform.position, transform.position + BratavexUtility.GetVector3FromAngle(angle) * 15f, AOEWarningFactory.HostileWarningColor, laserWarningTime);
            }
        }
    }

    public void ForceEnd()
    {
        if (!isServer)
            return;

        // isDestroyed halts movement and the laser countdown on the server.
        this.isDestroyed = true;
        RpcForceEnd();
    }
    [ClientRpc]
    public void RpcForceEnd()
    {
        // Sends the animator to END from any state and removes a pending warning.
        this.forceEndTrigger.SetValue(true);

        if(this.laserWarning != null)
        {
            laserWarning.Despawn();
            this.laserWarning = null;
        }
    }

    public void DestoryForAnimation()
    {
        if (!isServer)
            return;

        // Called by an animation event; only the server destroys the networked object.
        NetworkServer.Destroy(this.gameObject);
    }
}
