/*
 * Runs a boss fight with a target. Each update it keeps optional per-pattern limit timers and a
 * gravity explosion ticking, then, once no animation or pattern is running, uses the main timer to
 * start one pattern coroutine. The chosen coroutine sets isPatternDoing and clears it when
 * finished, and that flag is what holds off the next pattern. CancelAction stops the running
 * coroutine and clears the flag. The file also covers the scripted entrance, which walks to a
 * marked point and then speaks, and the death flow, which depends on a global "WolfEvent" switch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UnitAI_OinkKing : UnitAI_BossBasic
{
    [Header("Say")]
    public LocalizedString[] enterSays = new LocalizedString[]
    {
        new LocalizedString("")
    };
    public LocalizedString dieSay = new LocalizedString("");

    [Header("Main Pattern")]
    public Timer mainPatternTimer = new Timer(2.0f);

    public Timer pattern0LimitTimer = new Timer(1.12f);
    public Timer pattern1LimitTimer = new Timer(1.12f);

    /// <summary>
    /// Forces the very first pattern to be index 0.
    /// </summary>
    private bool firstPattern = true;

    [Header("Gravity Explosion")]
    public Timer gravityExplosionTimer = new Timer(6.0f);

    /// <summary>
    /// Holds the index of the previous pattern so the picker does not repeat it. It starts at -1,
    /// so the first roll is always accepted.
    /// </summary>
    private int lastPatternIdx = -1;

    /// <summary>
    /// These flags are set while a walking phase of pattern 0 or 1 runs. Each update then feeds
    /// time into that pattern's limit timer, capping the walk at about 1.12 s.
    /// </summary>
    private bool checkPattern0;
    private bool checkPattern1;
    /// <summary>
    /// True during the summon cast. It points the aim along the movement direction and blocks the
    /// gravity explosion.
    /// </summary>
    private bool summonCasting;

    private Unit_OinkKing oinkKing;
    private SkillController skillController;

    private bool isPatternDoing = false;
    private Coroutine currentPatternCoroutine;

    protected override void Awake()
    {
        base.Awake();

        oinkKing = GetComponent<Unit_OinkKing>();
        skillController = GetComponent<SkillController>();
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        if(summonCasting)
        {
            // Aims 3 units ahead along the rigidbody's current direction. This runs before the
            // dramatic-dying check.
            Avatar.ForceAimToPosition(transform.position + new Vector3(Avatar.TopdownRigidbody.Direction * 3.0f, 0.0f));
        }

        if (IsDramaticDying)
        {
            return;
        }

        if (checkPattern0)
        {
            pattern0LimitTimer.AddTimer(Time.deltaTime);
        }

        if(checkPattern1)
        {
            pattern1LimitTimer.AddTimer(Time.deltaTime);
        }

        // The && chain means the explosion timer only advances when there is a target and no
        // summon is casting. It still advances outside hard mode, so it may already be elapsed
        // when hard mode begins.
        if(CurrentTarget && !summonCasting && gravityExplosionTimer.Update(Time.deltaTime) && hardPatternActivated && Avatar.hp / Avatar.MaxHp < 0.9f)
        {
            oinkKing.GravityBallExplosion(1, CurrentTarget);
        }

        if (oinkKing.CurrentAction != Unit_OinkKing.EAnimation.None)
        {
            return;
        }

        if(isPatternDoing)
        {
            return;
        }

        var attackSpeed = 1.0f;

        if(hardPatternActivated) // Hard mode is 24% faster than normal mode.
        {
            attackSpeed = 1.24f;
        }

        // In hard mode the 2.0 s main timer advances 1.24 times as fast, so it elapses after about
        // 1.61 s.
        if (mainPatternTimer.Update(Time.deltaTime * attackSpeed))
        {
            int idx;

            do
            {
                if(firstPattern)
                {
                    firstPattern = false;
                    idx = 0;
                }
                else
                {
                    // The integer Range excludes its upper bound, giving 0 or 1. Together with the
                    // repeat check, indices 0 and 1 alternate once the first pattern is over.
                    idx = UnityEngine.Random.Range(0, 2);
                }

                if (idx > 1)
                {
                    idx = 1;
                }
            }

            while(lastPatternIdx == idx);


            // Pattern 0 becomes the summon with probability 0.7777, but only when the boss has no
            // followers and is below 90% health.
            if(idx == 0 && UnityEngine.Random.Range(0.0f, 1.0f) < 0.7777f && Avatar.FollowersCount == 0 && Avatar.hp / Avatar.MaxHp < 0.9f)
            {
                idx = 3;
            }

            isPatternDoing = true;

            switch (idx)
            {
                case 1:
                    currentPatternCoroutine = StartCoroutine(Pattern1Coroutine());
                    break;
                case 2:
                    currentPatternCoroutine = StartCoroutine(Pattern1Coroutine());
                    break;
                case 3:
                    currentPatternCoroutine = StartCoroutine(PatternCoroutine_SummonMagic());
                    // After a summon, the main timer is restarted from a ratio of 0.5 instead of
                    // wherever Update left it.
                    mainPatternTimer.Ratio = 0.5f;
                    break;
                default:
                    currentPatternCoroutine = StartCoroutine(Pattern0Coroutine());
                    break;
            }

            // Storing 3 here means the next roll accepts either 0 or 1.
            lastPatternIdx = idx;
        }
    }

    public override void CancelAction()
    {
        base.CancelAction();

        if (isPatternDoing)
        {
            // Ends the running pattern partway through. This also leaves its own cleanup at the
            // end unrun.
            StopCoroutine(currentPatternCoroutine);

            currentPatternCoroutine = null;
            isPatternDoing = false;
        }

        summonCasting = false;
    }

    public override void ActivateDramaticDie(BossEnvironment environment, Action beginDramaticDie, Action endDramaticDie)
    {
        base.ActivateDramaticDie(environment, beginDramaticDie, endDramaticDie);

        List<Transform> points = new();

        // Iterating a Transform visits only its direct children. Every child whose name contains
        // "TotemPoint" is handed to the boss in hierarchy order.
        foreach(Transform trm in environment.transform)
        {
            if(trm.name.Contains("TotemPoint"))
            {
                points.Add(trm);
            }
        }

        oinkKing.InitializeTotemPoints(points.ToArray());
    }

    protected override void OnDeadlyState(DamageInstance damage)
    {
        base.OnDeadlyState(damage);

        // Without the "WolfEvent" switch, the boss says its death line and dies at once. With the
        // switch set, this override adds nothing.
        if(!SwitchManager.GetSwitch("WolfEvent"))
        {
            CreateSpeechBubble(dieSay.key);

            DieTruly();
        }
    }

    protected override void BeginDramaticDie()
    {
        base.BeginDramaticDie();

        // Without the switch, the dramatic death completes as soon as it begins.
        if (!SwitchManager.GetSwitch("WolfEvent"))
        {
            DramaticDieCompleted();
        }
    }

    public override IEnumerator EnterAction(UnitAvatar challenger, int bossType)
    {
        yield return new WaitForSeconds(1.5f);

        // Lets the boss pass through the tile layer while it walks to the entry point. This is
        // turned off again before the speeches.
        Avatar.TopdownRigidbody.canMoveThroughTileLayer = true;

        var targetPosition = Environment.transform.Find("BossEnterTargetPoint");

        if(targetPosition)
        {
            // The boss moves at least one frame, then keeps going until it is within 1.0 unit of
            // the point. If no point is found, it skips walking.
            do
            {
                var delta = (Vector2)targetPosition.position - (Vector2)transform.position;

                oinkKing.Move(delta);

                yield return null;
            }
            while (Vector3.Distance(targetPosition.position, transform.position) >= 1.0f);

            oinkKing.Stop();
        }

        yield return new WaitForSeconds(1.25f);

        Avatar.TopdownRigidbody.canMoveThroughTileLayer = false;

        foreach (var say in enterSays)
        {
            CreateSpeechBubble(say.key);

            // Each line gets at least 0.33 s before the coroutine waits for the speech to finish,
            // so short lines do not overlap.
            yield return new WaitForSeconds(0.33f);

            while (IsSpeaking())
            {
                yield return null;
            }
        }

        yield return new WaitForSeconds(0.2f);
    }

    public override void SkipEnterAction(UnitAvatar challenger)
    {
        base.SkipEnterAction(challenger);

        var targetPosition = Environment.transform.Find("BossEnterTargetPoint");

        if(targetPosition)
        {
            // Skipping the entrance places the boss on the entry point directly instead of walking
            // it there.
            oinkKing.ReqSetPosition(targetPosition.transform.position);
        }

        Avatar.TopdownRigidbody.canMoveThroughTileLayer = false;
    }

    private IEnumerator Pattern0Coroutine()
    {
        // The destination is one unit above the centre of the boss zone.
        var centerPos = Environment.BossZoneCenter + new Vector3(0.0f, 1.0f);

        checkPattern0 = true;

        while(!pattern0LimitTimer.Check())
        {
            var delta = (Vector2)centerPos - (Vector2)transform.position;

            Avatar.Move(delta);

            yield return null;

            // This check uses the distance measured before the yield, so the walk stops one frame
            // after the boss was within 1.5 units. Otherwise it stops when the limit timer
            // elapses.
            if(delta.magnitude < 1.5f)
            {
                break;
            }
        }

        Avatar.Stop();


        // The 3 s wait is only applied when there is a target. Without one, the pattern ends right
        // after stopping.
        if(CurrentTarget)
        {
            oinkKing.BulletHell(CurrentTarget.TopdownActor);

            yield return new WaitForSeconds(3.0f);
        }

        // The limit timer is reset and its flag cleared so the next run of pattern 0 gets a fresh
        // 1.12 s cap.
        pattern0LimitTimer.SetTimer(0.0f);
        checkPattern0 = false;

        isPatternDoing = false;
    }

    private IEnumerator Pattern1Coroutine()
    {
        // Health is sampled once at the start, so damage taken during the pattern does not add the
        // third rock fall.
        var ratio = Avatar.hp / Avatar.MaxHp;

        checkPattern1 = true;
        while (!pattern1LimitTimer.Check())
        {
            Vector2 delta;

            if (CurrentTarget)
            {
                delta = CurrentTarget.transform.position - transform.position;

                Avatar.Move(-delta);
            }
            else
            {
                delta = Avatar.CurrentLookingPosition - (Vector2)transform.position;

                Avatar.Stop();
            }

            yield return null;

            // The boss backs away until it is more than 3 units from the target. Without a target,
            // it measures against its looking position instead.
            if (delta.magnitude > 3.0f)
            {
                break;
            }
        }

        Avatar.Stop();

        Vector2 rockFallDelta = Avatar.CurrentLookingPosition - (Vector2)transform.position;

        oinkKing.RockFall(rockFallDelta.normalized, Environment.BossZone);

        yield return new WaitForSeconds(1.0f);

        // The direction is sampled 0.2 s before each later rock fall, so the throw follows where
        // the boss was aiming a moment earlier.
        rockFallDelta = Avatar.CurrentLookingPosition - (Vector2)transform.position;

        yield return new WaitForSeconds(0.2f);

        oinkKing.RockFall(rockFallDelta.normalized, Environment.BossZone);

        // Below 33% health a third rock fall is added. This stretches the pattern from about 2.0 s
        // to 3.2 s after the walk.
        if(ratio < 0.33f)
        {
            yield return new WaitForSeconds(1.0f);

            rockFallDelta = Avatar.CurrentLookingPosition - (Vector2)transform.position;

            yield return new WaitForSeconds(0.2f);

            oinkKing.RockFall(rockFallDelta.normalized, Environment.BossZone);
        }

        yield return new WaitForSeconds(0.8f);
        pattern1LimitTimer.SetTimer(0.0f);
        checkPattern1 = false;

        isPatternDoing = false;
    }

    private IEnumerator Pattern2Coroutine() // Stone Gun Pattern.
    {
        var projCount = 8;

        // Below 33% health, 10 gravity balls are made instead of 8.
        if (Avatar.hp / Avatar.MaxHp < 0.33f)
        {
            projCount += 2;
        }

        oinkKing.CreateGravityBall(projCount, 300.0f);

        yield return null;

        var centerPos = Environment.BossZoneCenter;
        var delta = (Vector2)centerPos - (Vector2)transform.position;

        delta.y /= 0.66f;

        while (delta.magnitude >= 1.5f)
        {
            delta = centerPos - transform.position;

            Avatar.Move(delta);

            yield return null;
        }

        Avatar.Stop();
        yield return new WaitForSeconds(4.0f);


        if (CurrentTarget)
        {
            oinkKing.GravityBallGun(CurrentTarget.transform);
        }
        else
        {
            oinkKing.ClearGravityBall();
        }

        yield return new WaitForSeconds(1.5f);
        
        // The pattern does not end until the boss reports that the gravity ball gun is no longer
        // active.
        while(oinkKing.GravityBallGunActivated)
        {
            yield return null;
        }

        isPatternDoing = false;
    }

    private IEnumerator Pattern3Coroutine()
    {
        var ratio = Avatar.hp / Avatar.MaxHp;

        oinkKing.StoneAttack();
        // Waits 1.3125 s (0.75 × 1.75) between the first two stone attacks. A third follows 1.125
        // s later below half health.
        yield return new WaitForSeconds(0.75f * 1.75f);

        oinkKing.StoneAttack();

        if (ratio < 0.5f)
        {
            yield return new WaitForSeconds(0.75f * 1.5f);

            oinkKing.StoneAttack();
        }

        isPatternDoing = false;
    }

    private IEnumerator PatternCoroutine_SummonMagic()
    {
        summonCasting = true;

        // Always casts the first charm in the controller's list, aimed at the current looking
        // position.
        var magic = skillController.magicCharmsOnEachClient[0];

        skillController.CastStart(magic, Avatar.CurrentLookingPosition);

        yield return new WaitForSeconds(0.5f);

        // The cast is held for 0.5 s. A further 0.5 s pause follows before the next pattern may
        // start.
        skillController.CastStop();

        summonCasting = false;

        yield return new WaitForSeconds(0.5f);
        isPatternDoing = false;
    }
}
