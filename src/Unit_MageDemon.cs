/*
 * Drives a unit that makes one aimed attack and teleports, with the server owning the state and
 * Mirror client RPCs playing the visuals. StartAttack locks movement and calls RpcAttack, which
 * fires the animation trigger and shows a warning line. FireAnimation then creates the hit, and
 * EndAttackAnimation unlocks movement. Blink hides the body and makes the unit invulnerable.
 * Update finishes the blink when blinkTimer completes: it moves the unit and sends
 * RpcCreateFxAndSound with the old position so clients can draw a trail.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;

public class Unit_MageDemon : UnitAvatar
{
    public bool IsAttacking { get; private set; }
    public bool IsBlinking { get; private set; }

    [Header("Attack")]
    public NewWeaponFireData fireData;

    [Header("Blink")]
    public GameObject     blinkFxPrefab;
    public StudioEventEmitter blinkBeginSoundEvent;
    public StudioEventEmitter blinkEndSoundEvent;

    protected override void Update()
    {
        base.Update();

        // 공격 경고 방향 업데이트
        if(warningInstance)
        {
            // While the warning is spawned, it is re-aimed every frame on every peer, from the
            // unit to 2 units toward the look position. Once it has despawned, the reference is
            // dropped so later frames skip this block.
            if(warningInstance.IsSpawned)
            {
                Vector3 dirToMouse = (Vector3)CurrentLookingPosition - transform.position;
                warningInstance.SetFromTo(transform.position, transform.position + dirToMouse.normalized * 2f);
            }
            else
                warningInstance = null;
        }

        // 서버만
        if(isServer == false)
            return;

        // 순간이동
        if(IsBlinking)
        {
            // Blink resets this timer to 0 and the timer was constructed with 0.3. Until it
            // reports completion, the body stays hidden and the unit stays invulnerable.
            if(blinkTimer.Update(Time.deltaTime))
            {
                IsBlinking = false;
                TopdownActor.bodyRenderer.enabled = true;
                TopdownActor.Shadow.SpriteRenderer.enabled = true;

                // The position is captured before SetPosition so clients receive the start of the
                // trail. The end of the trail is the unit's position when the RPC runs.
                Vector3 prevPos = transform.position;
                StopInvulnerable();
                SetPosition(blinkTargetPosition, false);
                RpcCreateFxAndSound(prevPos);
            }
        }
    }
    [ClientRpc]
    public void RpcCreateFxAndSound(Vector3 prevPos)
    {
        // Re-enables the renderers that RpcCreateBlinkBeginFxAndSound hid.
        TopdownActor.bodyRenderer.enabled = true;
        TopdownActor.Shadow.SpriteRenderer.enabled = true;
        // 2. Fx
        if(blinkEndSoundEvent)
            blinkEndSoundEvent.Play();
        SpriteFx.Pool.Spawn(blinkFxPrefab, transform.position).SetBodyYPos(TopdownActor.CenterYPos);
        // Spawns one silhouette per 1.25 units travelled. A 5-unit blink gives (int)4.0 = 4
        // silhouettes at lerp 0, 0.25, 0.5 and 0.75 from the new position back toward prevPos.
        // Under 1.25 units the count is 0, so the loop and its division by count never run.
        int count = (int)(Vector3.Distance(prevPos, transform.position) * 0.8f);
        for(int i = 0; i < count; i++)
        {
            var silh = SilhouetteFx.Pool.Spawn(Vector3.Lerp(transform.position, prevPos, (float)i / count));
            silh.SetSprite(TopdownActor.bodyRenderer.sprite, Color.white, transform.localScale, 0.4f);
        }
    }

    private Trigger attackAnimationTrigger = new Trigger();
    private Timer   blinkTimer             = new Timer(0.3f);
    Vector3         blinkTargetPosition    = Vector3.zero;

    [Header("공격 경고 시간")]
    public float attackWarningTime = 0.5f;

    private UI_AOEWarning_RangeAttackLine warningInstance;

    /// <summary>
    /// Adds this unit's edges to the base list: input chooses between IDLE and MOVE, the attack
    /// trigger enters ATTACK from either state, and ATTACK returns to IDLE with an always-true
    /// criterion.
    /// </summary>
    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        var list = base.SetAnimationTransition();

        list.Add(new FSMTransitionMetadata("IDLE", "MOVE"  , new FSMTransitionCriteria(()=> IsAvailableMoveByInput), false));
        list.Add(new FSMTransitionMetadata("MOVE", "IDLE"  , new FSMTransitionCriteria(()=>!IsAvailableMoveByInput), false));

        list.Add(new FSMTransitionMetadata("MOVE", "ATTACK", new FSMTransitionCriteria(attackAnimationTrigger.IsTriggered), false));
        list.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(attackAnimationTrigger.IsTriggered), false));
        list.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(()=> true), true));

        return list;
    }
    public override void CancelCurrentAction()
    {
        // EndAttackAnimation runs first so the server resets IsAttacking, CanMove and attackPhase
        // before the base cancel. On clients it returns early, and only the warning cleanup below
        // applies.
        EndAttackAnimation();
        base.CancelCurrentAction();
        if(warningInstance != null)
        {
            warningInstance.Despawn();
            warningInstance = null;
        }

    }

    public void StartAttack()
    {
        if(isServer == false)
            return;


        // 진행중인 공격이 없는 경우에만 시도
        if(IsAttacking == false)
        {
            // The unit stays held in place until EndAttackAnimation or CancelCurrentAction clears
            // IsAttacking. A second call while attacking does nothing.
            Stop();
            IsAttacking = true;
            CanMove     = false;
            attackPhase = EMonsterAttackPhase.Ready;

            RpcAttack();
        }
    }
    [ClientRpc]
    public void RpcAttack()
    {
        attackAnimationTrigger.SetValue(true);
        // Any older warning is despawned first, so at most one line is tracked per unit.
        if(warningInstance != null)
        {
            warningInstance.Despawn();
            warningInstance = null;
        }

        // 공격 경고 생성 (자기 위치로부터 조준 방향으로)
        if(CombatManager.Instance == null || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            // The line is shown only when there is no CombatManager or it allows warnings for this
            // unit. It is 2 units long and lasts attackWarningTime.
            var dirToMouse  = (Vector3)CurrentLookingPosition - transform.position;
            warningInstance = AOEWarningFactory.CreateAoe_RangeAttackLine(transform.position, transform.position + dirToMouse.normalized * 2f, AOEWarningFactory.HostileWarningColor, attackWarningTime);
        }
    }
    public void Blink(Vector3 position)
    {
        if(isServer == false)
            return;

        // A blink already in progress ignores new calls, so blinkTargetPosition cannot change
        // mid-blink.
        if(IsBlinking)
            return;

        IsBlinking = true;
        // Resetting to 0 restarts the countdown that Update advances on the server.
        blinkTimer.SetTimer(0f);
        blinkTargetPosition = position;

        StartInvulnerable();
        // The body is hidden on the server here. Clients hide it in the blink begin Rpc.
        TopdownActor.bodyRenderer.enabled  = false;
        TopdownActor.Shadow.SpriteRenderer.enabled = false;

        RpcCreateBlinkBeginFxAndSound();
    }
    [ClientRpc]
    public void RpcCreateBlinkBeginFxAndSound()
    {
        TopdownActor.bodyRenderer.enabled  = false;
        TopdownActor.Shadow.SpriteRenderer.enabled = false;
        SpriteFx.Pool.Spawn(blinkFxPrefab, transform.position).SetBodyYPos(TopdownActor.CenterYPos);

        if(blinkBeginSoundEvent)
            blinkBeginSoundEvent.Play();
    }
    private Timer blinkTailFxTimer = new Timer(1f);

    // 공격 애니메시션 종료 직후 호출
    public void EndAttackAnimation()
    {
        if(isServer == false)
            return;
        // If no attack is in progress, for example after a cancel, CanMove and attackPhase are
        // left as they are.
        if(IsAttacking)
        {
            // 공격 중 상태 초기화
            CanMove       = true;
            IsAttacking   = false;
            attackPhase   = EMonsterAttackPhase.None;
        }
    }

    public void FireAnimation()
    {
        if(isServer == false)
            return;
        // A fire call after the attack was cancelled or ended creates no hit.
        if(IsAttacking)
        {
            // A fresh list is made for each shot and passed to CreateAttack as its shared target
            // collection.
            List<CombatBehaviour> sharedTarget = new List<CombatBehaviour>();
            fireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this, transform.position, CurrentLookingPosition,
                0.25f, null, sharedTarget, 1f, null, false, 0f, 1f, 0);
            // Only the phase advances here. Movement stays locked until EndAttackAnimation runs.
            attackPhase = EMonsterAttackPhase.EndOfAttack;
        }
    }
}
