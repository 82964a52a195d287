/*
 * Runs the library guardian boss by picking one attack pattern at a time from a bag of pattern ids
 * and handing it to Unit_LibraryGuard. Patterns are drawn at random without replacement, and the
 * bag is refilled with all six ids once it is empty, so each full cycle uses every pattern once. A
 * separate timer adds an ordered explosion over the boss zone once the hard pattern is active.
 * While the unit reports any pattern state, no new pattern starts; the boss either chases during
 * the chakram pattern or stands still. Death runs in phases: the deadly state sets phase 1, and a
 * coroutine hosted on Environment later sets phase 2, calls DieTruly and then completes the
 * dramatic death.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>도서관 가디언</summary>
public class UnitAI_LibraryGuard : UnitAI_BossBasic
{
    private Unit_LibraryGuard unit;
    private BossEnvironment_LibraryGuard environment;

    public Timer patternQueueTimer = new Timer(2f);
    private List<int> patternQueue = new List<int>();
    public Timer orderedExplosionTimer = new Timer(12f);


    private Coroutine dramaticDieCoroutine;

    protected override void Awake()
    {
        base.Awake();
        unit = GetComponent<Unit_LibraryGuard>();

        // The first bag holds only patterns 0, 1 and 4, so the opening cycle uses those three
        // before the full set of six is available.
        if (patternQueue.Count == 0)
        {
            patternQueue.Add(0);
            patternQueue.Add(1);
            patternQueue.Add(4);
        }
    }
    

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        // Runs before the state check below, so explosions can overlap any pattern except the
        // zigzag bullets.
        if (orderedExplosionTimer.Update(Time.deltaTime))
        {
            if (unit.currentState != Unit_LibraryGuard.EState.ZigzagBullet && Environment && hardPatternActivated)
            {
                unit.PatternOrderedExplosion(Environment.BossZoneBottomLeft, Environment.BossZoneTopRight);
            }
        }
       

        if (unit.currentState != Unit_LibraryGuard.EState.None)
        {
            // In the chakram state the boss keeps walking toward the target; every other active
            // state holds it in place.
            if(unit.currentState == Unit_LibraryGuard.EState.Chakram)
            {
                unit.Move(CurrentTarget.transform.position - transform.position);
                return;
            }
            else
            {
                unit.Stop();
                return;
            }
        }

        unit.Stop();
        // The queue timer only advances while no pattern is running, so the 2 seconds count from
        // the end of the previous pattern.
        if (patternQueueTimer.Update(Time.deltaTime))
        {
            if(patternQueue.Count == 0)
            {
                patternQueue.Add(0);
                patternQueue.Add(1);
                patternQueue.Add(2);
                patternQueue.Add(3);
                patternQueue.Add(4);
                patternQueue.Add(5);
            }
            // Removing the drawn id makes the draw work like a shuffled bag; for example, after
            // drawing 3 from {0..5}, the next draw is from {0, 1, 2, 4, 5}.
            int random_index = UnityEngine.Random.Range(0, patternQueue.Count);
            int randomQueue = patternQueue[random_index];
            patternQueue.RemoveAt(random_index);

            // env stays null when Environment is missing or is not a BossEnvironment_LibraryGuard;
            // only the zigzag pattern needs the specific type.
            BossEnvironment_LibraryGuard env = null;
            if (Environment != null)
            {
                env = Environment as BossEnvironment_LibraryGuard;
            }

            switch (randomQueue)
            {
                case 1:
                    // Picks one of four diagonal quadrants, in order (+,+), (-,+), (-,-) and
                    // (+,-), with each component's size between 0.7 and 1.
                    int randomSpinDirection = UnityEngine.Random.Range(0, 4);
                    Vector2 randomSpinDashpos;
                    switch (randomSpinDirection)
                    {
                        case 0:
                            randomSpinDashpos = new Vector2(UnityEngine.Random.Range(0.7f, 1f), UnityEngine.Random.Range(0.7f, 1f)); 
                        break;
                        case 1:
                            randomSpinDashpos = new Vector2(UnityEngine.Random.Range(-1f, -0.7f), UnityEngine.Random.Range(0.7f, 1f));
                            break;
                        case 2:
                            randomSpinDashpos = new Vector2(UnityEngine.Random.Range(-1f, -0.7f), UnityEngine.Random.Range(-1f, -0.7f));
                            break;
                        default:
                            randomSpinDashpos = new Vector2(UnityEngine.Random.Range(0.7f, 1f), UnityEngine.Random.Range(-1f, -0.7f));
                            break;
                    }
                        unit.PatternSpinDash(randomSpinDashpos, CurrentTarget);
                    break;
                // The laser is aimed from a random point within 3 units of the boss zone centre,
                // or from the boss itself when there is no environment.
                case 2:
                    if (Environment)
                    {
                        unit.PatternLaser(CurrentTarget,
                            (Vector2)Environment.BossZoneCenter + UnityEngine.Random.insideUnitCircle * 3f);
                    }
                    else
                    {
                        unit.PatternLaser(CurrentTarget, transform.position);
                    }
                    break;
                case 3:
                    unit.PatternJumpAttack(3, CurrentTarget);
                    break;
                case 4:
                    Vector2 randompos = transform.position;
                    // Tries up to 100 points exactly 3 units from the target and keeps the first
                    // one where a 2.5 by 2 box overlaps no collider; if every try is blocked, the
                    // last candidate is used anyway.
                    for (int i = 0; i < 100; i++)
                    {
                        Vector2 myPos = CurrentTarget.transform.position;
                        randompos = myPos + UnityEngine.Random.insideUnitCircle.normalized * 3f;
                        var hit = Physics2D.OverlapBox(randompos, new Vector2(2.5f, 2), 0);
                        if (hit == null)
                        {
                            break;
                        }
                    }
                    unit.PatternChakram(randompos);
                    break;

                case 5:
                    unit.PatternFireBall(CurrentTarget.transform.position);
                    break;
                // Handles id 0, the zigzag volley between the environment's two zigzag points, and
                // falls back to a fireball when env is null.
                default:
                    if (env)
                    {
                        unit.PatternZigzagBullet(env.zigzagLeft, env.zigzagRight);
                    }
                    else
                    {
                        unit.PatternFireBall(CurrentTarget.transform.position);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// The entrance is a 1.5 second wait with no other action.
    /// </summary>
    public override IEnumerator EnterAction(UnitAvatar challenger, int bossType)
    {
        yield return new WaitForSeconds(1.5f);
    }

    protected override void OnDeadlyState(DamageInstance damage)
    {
        base.OnDeadlyState(damage);
        unit.NetworktrueDiePhase = 1;
    }
    /// <summary>
    /// The coroutine runs on Environment, so its handle must be stopped through the same object in
    /// SkipDramaticDie.
    /// </summary>
    protected override void BeginDramaticDie()
    {
        base.BeginDramaticDie();
        dramaticDieCoroutine = Environment.StartCoroutine(DramaticDieCoroutine());
    }
    /// <summary>
    /// Skipping stops the timed sequence and applies its end state at once; here
    /// DramaticDieCompleted runs before DieTruly, the reverse of the coroutine's order.
    /// </summary>
    public override void SkipDramaticDie()
    {
        base.SkipDramaticDie();
        if (dramaticDieCoroutine != null) Environment.StopCoroutine(dramaticDieCoroutine);
        dramaticDieCoroutine = null;
        unit.NetworktrueDiePhase = 2;
        DramaticDieCompleted();
        DieTruly();
    }
    /// <summary>
    /// After 3 seconds, sets phase 2 and dies; 1.2 seconds later, marks the dramatic death complete
    /// and clears the handle so a later skip does nothing to stop.
    /// </summary>
    IEnumerator DramaticDieCoroutine()
    {
        yield return new WaitForSeconds(3f);
        unit.NetworktrueDiePhase = 2;
        DieTruly();
        yield return new WaitForSeconds(1.2f);
        DramaticDieCompleted();

        dramaticDieCoroutine = null;
        yield break;
    }
}
