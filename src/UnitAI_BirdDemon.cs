/*
 * Drives the Bird Demon boss. While the boss is idle, appeared and not dashing, an interval timer
 * releases one pattern at a time from a queue that is refilled in stages: a fixed opening set,
 * then a single special, then larger shuffled sets. Patterns that need the boss arena read bounds
 * and prefab lists from the BossEnvironment_BirdDemon environment and fall back to positions
 * around the boss or the target when there is none. The death sequence moves through networked
 * trueDiePhase values 1 and 2, with a coroutine hosted on the environment that plays a farewell
 * speech before the true death. The skip path reaches the same end state at once. EnterAction
 * plays the appearance and two intro speeches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class UnitAI_BirdDemon : UnitAI_BossBasic
{
    [Header("Enter Speech")]
    public LocalizedString enter1Speech = new LocalizedString("BossSpeech_BirdDemon_Enter1");
    public LocalizedString enter2Speech = new LocalizedString("BossSpeech_BirdDemon_Enter2");

    public LocalizedString bye1Speeech = new LocalizedString("BossSpeech_BirdDemon_Die1");

    Unit_BirdDemon birdDemon;

    /// <summary>
    /// Pattern being run; -1 means the next one must be taken from patternList.
    /// </summary>
    private int currentPatternIndex = -1;

    [Header("Pattern")]
    public Timer patternIntervalTimer = new Timer(2, false, false);
    public List<int> patternList = new List<int>();

    [Header("Pattern Distance")]
    public float doubleAttackDistance = 2;
    public float spreadAttackDistance = 2;
    public float rangeAttackDistance = 7;
    public float tornadoAttackDistance = 7;
    /// <summary>
    /// Number of times patternList has been refilled, which selects which set is added next.
    /// </summary>
    int poolCount = 0;

    protected override void Awake()
    {
        base.Awake();
        birdDemon = Avatar as Unit_BirdDemon;
        // Starts the interval timer full so the first pattern can be chosen as soon as the boss is
        // idle and has appeared.
        patternIntervalTimer.Ratio = 1f;
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        // Patterns are only picked while the unit is idle, not dashing and fully appeared, so the
        // interval timer does not advance during attacks.
        if (birdDemon.patternState != Unit_BirdDemon.EPatternState.Idle)
            return;

        if (birdDemon.IsFastMoving)
            return;

        if (!birdDemon.IsAppeared)
            return;

        if (patternIntervalTimer.Update(Time.deltaTime))
        {
            // 최초 실행
            if (currentPatternIndex == -1)
            {
                // 목록이 없으면 갱신
                if (patternList.Count == 0)
                {
                    // Refill schedule: the first refill adds DoubleAttack, vortex dash and blade
                    // field in random order; the second adds only Tornado in the boss arena, or
                    // the blade field elsewhere.
                    if (poolCount == 0)
                    {
                        poolCount++;
                        patternList.Add(0);
                        patternList.Add(3);
                        patternList.Add(6);
                        patternList.Shuffle();
                    }
                    else if (poolCount == 1)
                    {
                        poolCount++;

                        if(Environment && Environment is BossEnvironment_BirdDemon)
                        {
                            patternList.Add(5); // Tornado
                        }
                        else
                        {
                            patternList.Add(6);
                        }
                    }
                    else
                    {
                        poolCount++;

                        patternList.Add(0);
                        patternList.Add(2);
                        patternList.Add(3);
                        patternList.Add(6);
                        // poolCount has already been incremented, so CircleBullet joins every
                        // other large set; for example the third refill makes it 3 (no
                        // CircleBullet) and the fourth makes it 4 (with CircleBullet).
                        if (poolCount % 2 == 0)
                        {
                            patternList.Add(1);
                        }
                        
                        if(Environment && Environment is BossEnvironment_BirdDemon)
                        {
                            patternList.Add(5); // Tornado
                        }
                        patternList.Shuffle();
                    }
                }

                currentPatternIndex = patternList[0];
                patternList.RemoveAt(0);
            }

            // 패턴 실행
            Vector2 direction = (Vector2)CurrentTarget.transform.position - (Vector2)transform.position;
            switch (currentPatternIndex)
            {
                // 더블 어택
                case 0:
                    {
                        // 거리에 따라 패턴이 달라짐.
                        if(direction.magnitude < doubleAttackDistance)
                        {
                            if(Random.Range(0, 2) == 0)
                            {
                                // CurrentTarget is checked so DoubleAttack gets null rather than
                                // throwing if the target is gone.
                                birdDemon.DoubleAttack(CurrentTarget ? CurrentTarget.transform : null);
                            }
                            else
                            {
                                birdDemon.RapidAttack();
                            }
                            
                            
                            currentPatternIndex = -1;
                        }
                        else
                        {
                            // Out of range: the boss dashes toward the target and DoubleAttack
                            // runs in the callback, which reads CurrentTarget again when it fires.
                            birdDemon.FastMove(CurrentTarget.transform.position, () =>
                            {
                                birdDemon.DoubleAttack(CurrentTarget ? CurrentTarget.transform : null);
                            }, 1);
                            currentPatternIndex = -1;
                        }
                        break;
                    }

                #region 원형탄막
                case 1:
                    {
                        birdDemon.CircleBullet();
                        currentPatternIndex = -1;
                        break;
                    }
                #endregion

                #region 탄막날리기
                // 탄막 날리기
                case 2:
                    {
                        birdDemon.RangeAttack(CurrentTarget.transform);
                        currentPatternIndex = -1;
                        break;
                    }
                #endregion

                #region 소용돌이 (보스존 중심)
                // 돌진하여 소용돌이
                case 3:
                    {
                        Vector2 originDirection = ((Vector2)CurrentTarget.transform.position);

                        if (Environment)
                        {
                            // In an arena the vortex dash goes to a random point within 4 units of
                            // the zone centre instead of to the target.
                            originDirection = (Vector2)Environment.BossZoneCenter + Random.insideUnitCircle * 4;
                        }

                        birdDemon.FastMove(originDirection,() =>
                        {
                            birdDemon.OuterTornado();
                        }, tornadoAttackDistance - 1);
                        currentPatternIndex = -1;
                        break;
                    }
                #endregion

                #region 스톰프
                case 4:
                    {
                        birdDemon.Stomp();
                        currentPatternIndex = -1;
                        break;
                    }
                #endregion

                #region 광역기
                case 5:
                    {
                        if (Environment)
                        {
                            BossEnvironment_BirdDemon e = Environment as BossEnvironment_BirdDemon;
                            if (e != null)
                            {
                                Vector2 originDirection = (Vector2)transform.position;
                                
                                if (Environment)
                                {
                                    originDirection = (Vector2)Environment.BossZoneCenter + Random.insideUnitCircle * 5;
                                }
                                // This local patternList is a new list of area-attack prefabs
                                // copied with ToList, separate from the pattern queue field it
                                // hides; the hard prefabs are added only when
                                // hardPatternActivated.
                                List<GameObject> patternList = e.areaAttackPatterns.ToList();
                                if (hardPatternActivated)
                                {
                                    patternList.AddRange(e.areaAttackPatterns_Hard);
                                }

                                birdDemon.Tornado(patternList, CurrentTarget, originDirection);
                            }
                        }

                        currentPatternIndex = -1;
                        break;
                    }
                #endregion

                #region 보스존 전체에 칼판 생성
                case 6:
                    {
                        if(Environment)
                        {
                            birdDemon.MeleeAttack(Environment.BossZoneBottomLeft, Environment.BossZoneTopRight);
                        }
                        else
                        {
                            // Without an arena the blade field covers a 10 by 10 square centred on
                            // the boss.
                            birdDemon.MeleeAttack(transform.position + new Vector3(-5,-5), transform.position + new Vector3(5, 5));
                        }
                        

                        currentPatternIndex = -1;
                        break;
                    }
                    #endregion
            }

            // Every case above resets the index, so the interval timer restarts after each
            // pattern.
            if (currentPatternIndex == -1)
            {
                patternIntervalTimer.Ratio = 0f;
            }
        }
    }

    // True Die
    [Header("True Die")]
    Coroutine dramaticDieCoroutine = null;
    /// <summary>
    /// Copies the arena's outer and inner corner positions into the unit before ReadyAppear, so the
    /// dramatic-death appearance uses this arena's bounds.
    /// </summary>
    public override void ActivateDramaticDie(BossEnvironment environment, Action beginDramaticDie, Action endDramaticDie)
    {
        base.ActivateDramaticDie(environment, beginDramaticDie, endDramaticDie);

        BossEnvironment_BirdDemon birdEnvironment = environment.GetComponent<BossEnvironment_BirdDemon>();

        birdDemon.outLB = birdEnvironment.outLB.position;
        birdDemon.outRT = birdEnvironment.outRT.position;
        birdDemon.innerLB = birdEnvironment.innerLB.position;
        birdDemon.innerRT = birdEnvironment.innerRT.position;
        birdDemon.ReadyAppear();
    }

    protected override void OnDeadlyState(DamageInstance damage)
    {
        base.OnDeadlyState(damage);

        // Phase 1 marks the deadly state; phase 2 is set just before DieTruly in both the
        // coroutine and the skip path.
        birdDemon.NetworktrueDiePhase = 1;
    }

    

    protected override void BeginDramaticDie()
    {
        base.BeginDramaticDie();

        // The coroutine runs on the environment's component, so it must be stopped through
        // Environment, as SkipDramaticDie does.
        dramaticDieCoroutine = Environment.StartCoroutine(DramaticDieCoroutine());
    }

    /// <summary>
    /// Brings the sequence straight to its end state: stops the coroutine if it is running, sets
    /// phase 2, removes the speech bubble and completes the death.
    /// </summary>
    public override void SkipDramaticDie()
    {
        base.SkipDramaticDie();

        if(dramaticDieCoroutine != null)
        {
            Environment.StopCoroutine(dramaticDieCoroutine);
        }
        dramaticDieCoroutine = null;

        birdDemon.NetworktrueDiePhase = 2;

        DestroyCurrentSpeechBubble();
        DramaticDieCompleted();
        DieTruly();
    }

    IEnumerator DramaticDieCoroutine()
    {
        yield return new WaitForSeconds(1.25f);

        CreateSpeechBubble(bye1Speeech.key);
        // The short wait before polling IsSpeaking gives the bubble time to start; without it the
        // loop could end at once.
        yield return new WaitForSeconds(0.33f);
        while (IsSpeaking())
        {
            yield return null;
        }
        yield return new WaitForSeconds(0.5f);

        birdDemon.NetworktrueDiePhase = 2;
        DieTruly();

        // DieTruly runs 1.2 s before DramaticDieCompleted; the skip path calls them in the
        // opposite order with no delay.
        yield return new WaitForSeconds(1.2f);
        DramaticDieCompleted();
        dramaticDieCoroutine = null;
    }

    public override void SkipEnterAction(UnitAvatar challenger)
    {
        base.SkipEnterAction(challenger);

        birdDemon.SkipAppear();
    }

    public override IEnumerator EnterAction(UnitAvatar challenger, int bossType)
    {
        yield return new WaitForSeconds(1);

        birdDemon.Appear();
        birdDemon.Aim(challenger.transform.position);

        yield return new WaitForSeconds(0.2f);

        // The first speech waits until the appear animation reports it has finished.
        while (!birdDemon.IsAppeared)
        {
            yield return null;
        }

        CreateSpeechBubble(enter1Speech.key);
        yield return new WaitForSeconds(0.33f);
        while(IsSpeaking())
        {
            yield return null;
        }
        CreateSpeechBubble(enter2Speech.key);
        yield return new WaitForSeconds(0.33f);
        while (IsSpeaking())
        {
            yield return null;
        }
        yield return new WaitForSeconds(0.2f);
    }
}
