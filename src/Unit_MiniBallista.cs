/*
 * Runs a hovering unit that climbs toward targetHeight, turns its shoulder toward the aim point
 * and fires a fan of bullets. The server steers the height each frame from the synced isFlapping
 * flag. Hit feedback above level 1 turns that flag off, and it turns back on when the feedback
 * stops. Attack sets IsAttackingServerside, tells clients through RpcAttack to fire the trigger of
 * the separate ballistaAnimator, and spawns bulletCount bullets. EndAttackAnimation or
 * CancelCurrentAction clears the flag.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class Unit_MiniBallista : UnitAvatar
{
    public bool IsAttackingServerside { get; private set; }

    [SyncVar]
    public bool         isFlapping = false;
    /// <summary>
    /// Writes through Mirror's SyncVar setter so the change is sent to clients. Hit feedback uses
    /// this property instead of assigning isFlapping directly.
    /// </summary>
    public bool NetworkisFlapping { get => isFlapping; set => GeneratedSyncVarSetter(value, ref isFlapping, 1uL, null); }

    [Header("Flapping")]
    public float        targetHeight = 5f;

    protected override void Start()
    {
        base.Start();
        // The ballista part has its own animator and FSM: the attack trigger moves it from IDLE to
        // ATTACK, and ATTACK returns to IDLE with an always-true criterion.
        var list = new List<FSMTransitionMetadata>();
        list.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(attackTrigger.IsTriggered), false));
        list.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(()=> true), true));

        ballistaAnimator.SetTransition(list);
    }
    protected override void Update()
    {
        base.Update();

        // 서버 전용 - 공중으로 뜰 때 Rigidbody의 Gravity도 보간한다.
        if(isServer)
        {
            if(isFlapping)
            {
                // While airborne, any leftover external force decays toward zero at
                // ExternalForceDrag per second.
                if(TopdownRigidbody.IsGrounded == false)
                    TopdownRigidbody.SetExternalForce(Vector2.MoveTowards(TopdownRigidbody.ExternalForce, Vector2.zero, TopdownRigidbody.ExternalForceDrag * Time.deltaTime), false);

                var currentPos  = TopdownRigidbody.YPosition;
                // Gravity velocity is set to the remaining height with a gravity scale of 0. At
                // targetHeight 5 and YPosition 3 it is 2, and it shrinks to 0 at the target, so
                // the climb slows as the unit arrives.
                var heightToGo  = targetHeight - currentPos;
                TopdownRigidbody.SetGravityVelocityAndScale(heightToGo, 0f);
            }
            else
                TopdownRigidbody.SetGravityScale(1f);
        }

        // This runs on every peer, so each client rotates the shoulder toward AimedPosition
        // itself.
        var angle  = BratavexUtility.GetAngle(AimedPosition, transform.position);
        shoulder.eulerAngles = new Vector3(0f, 0f, angle);
    }
    protected override Vector3 MoveUpdate(Vector3 currentVelocity)
    {
        // 입력 갱신
        if (IsInputReceived)
        {
            // Input accelerates movingVelocity by maxSpeed * accelerationSpeed per second and
            // clamps its length to maxSpeed. With moveSpeed 4, multiplier 1 and acceleration 3, it
            // gains up to 12 per second and caps at 4. Without input it decays toward zero at 30
            // per second.
            var maxSpeed         = moveSpeed * moveSpeedMultiplier;
            movingVelocity       += maxSpeed * accelerationSpeed * Time.deltaTime * (Vector3)Input;
            if(movingVelocity.sqrMagnitude > maxSpeed * maxSpeed)
                movingVelocity = movingVelocity.normalized * maxSpeed;
        }
        else
            movingVelocity   = Vector3.MoveTowards(movingVelocity, Vector3.zero, 30f * Time.deltaTime);

        // The result is the incoming velocity plus movingVelocity scaled by deltaTime.
        return currentVelocity + (movingVelocity * Time.deltaTime);
    }
    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();
        // Only the server flag is cleared here. The client-side trigger is reset in
        // OnRpcCancelCurrentAction.
        IsAttackingServerside   = false;
    }

    protected override void OnRpcCancelCurrentAction() 
    {
        base.OnRpcCancelCurrentAction();
        attackTrigger.SetValue(false);
    }

    [Header("Attack")]
    public Transform  shoulder;

    public Animator2D_Basic ballistaAnimator;
    private Trigger         attackTrigger = new Trigger();
    public int              bulletCount   = 1;

    public Transform  bulletFirePoint;
    public GameObject bulletPrefab;

    [Header("Move")]
    public float accelerationSpeed = 3f;
    Vector3      movingVelocity    = Vector3.zero;
    public override void OnStartHitFeedback(int hitLevel)
    {
        base.OnStartHitFeedback(hitLevel);
        // Only hits above level 1 stop flapping, while OnStopHitFeedback turns it back on whatever
        // the level was.
        if(hitLevel > 1)
            NetworkisFlapping = false;
    }
    public override void OnStopHitFeedback()
    {
        base.OnStopHitFeedback();
        NetworkisFlapping = true;
    }

    public void Attack()
    {
        IsAttackingServerside   = true;
        RpcAttack();

        // spawnYPos holds the actor's height. It is subtracted from the fire point and also passed
        // on as the bullet's height.
        var spawnYPos   = new Vector3(0f, TopdownActor.YPos);
        // Bullet 0 flies straight, and later bullets alternate sides in 12-degree steps, so 3
        // bullets fly at 0, -12 and +12. When bulletCount is even, every bullet after the first is
        // also shifted by -6, so 4 bullets fly at 0, -18, 6 and -30.
        var oddEven     = bulletCount % 2;
        for(int i = 0; i < bulletCount; i++)
        {
            float angular   = 0f;
            if(i > 0)
            {
                int oddEvenAngle= i % 2;
                angular         = 12 * ((i + 1) / 2) * (oddEvenAngle == 0 ? 1 : (-1));

                // 총알 갯수가 짝수 구간에서는 짝수 각도로 추가
                if(oddEven == 0)
                    angular     -= 6;
            }
            
            // Each bullet aims at a point 5 units from the fire point, along the shoulder angle
            // plus its offset.
            var deltaVector = BratavexUtility.GetVector3FromAngle(bulletFirePoint.eulerAngles.z + angular) * 5;
            var firePos     = bulletFirePoint.position - spawnYPos;
            var bullet = Bullet.Pool.Spawn(bulletPrefab, firePos, true, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage(), 0, 0.5f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), spawnYPos.y, firePos, firePos + deltaVector,
                null, null, 0f, EDamageElementalType.Lightning, true);
            // A positive ENHANCEDMINIBALLISTA stat on the leader makes each bullet fly at 0.75
            // speed, pierce tiles and home.
            if(NetworkLeader && NetworkLeader.GetCustomStatUnsafe("ENHANCEDMINIBALLISTA") > 0)
            {
                bullet.speedScale       = 0.75f;
                bullet.tileCollision    = Bullet.ETileCollision.Pierce;
                bullet.TurnOnHoming(true, null, 0.125f);
            }
        }
    }
    [ClientRpc]
    private void RpcAttack()
    {
        attackTrigger.SetValue(true);
    }

    public void FireBulletAnimation()
    {
    }

    public void EndAttackAnimation()
    {
        if(isServer)
        {
            IsAttackingServerside   = false;
        }
    }
    public override void UpdateFollowerTransparency(int ownerIndex)
    {
        base.UpdateFollowerTransparency(ownerIndex);

        int fastNess = 0;
        // Captain reads PartyMemberFX (default 1) and Human reads MyFX (default 0). Any other
        // owner index keeps 0.
        if (ownerIndex == (int)EPCType.Captain)
            fastNess    = OptionsBinding.Instance.Options.GetInt("PartyMemberFX", 1);
        else if (ownerIndex == (int)EPCType.Human)
            fastNess    = OptionsBinding.Instance.Options.GetInt("MyFX", 0);

        // Levels 1, 2 and 3 set the ballista sprite's alpha to 0.5, 0.15 and 0. A value of 0, or
        // any other value, leaves it opaque.
        switch (fastNess)
        {
            case 1:
                ballistaAnimator.SetColor(new Color(1f,1f,1f, 0.5f));
                break;
            case 2:
                ballistaAnimator.SetColor(new Color(1f,1f,1f, 0.15f));
                break;
            case 3:
                ballistaAnimator.SetColor(new Color(1f,1f,1f, 0f));
                break;
            default:
                ballistaAnimator.SetColor(new Color(1f,1f,1f));
                break;
        }
    }
}
