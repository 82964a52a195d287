/*
 * Drives a boss that picks its next attack from a shuffled pattern pool and then either walks into
 * range or fast-moves to a launch point. Each frame, OnAIUpdate_FoundEnemy first waits on
 * patternIntervalTimer, scaled by attack speed, to draw a pattern into actionCommand; -1 means no
 * pattern is pending and the boss only keeps its distance. When demonBook.bossEnvironmentOnServer
 * is null, the boss approaches the target until the pattern's range is met. Otherwise it calls
 * StartFastMove and hands the pattern over as the move's callback. actionCommand and
 * currentMovementType carry over between frames, and each launched pattern resets them to -1 and
 * None.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnitAI_DemonBook : UnitAI_NewBasic
{
    [Header("Demon Book")]
    public Timer patternIntervalTimer = new Timer(2f);
    /// <summary>
    /// The idle boss backs away when the target is closer than this; backing off ends at 1.5 times
    /// this value, which is 2.625 with the default 1.75.
    /// </summary>
    public float fartherDistance = 1.75f;

    private Unit_DemonBook demonBook;
    /// <summary>
    /// Paces idle movement: it delays each check for backing off and caps how long a backing-off
    /// run lasts. Its length is re-rolled between 0.75 and 1.25 each time the movement state
    /// switches.
    /// </summary>
    private Timer moveStopTimer = new Timer(1f, false, false);
    /// <summary>
    /// Pool of pattern ids drawn without replacement and refilled once empty.
    /// </summary>
    private List<int> patterns = new List<int>();
    /// <summary>
    /// Pending pattern id, 0 to 4 as labelled in the switch cases, or -1 while none is pending.
    /// </summary>
    private int actionCommand = -1;

    [Header("Pattern : Smash")]
    public float smashAttackDistance = 2f;

    [Header("Pattern : Push")]
    public float pushAttackDistance = 4f;

    [Header("Pattern : Dash")]
    public float dashAttackDistance = 2f;

    [Header("Pattern : Packman")]
    public float packmanAttackDistance = 4f;

    private EApproachMovementType currentMovementType;
    protected override void Awake()
    {
        base.Awake();
        demonBook = GetComponent<Unit_DemonBook>();
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();
        // While the boss reports it cannot attack, the method returns before any Move or Stop
        // call, so nothing is drawn or steered this frame.
        if (demonBook.CanAttack == false)
            return;

        // Vector from the boss to the target in the 2D plane; its magnitude is the range compared
        // against every attack distance.
        Vector2 avatarDistance = (Vector2)(CurrentTarget.transform.position - transform.position);
        if (actionCommand == -1)
        {
            // Bonus attack speed is a percentage added to 100. For example, a bonus of 50 gives
            // 1.5, so the 2-second interval is reached after about 1.33 seconds of real time.
            float attackSpeed = (100 + Avatar.GetBonusAttackSpeed()) / 100f;
            if (patternIntervalTimer.Update(Time.deltaTime * attackSpeed))
            {
                // Refilling only when empty makes the draws work like a bag: in every eight draws,
                // Smash, Push and Dash come twice each and CirclePush and Packman once each.
                if (patterns.Count == 0)
                {
                    patterns.Clear();
                    patterns.Add(0);
                    patterns.Add(0);
                    patterns.Add(1);
                    patterns.Add(1);
                    patterns.Add(2);
                    patterns.Add(3);
                    patterns.Add(3);
                    patterns.Add(4);
                }

                actionCommand = patterns.GetRandom();
                // List.Remove takes out only the first matching entry, so a pattern listed twice
                // stays available once more.
                patterns.Remove(actionCommand);

                moveStopTimer.SetTimer(0);
            }
        }
        if (demonBook.bossEnvironmentOnServer == null)
        {


            switch (actionCommand)
            {
                case -1:
                    #region 일반 무브먼트
                    // While idle, each time moveStopTimer returns true the boss starts backing
                    // away if the target is closer than fartherDistance.
                    if (currentMovementType == EApproachMovementType.None)
                    {
                        if (moveStopTimer.Update(Time.deltaTime))
                        {
                            if (avatarDistance.magnitude < fartherDistance)
                            {
                                currentMovementType = EApproachMovementType.Farther;
                                moveStopTimer.SetTimer(0);
                                moveStopTimer.time = UnityEngine.Random.Range(0.75f, 1.25f);
                            }
                        }
                    }
                    else
                    {
                        // Backing away stops once the target is 1.5 times fartherDistance away or
                        // when moveStopTimer runs out, whichever comes first.
                        if (avatarDistance.magnitude >= fartherDistance * 1.5f || moveStopTimer.Update(Time.deltaTime))
                        {
                            currentMovementType = EApproachMovementType.None;
                            moveStopTimer.SetTimer(0);
                            moveStopTimer.time = UnityEngine.Random.Range(0.75f, 1.25f);
                        }
                    }
                    #endregion
                    break;

                case 0:    //Smash
                    // Smash, Push, Dash and Packman keep the state at Closer until the target is
                    // within their own distance; the pattern then fires and the state returns to
                    // idle.
                    if (avatarDistance.magnitude <= smashAttackDistance)
                    {
                        demonBook.SmashPattern();
                        actionCommand = -1;
                        currentMovementType = EApproachMovementType.None;
                    }
                    else
                    {
                        currentMovementType = EApproachMovementType.Closer;
                    }
                    break;

                case 1:    //Push
                    if (avatarDistance.magnitude <= pushAttackDistance)
                    {
                        demonBook.PushPattern();
                        actionCommand = -1;
                        currentMovementType = EApproachMovementType.None;
                    }
                    else
                    {
                        currentMovementType = EApproachMovementType.Closer;
                    }
                    break;

                case 2:    //CirclePush
                    // CirclePush has no range check and fires on the frame it is drawn.
                    demonBook.CirclePushPattern();
                    actionCommand = -1;
                    currentMovementType = EApproachMovementType.None;
                    break;

                case 3:    //Dash
                    if (avatarDistance.magnitude <= dashAttackDistance)
                    {
                        demonBook.DashPattern();
                        actionCommand = -1;
                        currentMovementType = EApproachMovementType.None;
                    }
                    else
                    {
                        currentMovementType = EApproachMovementType.Closer;
                    }
                    break;

                case 4:     //Packman
                    if (avatarDistance.magnitude <= packmanAttackDistance)
                    {
                        demonBook.PackmanMovePattern();
                        actionCommand = -1;
                        currentMovementType = EApproachMovementType.None;
                    }
                    else
                    {
                        currentMovementType = EApproachMovementType.Closer;
                    }
                    break;

            }
            if (actionCommand != 2)
            {
                switch (currentMovementType)
                {
                    case EApproachMovementType.None:
                        Avatar.Stop();
                        break;
                    case EApproachMovementType.Farther:
                        Avatar.Move(-avatarDistance);
                        break;
                    case EApproachMovementType.Closer:
                        // With a path, the boss steers to the current path node. Within 0.5 units
                        // the node is advanced and the method returns, so no Move is issued on
                        // that frame.
                        if (IsPathAvailable)
                        {
                            Vector2 d = (Vector2)(CurrentPathNode - transform.position);
                            if (d.magnitude < 0.5f)
                            {
                                MoveNextPathNode();
                                return;
                            }
                            Avatar.Move((Vector2)d);
                        }
                        else
                            Avatar.Move(avatarDistance);

                        break;
                }
            }
        }
        else
        {
            // With a boss environment the boss never walks into range: idle frames only stand
            // still or back away, and any drawn pattern is launched at once.
            switch (actionCommand)
            {
                case -1:
                    #region 일반 무브먼트
                    if (currentMovementType == EApproachMovementType.None)
                    {
                        if (moveStopTimer.Update(Time.deltaTime))
                        {
                            if (avatarDistance.magnitude < fartherDistance)
                            {
                                currentMovementType = EApproachMovementType.Farther;
                                moveStopTimer.SetTimer(0);
                                moveStopTimer.time = UnityEngine.Random.Range(0.75f, 1.25f);
                            }
                        }
                    }
                    else
                    {
                        if (avatarDistance.magnitude >= fartherDistance * 1.5f || moveStopTimer.Update(Time.deltaTime))
                        {
                            currentMovementType = EApproachMovementType.None;
                            moveStopTimer.SetTimer(0);
                            moveStopTimer.time = UnityEngine.Random.Range(0.75f, 1.25f);
                        }
                    }
                    #endregion

                    // Only None and Farther are handled here, so no Move or Stop is issued while
                    // the state is Closer.
                    switch (currentMovementType)
                    {
                        case EApproachMovementType.None:
                            Avatar.Stop();
                            break;
                        case EApproachMovementType.Farther:
                            Avatar.Move(-avatarDistance);
                            break;
                    }
                    break;

                default:
                    {
                        // Direction from the target toward the environment's position; launch
                        // points lie along it. For example, with the environment 5 units to the
                        // target's right, a Smash starts 2 units to the target's right.
                        Vector3 dirBossToPlayer = demonBook.bossEnvironmentOnServer.transform.position - CurrentTarget.transform.position;

                        switch (actionCommand)
                        {
                            case 0:    //Smash
                                // The pattern is passed to StartFastMove as a callback instead of
                                // being called here.
                                demonBook.StartFastMove(CurrentTarget.transform.position + dirBossToPlayer.normalized * smashAttackDistance, () =>
                                {
                                    demonBook.SmashPattern();
                                });
                                break;

                            case 1:    //Push
                                demonBook.StartFastMove(CurrentTarget.transform.position + dirBossToPlayer.normalized * pushAttackDistance, () =>
                                {
                                    demonBook.PushPattern();
                                });
                                break;

                            case 2:    //CirclePush
                                // CirclePush moves to the environment's position itself rather
                                // than to a point near the target.
                                demonBook.StartFastMove(demonBook.bossEnvironmentOnServer.transform.position, () =>
                                {
                                    demonBook.CirclePushPattern();
                                });
                                break;

                            case 3:    //Dash
                                demonBook.StartFastMove(CurrentTarget.transform.position + dirBossToPlayer.normalized * dashAttackDistance, () =>
                                {
                                    demonBook.DashPattern();
                                });
                                break;

                            case 4:     //Packman
                                demonBook.StartFastMove(CurrentTarget.transform.position + dirBossToPlayer.normalized * packmanAttackDistance, () =>
                                {
                                    demonBook.PackmanMovePattern();
                                });
                                break;

                        }
                    }

                    // The command is cleared on the same frame the fast move starts, so the next
                    // frame goes through the idle case.
                    actionCommand = -1;
                    currentMovementType = EApproachMovementType.None;
                    break;
            }
        }
    }
}
