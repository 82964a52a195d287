/*
 * Drives the lizard demon boss. Once the boss has appeared and is idle, each AI update draws the
 * next attack from a shuffled bag of pattern numbers. It then either calls an action on the
 * Unit_LizardDemon directly or starts a coroutine that chains dashes before an action. The
 * coroutine handles and the in-and-out delay timer block new picks, and CancelAction clears those
 * handles so picks can resume. Separate overrides run the entrance, which calls Appear and then
 * waits for IsAppeared. They also run the dramatic death, which raises NetworktrueDiePhase from 1
 * to 2 before DieTruly and DramaticDieCompleted.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Unit_LizardDemon))]
public class UnitAI_LizardDemon : UnitAI_BossBasic
{
    public Unit_LizardDemon unit;

    [Header("True Die")]

    private Coroutine dramaticDieCoroutine;
    /// <summary>
    /// Gates each pattern pick once the other checks pass. The head smash case is the only one that
    /// sets its ratio after firing, to 0.5.
    /// </summary>
    public Timer patternTimer = new Timer(1.5f);

    /// <summary>
    /// Non-null while the matching coroutine runs, and OnAIUpdate_FoundEnemy picks nothing until
    /// both are null again. Each coroutine nulls its own handle as its last step.
    /// </summary>
    private Coroutine dashCoroutine;
    private Coroutine inAndOutCoroutine;

    /// <summary>
    /// Bag of pattern numbers consumed from the front and refilled and shuffled only when empty, so
    /// each number is drawn once per refill. Value 5 has no case of its own and reaches the default
    /// basic attack.
    /// </summary>
    public List<int> patternList = new List<int>();

    [Header("Speech")]
    public LocalizedString enter1Speech = new LocalizedString("BossSpeech_LizardDemon_Enter1");
    public LocalizedString enter2Speech = new LocalizedString("BossSpeech_LizardDemon_Enter2");
    public LocalizedString bye1Speeech = new LocalizedString("BossSpeech_LizardDemon_Die1");

    /// <summary>
    /// dashCount and dashInterval set the number of dashes in DashCoroutine (one more in hard mode)
    /// and the pause after each finished dash.
    /// </summary>
    [Header("Twister")]
    public int dashCount = 3;
    public float dashInterval = 0.5f;

    [Header("InAndOut")]
    public Timer inAndOutPatternDelayTimer = new Timer(1.0f);
    /// <summary>
    /// Pattern 4 first dashes to inAndOutTargetPosition when the boss is farther than this from it;
    /// otherwise it starts InAndOut where it stands.
    /// </summary>
    public float dashToCenterDistance = 5.0f ; 

    protected override void Start()
    {
        base.Start();
        // Starts the in-and-out delay timer at full ratio, unlike the zero that pattern 4 sets
        // after it runs.
        inAndOutPatternDelayTimer.Ratio = 1.0f;
    }

    public override void CancelAction()
    {
        base.CancelAction();
        // Stopping a coroutine skips its own last line that nulls the handle, so the handles are
        // nulled here; otherwise the pick gate in OnAIUpdate_FoundEnemy would stay closed.
        if(dashCoroutine!=null) StopCoroutine(dashCoroutine);
        dashCoroutine = null;
        if(inAndOutCoroutine!=null) StopCoroutine(inAndOutCoroutine);
        inAndOutCoroutine = null;
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        // The checks run in this order: boss visible, no unit action running, no pattern coroutine
        // running, then both timers. Because of the early returns, patternTimer only advances on
        // frames where the delay timer's Update returned true.
        if (!unit.IsAppeared)
        {
            return;
        }

        if (unit.currentAction != Unit_LizardDemon.EAction.None)
        {
            return;
        }

        if (dashCoroutine != null)
        {
            return;
        }

        if (inAndOutCoroutine != null)
        {
            return;
        }

        if (!inAndOutPatternDelayTimer.Update(Time.deltaTime))
        {
            return;
        }

        if (!patternTimer.Update(Time.deltaTime))
        {
            return;
        }

        // A refill builds 0, an optional 1, then 2, 3, 4 and 5. Pattern 1 is added only when
        // Environment is a BossEnvironment_LizardDemon, since it reads that type's area attack
        // objects.
        if (patternList.Count==0)
        {
            patternList.Add(0);
            if (Environment && Environment is BossEnvironment_LizardDemon)
            {
                patternList.Add(1);
            }
            patternList.Add(2);
            patternList.Add(3);
            patternList.Add(4);
            patternList.Add(5);
            patternList.Shuffle<int>();

            // Each refill also picks a new point up to 3 units from the boss zone center, which
            // pattern 4 and DashToCenterCoroutine use as the in-and-out spot.
            inAndOutTargetPosition = (Vector2)Environment.BossZoneCenter+UnityEngine.Random.insideUnitCircle*3.0f;
        }
        int pattern=patternList[0];
        patternList.RemoveAt(0);

        switch(pattern)
        {
            case 0:
                unit.HeadSmash();
                patternTimer.Ratio = 0.5f;
                break;
            case 1:
                {
                    if (!Environment)
                    {
                        break;
                    }
                    BossEnvironment_LizardDemon be = Environment as BossEnvironment_LizardDemon;
                    if (be==null)
                    {
                        break;
                    }

                    Vector3 pos0 = Environment.BossZoneBottomLeft;
                    Vector3 pos1 = Environment.BossZoneTopRight;

                    Vector3 center=Environment.BossZoneCenter;

                    // hard 패턴 활성화 시, 보스 어느 곳에서도 플레이어의 위치를 읽어들여 반대쪽 패턴을 쓴다.
                    List<int> availpatterns = new List<int>();
                    if (hardPatternActivated)
                    {
                        Vector2 playerposition = CurrentTarget.transform.position;
                        bool playerisabove = playerposition.y > center.y;
                        bool playerisright = playerposition.x > center.x;

                        if (playerisabove)
                        {
                            availpatterns.Add(4);
                        }
                        else
                        {
                            availpatterns.Add(5);
                        }
                        if (playerisright)
                        {
                            availpatterns.Add(2);
                        }
                        else
                        {
                            availpatterns.Add(3);
                        }
                    }

                    // Left (0) and right (1) are always candidates. In hard mode one vertical
                    // pattern (4 above, 5 below) and one horizontal pattern (2 right, 3 left) are
                    // added first. For a player above and right of center the list is 4, 2, 1, 0,
                    // and the int overload of Random.Range, whose upper bound is exclusive, can
                    // pick any of the four.
                    availpatterns.Add(1);
                    availpatterns.Add(0);
                    int index=availpatterns[Random.Range(0,availpatterns.Count)];

                    List<BoxCollider2D> boxes=new List<BoxCollider2D>();

                    // An index above 1 maps onto the hard array shifted by two, so 2 to 5 read
                    // areaAttackPatterns_Hard[0] to [3]. Every BoxCollider2D on or under the
                    // chosen object is passed to Sunken.
                    if (index>1)
                    {
                        // hard
                        boxes.AddRange(be.areaAttackPatterns_Hard[index-2].GetComponentsInChildren<BoxCollider2D>());
                    }
                    else
                    {
                        boxes.AddRange(be.areaAttackPatterns[index].GetComponentsInChildren<BoxCollider2D>());
                    }

                    // Sunken receives 0 for the left pattern, 1 for the right and -1 for every
                    // hard pattern.
                    int centersign=-1 ; // center
                    if (index==0)
                    {
                        // left
                        centersign = 0;
                    }
                    else if (index==1)
                    {
                        // right
                        centersign = 1;
                    }

                    unit.Sunken(pos0,pos1,centersign,boxes.ToArray(),CurrentTarget);
                }
                break;
            case 2:
                dashCoroutine = StartCoroutine(DashCoroutine());
                break;
            case 3:
                unit.Twister(CurrentTarget);
                break;
            case 4:
                {
                    // Both branches zero the delay timer. The far branch runs the dash and
                    // InAndOut inside a coroutine so the dash finishes first.
                    if (((Vector2)transform.position - inAndOutTargetPosition).magnitude> dashToCenterDistance)
                    {
                        inAndOutCoroutine = StartCoroutine(DashToCenterCoroutine());

                        inAndOutPatternDelayTimer.Ratio = 0.0f;
                    }
                    else
                    {
                        Vector3 pos0 = Environment.BossZoneBottomLeft;
                        Vector3 pos1 = Environment.BossZoneTopRight;

                        unit.InAndOut(pos0, pos1);

                        inAndOutPatternDelayTimer.Ratio = 0.0f;
                    }
                }
                break;
            default:
                unit.BasicAttack(true);
                break;
        }
    }

    private IEnumerator DashCoroutine()
    {
        // Hard mode adds one dash, so the default of 3 becomes 4. Each dash aims at the target's
        // position at that moment. The loop waits for the unit's action to return to None, then
        // pauses dashInterval, and a lost target ends the loop early.
        int dash=dashCount;
        if (hardPatternActivated)
        {
            dash++;
        }
        for (int i = 0; i < dash; i++)
        {
            if (!CurrentTarget)
            {
                break;
            }

            unit.Dash(CurrentTarget.transform.position,hardPatternActivated,true);

            while (true)
            {
                if (unit.currentAction != Unit_LizardDemon.EAction.None)
                {
                    yield return null;
                }
                else
                {
                    break;
                }
            }
            yield return new WaitForSeconds(dashInterval);
        }

        dashCoroutine = null;
    }

    /// <summary>
    /// Set on each bag refill, which always happens before the first pick.
    /// </summary>
    private Vector2 inAndOutTargetPosition = Vector2.zero;

    
    private IEnumerator DashToCenterCoroutine()
    {
        // This dash passes false for both flags, unlike the pattern-2 dashes. The wait loop holds
        // InAndOut until the dash action ends, plus a further 0.25 seconds.
        unit.Dash(inAndOutTargetPosition,false,false);

        while (true)
        {
            if (unit.currentAction != Unit_LizardDemon.EAction.None)
            {
                yield return null;
            }
            else
            {
                break;
            }
        }

        yield return new WaitForSeconds(0.25f);

        Vector3 pos0 = Environment.BossZoneBottomLeft;
        Vector3 pos1 = Environment.BossZoneTopRight;

        unit.InAndOut(pos0,pos1);

        inAndOutCoroutine = null;
    }

    public override void ActivateDramaticDie(BossEnvironment environment,System.Action beginDramaticDie,System.Action endDramaticDie)
    {
        base.ActivateDramaticDie(environment, beginDramaticDie, endDramaticDie);

        unit.ReadyAppear();
    }

    protected override void OnDeadlyState(DamageInstance damage)
    {
        base.OnDeadlyState(damage);

        // Phase 1 marks the deadly state; the dramatic death sequence or its skip later raises it
        // to 2.
        unit.NetworktrueDiePhase = 1;
        unit.SetDeadlyState();
    }

    protected override void BeginDramaticDie()
    {
        base.BeginDramaticDie();
        // The coroutine runs on Environment, so SkipDramaticDie must stop it there as well. It
        // keeps running even if this boss object is deactivated.
        dramaticDieCoroutine = Environment.StartCoroutine(DramaticDieCoroutine());
    }

    public override void SkipDramaticDie()
    {
        base.SkipDramaticDie();

        // The skip reaches the same end state at once: phase 2, DieTruly and DramaticDieCompleted.
        // It also removes the speech bubble and calls DramaticDieCompleted before DieTruly.
        if (dramaticDieCoroutine!=null)
        {
            Environment.StopCoroutine(dramaticDieCoroutine);
        }
        dramaticDieCoroutine = null;

        unit.NetworktrueDiePhase = 2;
        DestroyCurrentSpeechBubble();
        DramaticDieCompleted();
        DieTruly();
    }

    private IEnumerator DramaticDieCoroutine()
    {
        // The sequence waits 1.25 s before the true death, then 1.2 s more before completion, 2.45
        // s in total.
        yield return new WaitForSeconds(1.25f);
        unit.NetworktrueDiePhase = 2;

        DieTruly();
        yield return new WaitForSeconds(1.2f);

        DramaticDieCompleted();
        dramaticDieCoroutine = null;
   }

    public override void SkipEnterAction(UnitAvatar challenger)
    {
        base.SkipEnterAction(challenger);
        unit.SkipAppear();
    }

    public override IEnumerator EnterAction(UnitAvatar challenger,int bossType)
    {
        // Waits 0.5 s, starts the appearance facing the challenger, then polls IsAppeared each
        // frame and holds a final 1.0 s.
        yield return new WaitForSeconds(0.5f);
        unit.Appear();
        unit.Aim(challenger.transform.position);

        yield return new WaitForSeconds(0.2f);
        while(true)
        {
            if (!unit.IsAppeared)
            {
                yield return null;
            }
            else
            {
                break;
            }
        }

        yield return new WaitForSeconds(1.0f);
    }
}
