/*
 * Controls a melee enemy that, while it has a target, alternates between a basic attack and a spin
 * attack. Each AI update first waits out any action the unit is performing, then advances the
 * current behaviour, then applies whatever movement type that behaviour left behind. A behaviour
 * chosen on one update is carried out on the next. An approach started by an out-of-range basic
 * attack stays in force until a later basic attack lands in range.
 */
using UnityEngine;

public class UnitAI_OinkChief : UnitAI_NewBasic
{
    private enum ECurrentBehaviour
    {
        None,
        BasicAttack,
        SpinAttack
    }

    public Timer basicAttackTimer = new Timer(1.5f);
    public Timer spinAttackTimer = new Timer(2.5f);

    private ECurrentBehaviour behaviour;
    private EApproachMovementType currentMovementType;

    private Unit_OinkChief chief;

    protected override void Awake()
    {
        base.Awake();

        chief = GetComponent<Unit_OinkChief>();
    }

    public override void CancelAction()
    {
        base.CancelAction();

        // Clearing the movement type makes the next update stop the unit instead of resuming an
        // approach.
        currentMovementType = EApproachMovementType.None;
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        // While the unit reports any action state other than None, neither the timers nor the
        // movement change.
        if(chief.actionState != Unit_OinkChief.EActionState.None)
        {
            return;
        }

        // The bonus is a percentage: a bonus of 50 gives 1.5, so the 1.5 s basic timer elapses
        // after 1.0 s of real time.
        var attackSpeed = (100 + Avatar.GetBonusAttackSpeed()) / 100.0f;
        var diff = (Vector2)CurrentTarget.transform.position - (Vector2)transform.position;

        switch (behaviour)
        {
            case ECurrentBehaviour.None:
                {
                    // Because of the else-if, the spin timer only advances on updates where the
                    // basic timer did not fire.
                    if(basicAttackTimer.Update(Time.deltaTime * attackSpeed))
                    {
                        behaviour = ECurrentBehaviour.BasicAttack;
                    }
                    else if (spinAttackTimer.Update(Time.deltaTime * attackSpeed))
                    {
                        behaviour = ECurrentBehaviour.SpinAttack;
                    }
                }
                break;
            case ECurrentBehaviour.BasicAttack:
                {
                    // Out of range, the attack is not retried: the unit starts approaching and the
                    // behaviour returns to None, so it must wait for the basic timer again.
                    if(diff.magnitude < 3.5f)
                    {
                        chief.BasicAttack();
                        currentMovementType = EApproachMovementType.None;
                    }
                    else
                    {
                        currentMovementType = EApproachMovementType.Closer;
                    }

                    behaviour = ECurrentBehaviour.None;
                }
                break;
            case ECurrentBehaviour.SpinAttack:
                {
                    chief.SpinAttack();

                    behaviour = ECurrentBehaviour.None;
                }
                break;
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
                    if(IsPathAvailable)
                    {
                        var pathDiff = (Vector2)CurrentPathNode - (Vector2)transform.position;

                        // Within 0.5 units of the current path node, the unit moves on to the next
                        // node and does not move this update. With no path, it heads straight at
                        // the target.
                        if(pathDiff.magnitude < 0.5f)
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
}
