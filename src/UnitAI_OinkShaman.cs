/*
 * Controls a ranged caster with a target. It casts its first magic charm whenever its cast timer
 * elapses, and keeps the target at a distance between roughly 9 and 10 units. Casting runs in a
 * coroutine, so movement keeps updating while a cast is held. Handlers on the skill controller's
 * cast events drop steering to zero for the duration of each cast and restore it afterwards. The
 * handlers are removed in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UnitAI_OinkShaman : UnitAI_NewBasic
{
    [Header("Magic")]
    public Timer skillCastTimer = new Timer(3.0f);
    public Timer channelingCompleteWaitTimer = new Timer(0.5f);

    private SkillController_NPC skillController;

    private bool isChanneling;
    private bool isMagicCasting;
    private EApproachMovementType currentMovementType;

    private Unit_OinkShaman avatar;

    protected override void Awake()
    {
        base.Awake();

        avatar = GetComponent<Unit_OinkShaman>();

        // A random start between 0 and 0.7 spreads out the first casts of several shamans spawned
        // together.
        skillCastTimer.Ratio = UnityEngine.Random.Range(0.0f, 0.7f);

        skillController = GetComponent<SkillController_NPC>();

        skillController.CastBeginEvent += HandleBeginCasting;
        skillController.CastEndEvent += HandleEndCasting;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        skillController.CastBeginEvent -= HandleBeginCasting;
        skillController.CastEndEvent -= HandleEndCasting;
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        // The bonus is a percentage: a bonus of 25 makes the 3.0 s cast timer elapse after 2.4 s.
        var attackSpeed = (100 + Avatar.GetBonusAttackSpeed()) / 100.0f;

        if(isChanneling)
        {
            return;
        }

        // No new cast or movement decision is made while an attack phase is in progress.
        if(Avatar.attackPhase != EMonsterAttackPhase.None)
        {
            return;
        }

        // isMagicCasting stops the timer from advancing until the running cast coroutine finishes.
        if (!isMagicCasting && skillCastTimer.Update(Time.deltaTime * attackSpeed))
        {
            isMagicCasting = true;
            // Later casts start from a ratio between 0 and 0.3, which varies the interval between
            // casts.
            skillCastTimer.Ratio = UnityEngine.Random.Range(0.0f, 0.3f);

            StartCoroutine(MagicCoroutine());
        }

        var diff = (Vector2)CurrentTarget.transform.position - (Vector2)transform.position;
        var distance = diff.magnitude;

        // The two thresholds form a hysteresis band. The shaman starts approaching beyond 10 units
        // and stops only once it is inside 9. For example, at 9.5 units an approaching shaman
        // keeps approaching, and a standing one keeps standing.
        if(currentMovementType == EApproachMovementType.Closer && distance < 9.0f)
        {
            currentMovementType = EApproachMovementType.None;
        }
        else if (distance > 10.0f)
        {
            currentMovementType = EApproachMovementType.Closer;
        }
        else if (currentMovementType != EApproachMovementType.Closer)
        {
            currentMovementType = EApproachMovementType.None;
        }

        switch (currentMovementType)
        {
            case EApproachMovementType.None:
                Avatar.Stop();
                break;
            case EApproachMovementType.Farther:
                Avatar.Move(-diff);
                break;
            case EApproachMovementType.Closer:
                {
                    if (IsPathAvailable)
                    {
                        var pathDiff = (Vector2)CurrentPathNode - (Vector2)transform.position;

                        // Path nodes count as reached within 0.25 units, a tighter margin than the
                        // other units here use.
                        if (pathDiff.magnitude < 0.25f)
                        {
                            MoveNextPathNode();
                        }
                        else
                        {
                            Avatar.Move(pathDiff);
                        }
                    }
                    else
                    {
                        Avatar.Move(diff);
                    }
                }
                break;
        }
    }

    public override void CancelAction()
    {
        base.CancelAction();

        isChanneling = false;
        // Restores full steering in case the action was cancelled while a cast had it set to zero.
        Avatar.steeringSpeed = 1.0f;
    }

    private void HandleBeginCasting()
    {
        Avatar.steeringSpeed = 0.0f;
    }

    private void HandleEndCasting()
    {
        Avatar.steeringSpeed = 1.0f;
    }

    private IEnumerator MagicCoroutine()
    {
        Debug.Log("Magic Coroutine");

        var magic = skillController.magicCharmsOnEachClient[0];

        skillController.CastStart(magic, Avatar.CurrentLookingPosition);

        yield return new WaitForSeconds(0.5f);

        skillController.CastStop();

        // Clearing the flag lets the cast timer run again on the next update.
        isMagicCasting = false;
    }
}
