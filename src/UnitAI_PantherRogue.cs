/*
 * Controls an agile melee enemy that draws one of three attacks at intervals and otherwise hovers
 * near its target. Patterns come from a bag of four entries — jump attack, dagger throw, and two
 * shadow attacks — drawn without replacement and refilled when empty. A chosen command persists
 * across updates until it is carried out. If the command is not executed in time,
 * forceShadowAttackTimer converts it into a shadow attack. Between commands, moveStopTimer spaces
 * out short retreats whenever the target gets too close.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnitAI_PantherRogue : UnitAI_NewBasic
{
    [Header("Panther Rogue")]
    public Timer patternIntervalTimer = new Timer(2.0f);
    public float fartherDistance = 1.75f;
    public Timer forceShadowAttackTimer = new Timer(4.0f);

    private Timer moveStopTimer = new Timer(1.0f, false, false);

    List<int> patterns = new List<int>();
    /// <summary>
    /// Holds the pending pattern index, or -1 when no pattern is pending. A new pattern is only
    /// drawn at -1.
    /// </summary>
    private int actionCommand = -1;

    [Header("Pattern : JumpAttack")]
    public float jumpAttackDistance = 2.0f;

    [Header("Pattern : Throw Dagger")]
    public float throwDaggerDistance = 3.5f;

    private Unit_PantherRogue panther;
    private EApproachMovementType currentMovementType;

    protected override void Awake()
    {
        base.Awake();

        panther = GetComponent<Unit_PantherRogue>();
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        // The AI pauses completely while an attack is playing or a jump attack is being readied.
        if(panther.IsAttacking || panther.IsJumpAttackReady)
        {
            return;
        }

        var attackSpeed = (100 + Avatar.GetBonusAttackSpeed()) / 100.0f;
        var diff = (Vector2)CurrentTarget.transform.position - (Vector2)transform.position;

        if (actionCommand == -1 && patternIntervalTimer.Update(Time.deltaTime * attackSpeed))
        {
            // The bag holds 0, 1, 2 and 2. Over each round of four draws, the shadow attack comes
            // up twice and the other two once each.
            if(patterns.Count == 0)
            {
                patterns.Clear();
                patterns.Add(0);
                patterns.Add(1);
                patterns.Add(2);
                patterns.Add(2);
            }

            actionCommand = ArrayExtensions.GetRandom(patterns);
            // Remove deletes only the first matching entry, so drawing 2 leaves the second 2 in
            // the bag.
            patterns.Remove(actionCommand);

            // Both timers restart when a command is chosen. The force timer therefore measures how
            // long this command has been pending.
            moveStopTimer.SetTimer(0.0f);
            forceShadowAttackTimer.SetTimer(0.0f);
        }

        switch (actionCommand)
        {
            case -1:
                if (currentMovementType == EApproachMovementType.None)
                {
                    // When idle, the rogue retreats only after moveStopTimer elapses and only if
                    // the target is closer than fartherDistance. Each retreat or stop draws a new
                    // duration of 0.75 to 1.25 s.
                    if (moveStopTimer.Update(Time.deltaTime) && diff.magnitude < fartherDistance)
                    {
                        currentMovementType = EApproachMovementType.Farther;
                        moveStopTimer.SetTimer(0.0f);
                        moveStopTimer.time = UnityEngine.Random.Range(0.75f, 1.25f);
                    }
                }
                else
                {
                    // A retreat ends once the target is 1.5 times fartherDistance away, which is
                    // 2.625 units with the default 1.75, or when the timer elapses.
                    if (diff.magnitude >= fartherDistance * 1.5f || moveStopTimer.Update(Time.deltaTime))
                    {
                        currentMovementType = EApproachMovementType.None;
                        moveStopTimer.SetTimer(0.0f);
                        moveStopTimer.time = UnityEngine.Random.Range(0.75f, 1.25f);
                    }
                }
                break;
            case 0: // Jump Attack
                {
                    // While isJumpAttack is false, the rogue keeps asking the unit to ready a
                    // jump. After that, it closes in and leaps once within jumpAttackDistance.
                    if(panther.isJumpAttack)
                    {
                        if (diff.magnitude <= jumpAttackDistance)
                        {
                            panther.JumpAttack(CurrentTarget);

                            actionCommand = -1;
                            currentMovementType = EApproachMovementType.None;
                        }
                        else
                        {
                            currentMovementType = EApproachMovementType.Closer;
                        }
                    }
                    else
                    {
                        panther.JumpAttackReadyStart();
                    }
                }
                break;
            case 1: // Throw Dagger
                // Beyond throwDaggerDistance, the rogue approaches, and the throw waits for a
                // later update in range.
                if (diff.magnitude <= throwDaggerDistance)
                {
                    panther.ThrowDagger(CurrentTarget);

                    actionCommand = -1;
                    currentMovementType = EApproachMovementType.None;
                }
                else
                {
                    currentMovementType = EApproachMovementType.Closer;
                }
                break;
            case 2: // Shadow Attack
                {
                    var direction = diff;
                    var distance = direction.magnitude;
                    var enable = true;

                    // The shadow attack needs a clear line to the target. The ray is cast only
                    // against the tile layer over the exact distance to the target.
                    if (Physics2D.Raycast(transform.position, direction.normalized, distance, CombatManager.TileLayerMask))
                    {
                        enable = false;
                    }

                    currentMovementType = EApproachMovementType.None;

                    if (!enable)
                    {
                        // When the line is blocked, the attack is dropped and the interval timer
                        // is restarted from zero, so the rogue waits a full interval before
                        // drawing again.
                        patternIntervalTimer.Ratio = 0.0f;
                    }
                    else
                    {
                        panther.ShadowAttack(CurrentTarget);
                    }

                    actionCommand = -1;
                }
                break;
        }

        switch (currentMovementType)
        {
            case EApproachMovementType.None:
                Avatar.Stop();
                break;
            case EApproachMovementType.Farther:
                {
                    Avatar.Move(-diff);
                }
                break;
            case EApproachMovementType.Closer:
                {
                    if (IsPathAvailable)
                    {
                        var pathDiff = (Vector2)CurrentPathNode - (Vector2)transform.position;

                        // Path nodes count as reached within 0.5 units, and the rogue then moves
                        // on to the next node. With no path, it moves straight at the target.
                        if (pathDiff.magnitude < 0.5f)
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

        // If a command has been pending for the 4 s force time, it becomes a shadow attack, which
        // takes effect on the next update. A jump already under way is ended first.
        if (actionCommand > -1 && forceShadowAttackTimer.Update(Time.deltaTime))
        {
            actionCommand = 2;

            if(panther.isJumpAttack)
            {
                panther.JumpAttackRunningEnd(false);
            }
        }
    }
}
