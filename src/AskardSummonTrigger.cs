/*
 * Drives a server-only homing summon that damages hostile hitboxes it overlaps while it flies at a
 * target. Initialize stores the owner, damage, target, start angle and callback that Update relies
 * on, and has clients play the creation sound. Update sends tail effects by RPC and damages
 * overlaps on a timer. After the move delay it steers with a growing turn rate until within 0.15
 * units, then calls back and destroys itself.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;

public class AskardSummonTrigger : NetworkBehaviour
{
    [SyncVar]
    public UnitAvatar owner;
    float damage;
    private Action onTrigger;
    TopdownActorRenderingMetadata topdownActor;

    Transform target;

    float curHomingAngleSpeed;
    float moveAngle;

    public Timer hitCheckTimer = new Timer(0.2f);
    public float hitCheckRadius = 0.65f;
    RaycastHit2D[] raycastHits = new RaycastHit2D[5];


    [Header("Move Delay")]
    public Timer moveDelayTimer = new Timer(0.2f, false, false);

    [Header("Homing")]
    public float moveSpeed =10;
    public float homingAngleSpeed = 400f;
    public float homingAngleAcc = 100f;

    [Header("Fx")]
    public List<GameObject> tailFxPrefabs = new();
    public Timer tailFxTimer = new Timer(0.2f);

    [Header("Sound")]
    public StudioEventEmitter createSoundEvent;
    int tailFxIndex;
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, hitCheckRadius);
    }
    private void Awake()
    {
        topdownActor = GetComponent<TopdownActorRenderingMetadata>();
    }

    [ClientRpc]
    public void RpcTriggerSummonPlayCreateSound()
    {
        if(createSoundEvent)
            createSoundEvent.Play();
    }
    public void Initialize(UnitAvatar owner, float damage, float startAngle, Transform target, Action onTrigger)
    {
        // The callback is added with +=, so a handler already attached to this instance is kept
        // and also runs on arrival.
        this.onTrigger += onTrigger;

        this.owner = owner;
        this.damage = damage;
        this.target = target;
        moveAngle = startAngle;
        // The turn rate restarts from homingAngleSpeed here and only grows afterwards, in Update.
        curHomingAngleSpeed = homingAngleSpeed;
        RpcTriggerSummonPlayCreateSound();
    }
    [ClientRpc]
    public void RpcCreateTriggerTailFx(int idx)
    {
        SpriteFx.Pool.Spawn(tailFxPrefabs[idx], transform.position, null).SetBodyYPos(topdownActor.CenterYPos);
    }
    void Update()
    {
        // Clients skip all logic and only receive the sound and tail effect RPCs.
        if (!isServer) return;


        if (tailFxPrefabs.Count>0 && tailFxTimer.Update(Time.deltaTime))
        {
            RpcCreateTriggerTailFx(tailFxIndex++);
            // Sending first and then wrapping cycles the prefabs in order: with three prefabs the
            // indices go 0, 1, 2, 0.
            tailFxIndex%=tailFxPrefabs.Count;
        }
        if(hitCheckTimer.Update(Time.deltaTime))
        {
            // A zero-length cast acts as an overlap test. Only the first five hits fit the buffer,
            // and a target with several hitboxes in range is damaged once per hitbox on each
            // check.
            var num = Physics2D.CircleCastNonAlloc(transform.position, hitCheckRadius, Vector2.zero, raycastHits, 0, CombatManager.Topdown1FLayerMask);
            for (int i = 0; i < num; i++)
            {
                Hitbox hitbox;
                if((hitbox=raycastHits[i].transform.GetComponent<Hitbox>()))
                {
                    CombatBehaviour hitedTargetBehaviour;
                    if((hitedTargetBehaviour=hitbox.GetCombatBehaviour())!=null)
                    {
                        var dmgInst = DamageInstance.GetDamage(owner, null, raycastHits[i].point, owner.GetHostileFactionLayers(EDamageFromType.DirectAttack), damage, EDamageType.Projectile, EDamageFromType.DirectAttack, hitedTargetBehaviour.transform.position - transform.position);
                        hitedTargetBehaviour.ApplyDamage(dmgInst);
                    }
                }
            }
        }

        // Movement and the arrival check run only on frames where moveDelayTimer reports ready.
        if(moveDelayTimer.Update(Time.deltaTime))
        {
            var dir = target.position - transform.position;
            if(dir.magnitude<0.15f)
            {
                onTrigger?.Invoke();
                Destroy(gameObject);
                return;
            }

            var angle = BratavexUtility.GetAngleFromVector(dir);
            // Turn speed rises by homingAngleAcc per second. With the defaults it reaches 500
            // degrees per second after one second, about 8.3 degrees per frame at 60 fps.
            curHomingAngleSpeed += homingAngleAcc * Time.deltaTime;
            moveAngle = Mathf.MoveTowardsAngle(moveAngle, angle, curHomingAngleSpeed * Time.deltaTime);
            var curMoveV = (BratavexUtility.GetVector3FromAngle(moveAngle)*moveSpeed);
            var moveD = curMoveV * Time.deltaTime;
            transform.position+=moveD;
        }
    }
}
