/*
 * Drives the panther rogue king boss. While an enemy is found and no pattern runs, a major pattern
 * timer picks the next attack from a weighted bag drawn without replacement; the timer runs 20%
 * faster once the hard pattern is on. Longer patterns run as coroutines stored in pattern, with
 * state marking them busy, and each coroutine clears both fields itself when done; CancelAction
 * stops one early. The enter cutscene starts the first clone-dagger attack and releases it through
 * isEndEnterCutScene. The dying sequence runs on the panther environment and ends in DieTruly,
 * with a farewell line shown at most once whether the sequence plays out or is skipped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Mirror;
using Pathfinding;
using TMPro;
using FMODUnity;
using System;
using UnityEngine.Events;
using UnityEngine.Rendering;
using System.Linq;

public class UnitAI_PantherRogueKing : UnitAI_BossBasic
{
    /// <summary>
    /// Localization keys for the two lines spoken during the enter cutscene in EnterAction.
    /// </summary>
    [Header("Stage Speech (Temp)")]
    public LocalizedString tempStageEnter1Speech = new LocalizedString("...");
    public LocalizedString tempStageEnter2Speech = new LocalizedString("...");

    /// <summary>
    /// bye1 is spoken during the dramatic death; bye2 is the farewell shown once afterwards, by
    /// either the dying coroutine or SkipDramaticDie.
    /// </summary>
    public LocalizedString bye1Speeech = new LocalizedString("...");
    public LocalizedString bye2Speeech = new LocalizedString("...");

    /// <summary>
    /// Marks which coroutine pattern is running; any value other than None blocks a new pick in
    /// OnAIUpdate_FoundEnemy, and each pattern coroutine sets it back to None itself.
    /// </summary>
    public enum State
    {
        None,
        Rush,
        CloneDagger,
        CloneDaggerSpread,
        CloneRush,
        CloneRandomDagger,
        BasicAttack,
    }

    public Timer majorPatternTimer = new Timer(1.0f);
    /// <summary>
    /// Bag of pattern ids: each pick removes its entry and the bag is refilled once empty, so every
    /// refill yields each entry exactly once.
    /// </summary>
    private List<int> patternRoundRobbin = new List<int>();

    private Unit_PantherRogueKing king;
    private BossEnvironment_Panther pantherEnvironment;

    /// <summary>
    /// Set once EnterAction has started the cutscene clone-dagger pattern, so SkipEnterAction does
    /// not start a second one.
    /// </summary>
    private bool isStartCutscenePattern = false;
    /// <summary>
    /// Releases the cutscene clone-dagger coroutine from its wait loop; set at the end of
    /// EnterAction or by SkipEnterAction.
    /// </summary>
    private bool isEndEnterCutScene = false;

    private State state = State.None;

    private Coroutine pattern;

    private Coroutine dramaticDieCoroutine;

    /// <summary>
    /// Lets the dying coroutine and SkipDramaticDie together show the bye2 farewell only once.
    /// </summary>
    private bool canLastSpeech = true;

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        // While the king is in its fury state, FurySwing is requested on every AI update in which
        // the target is closer than 4 units.
        if (king.patternState == Unit_PantherRogueKing.EPatternState.Fury)
        {
            float length = (CurrentTarget.transform.position - transform.position).magnitude;

            if (length < 4.0f)
            {
                king.FurySwing();
            }
        }

        float timeScale = 1.0f;
        if (king.HardPatternActivated)
        {
            timeScale = 1.2f;
        }

        // A new pick needs the king outside any pattern state, no coroutine pattern running, and
        // the timer reporting completion on this frame.
        if (king.patternState == Unit_PantherRogueKing.EPatternState.None && state == State.None && majorPatternTimer.Update(Time.deltaTime * timeScale) == true)
        {
            // Weights per refill of 8 picks: basic attack 1, slow shuriken 2, rush 1, clone random
            // dagger 1, clone dagger 1, dagger spread 2.
            if (patternRoundRobbin.Count == 0)
            {
                patternRoundRobbin.Add(0);
                patternRoundRobbin.Add(1);
                patternRoundRobbin.Add(1);
                patternRoundRobbin.Add(2);
                patternRoundRobbin.Add(3);
                patternRoundRobbin.Add(4);
                patternRoundRobbin.Add(5);
                patternRoundRobbin.Add(5);
            }

            int rand = UnityEngine.Random.Range(0, patternRoundRobbin.Count);
            
            switch(patternRoundRobbin[rand])
            {
                case 0:
                    state = State.BasicAttack;
                    pattern = StartCoroutine(BasicAttackPatternCoroutine());

                    // Only cases 0 and 1 set the timer's Ratio; the other cases leave it as the
                    // timer's own Update left it.
                    majorPatternTimer.Ratio = 0.5f;
                    break;
                case 1:
                    // Slow shuriken and the non-hard dagger spread are single king calls that
                    // leave state at None, so the next pick waits only for the timer.
                    king.SlowShuriken();
                    majorPatternTimer.Ratio = 0.45f;
                    break;
                case 2:
                    state = State.Rush;
                    pattern = StartCoroutine(RushPatternCoroutine());
                    break;
                case 3:
                    state = State.CloneRandomDagger;
                    pattern = StartCoroutine(CloneRandomDaggerPatternCoroutine());
                    break;
                case 4:
                    state = State.CloneDagger;
                    pattern = StartCoroutine(CloneDaggerPatternCoroutine());
                    break;
                case 5:
                    if (hardPatternActivated == true)
                    {
                        state = State.CloneDaggerSpread;
                        pattern = StartCoroutine(CloneDaggerSpreadPatternCoroutine());
                    }
                    else
                        king.DaggerSpread();

                    break;
            }

            // Removing by index after the switch keeps the draw without replacement; for example,
            // once both 5 entries are drawn, no spread comes until the refill.
            patternRoundRobbin.RemoveAt(rand);
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // Every pattern and update goes through king, so a Unit_PantherRogueKing is expected on
        // the same GameObject.
        king = GetComponent<Unit_PantherRogueKing>();
    }

    public override void CancelAction()
    {
        // Stops any running pattern coroutine and unhides the king, then resets state so the
        // selector can pick again.
        base.CancelAction();

        king.SetStealth(false);

        if (pattern != null)
        {
            StopCoroutine(pattern);
            pattern = null;
        }
        state = State.None;
    }

    public override void ActivateDramaticDie(BossEnvironment environment, Action beginDramaticDie, Action endDramaticDie)
    {
        base.ActivateDramaticDie(environment, beginDramaticDie, endDramaticDie);

        // GetComponent can return null; the patterns check pantherEnvironment and either fall back
        // or skip the clone work when it is missing.
        pantherEnvironment = environment.GetComponent<BossEnvironment_Panther>();

        // Hides the shadow and the body renderer so the king is not drawn during the death
        // sequence.
        if (TopdownActor.Shadow)
            TopdownActor.Shadow.gameObject.SetActive(false);

        if (TopdownActor.bodyRenderer)
            TopdownActor.bodyRenderer.enabled = false;
    }

    protected override void OnDeadlyState(DamageInstance damage)
    {
        base.OnDeadlyState(damage);

        // Phase 1 marks the deadly hit; the death sequence or a skip later raises it to 2.
        king.NetworktrueDiePhase = 1;
    }

    protected override void BeginDramaticDie()
    {
        base.BeginDramaticDie();

        // The coroutine belongs to the environment component, so its life follows that object
        // rather than this one; DieTruly is called partway through, and the farewell still runs
        // after it.
        dramaticDieCoroutine = pantherEnvironment.StartCoroutine(DramaticDieCoroutine());
    }

    public override void SkipDramaticDie()
    {
        base.SkipDramaticDie();

        // Stops the sequence only while it is still tracked. The coroutine clears its own handle
        // before its last wait, so a skip during that wait leaves it running, and canLastSpeech
        // keeps the farewell single.
        if (dramaticDieCoroutine != null)
        {
            pantherEnvironment.StopCoroutine(dramaticDieCoroutine);
        }
        dramaticDieCoroutine = null;

        king.NetworktrueDiePhase = 2;
        DestroyCurrentSpeechBubble();


        if (canLastSpeech == true)
        {
            TopdownActor.size.y *= 0.5f;
            CreateSpeechBubble(bye2Speeech.key, false, 2.5f);

            canLastSpeech = false;
        }

        DramaticDieCompleted();
        DieTruly();
    }

    /// <summary>
    /// Timeline: 1 s, bye1, 0.33 s, wait until the speech ends, 0.5 s, then phase 2 and true death;
    /// the farewell follows 1.5 s later if SkipDramaticDie has not already shown it.
    /// </summary>
    private IEnumerator DramaticDieCoroutine()
    {
        yield return new WaitForSeconds(1.0f);

        CreateSpeechBubble(bye1Speeech.key);

        yield return new WaitForSeconds(0.33f);

        while (IsSpeaking() == true)
            yield return null;

        yield return new WaitForSeconds(0.5f);

        king.NetworktrueDiePhase = 2;

        DramaticDieCompleted();
        DieTruly();

        dramaticDieCoroutine = null;

        yield return new WaitForSeconds(1.5f);


        if (canLastSpeech == true)
        {
            TopdownActor.size.y *= 0.5f;
            CreateSpeechBubble(bye2Speeech.key, false, 2.5f);

            canLastSpeech = false;
        }
    }

    public override IEnumerator EnterAction(UnitAvatar challenger, int bossType)
    {
        yield return new WaitForSeconds(2.0f);
        king.SetStealth(false);
        yield return new WaitForSeconds(0.75f);

        // Only the first connection with a player identity turns to face the boss and shows a
        // surprise emoji; the break ends the loop there.
        foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values)
        {
            if (conn.identity)
            {
                PlayerAvatar player = conn.identity.GetComponent<PlayerAvatar>();
                player.ForceAimToPosition(transform.position);
                player.CreateEmoji(UnitAvatar.EEmoji.Surprise);

                break;
            }
        }

        yield return new WaitForSeconds(1.0f);

        CreateSpeechBubble(tempStageEnter1Speech.key);

        yield return new WaitForSeconds(0.33f);

        while (IsSpeaking() == true)
            yield return null;

        yield return new WaitForSeconds(1.0f);

        // The first clone-dagger attack starts mid-cutscene with isCutscene true: it places its
        // shadows now but holds the throw until isEndEnterCutScene is set.
        state = State.CloneDagger;
        pattern = StartCoroutine(CloneDaggerPatternCoroutine(true));
        isStartCutscenePattern = true;

        yield return new WaitForSeconds(0.5f);


        CreateSpeechBubble(tempStageEnter2Speech.key);

        yield return new WaitForSeconds(0.33f);

        while (IsSpeaking() == true)
            yield return null;

        // Stealth goes back on before the cutscene ends; the cutscene clone pattern reveals the
        // king when it finishes.
        king.SetStealth(true);

        yield return new WaitForSeconds(0.5f);

        GameCamera.Instance.targetTracker.ResetTempTarget();

        isEndEnterCutScene = true;
    }

    public override void SkipEnterAction(UnitAvatar challenger)
    {
        base.SkipEnterAction(challenger);

        // If the cutscene is skipped before EnterAction has started its clone pattern, the pattern
        // starts here; either way isEndEnterCutScene releases its throw.
        if (isStartCutscenePattern == false)
        {
            state = State.CloneDagger;
            pattern = StartCoroutine(CloneDaggerPatternCoroutine(true));
        }

        king.SetStealth(true);
        isEndEnterCutScene = true;
    }

    /// <summary>
    /// Rush: two blink-and-dash rounds of about 1.42 s each, then a repositioning blink, about 4.1
    /// s in total plus search time.
    /// </summary>
    private IEnumerator RushPatternCoroutine()
    {
        int loop = 2;
        Vector2 teleportPos;


        king.SetStealth(true);

        // The last known target position is kept so that later steps still have an aim point when
        // CurrentTarget becomes null.
        Vector3 prevTargetPos = CurrentTarget.transform.position;

        for (int i = 0; i < loop; i++)
        {
            yield return new WaitForSeconds(0.4f);

            bool blinkPosFound = false;
            
            // 블링크
            do
            {
                if (CurrentTarget != null)
                    prevTargetPos = CurrentTarget.transform.position;

                // A random direction scaled to 4–6 units puts the blink on a ring around the
                // target. Clamping keeps it at least 3 units inside the boss zone edges; for
                // example, with the environment at x = 0 and a left side of -10, x never drops
                // below -7.
                teleportPos = prevTargetPos + ((Vector3)UnityEngine.Random.insideUnitCircle).normalized * UnityEngine.Random.Range(4.0f, 6.0f);
                if (Environment)
                {
                    teleportPos.x = Mathf.Clamp(teleportPos.x, Environment.transform.position.x + Environment.bossZoneLeftSide + 3.0f, Environment.transform.position.x + Environment.bossZoneRightSide - 3.0f);
                    teleportPos.y = Mathf.Clamp(teleportPos.y, Environment.transform.position.y + Environment.bossZoneBottomSide + 3.0f, Environment.transform.position.y + Environment.bossZoneTopSide - 3.0f);
                }

                // Retries within the same frame until the point has no collider on the blocking
                // layer; only the exact point is tested here, unlike the circle tests used
                // elsewhere.
                if (!Physics2D.OverlapPoint(teleportPos, CombatManager.BlockCharacterLayerMask))
                {
                    blinkPosFound = true;
                }
            }
            while (blinkPosFound == false);
            king.ReqSetPosition(teleportPos, true);

            yield return new WaitForSeconds(0.1f);
            king.SetStealth(false);
            yield return new WaitForSeconds(0.1f);

            if (CurrentTarget != null)
                prevTargetPos = CurrentTarget.transform.position;

            // The dash direction is recomputed from the target's latest position after the reveal.
            king.ForceAimToPosition(prevTargetPos);
            Vector2 furyDir = prevTargetPos - transform.position;
            king.Fury(furyDir.normalized);

            Debug.Log("돌진");

            // Waits out the dash, then hides again and resets the attack dash before the next
            // round.
            yield return new WaitForSeconds(0.72f);

            king.SetStealth(true);

            yield return new WaitForSeconds(0.1f);
            king.ResetAttackDash();
        }

        yield return new WaitForSeconds(1.0f);

        Debug.Log(pantherEnvironment);

        // With the panther environment, the final spot is uniform in a rectangle centred at the
        // environment position plus rushOffset and spanning rushSize. For example, rushSize.x = 8
        // gives an x offset in [-4, 4]; no collision test is made on this path.
        if (pantherEnvironment)
        {
            teleportPos = new Vector2(pantherEnvironment.transform.position.x + pantherEnvironment.rushOffset.x + UnityEngine.Random.Range(-pantherEnvironment.rushSize.x * 0.5f, pantherEnvironment.rushSize.x * 0.5f),
                pantherEnvironment.transform.position.y + pantherEnvironment.rushOffset.y + UnityEngine.Random.Range(-pantherEnvironment.rushSize.y * 0.5f, pantherEnvironment.rushSize.y * 0.5f));
        }
        else
        {
            bool blinkPosFound = false;
            // 블링크
            do
            {
                if (CurrentTarget != null)
                    prevTargetPos = CurrentTarget.transform.position;

                teleportPos = prevTargetPos + ((Vector3)UnityEngine.Random.insideUnitCircle).normalized * UnityEngine.Random.Range(4.0f, 6.0f);
                if (Environment)
                {
                    teleportPos.x = Mathf.Clamp(teleportPos.x, Environment.transform.position.x + Environment.bossZoneLeftSide + 3.0f, Environment.transform.position.x + Environment.bossZoneRightSide - 3.0f);
                    teleportPos.y = Mathf.Clamp(teleportPos.y, Environment.transform.position.y + Environment.bossZoneBottomSide + 3.0f, Environment.transform.position.y + Environment.bossZoneTopSide - 3.0f);
                }

                // Here the spot counts as free only if a 1.5-radius circle around it, cast with
                // zero distance, touches no blocking collider.
                if (!Physics2D.CircleCast(teleportPos, 1.5f, Vector2.zero, 0.0f, CombatManager.BlockCharacterLayerMask))
                {
                    blinkPosFound = true;
                }
            }
            while (blinkPosFound == false);
        }

        king.ReqSetPosition(teleportPos, true);

        yield return new WaitForSeconds(0.1f);
        king.SetStealth(false);
        yield return new WaitForSeconds(0.2f);

        // Clearing state and pattern lets OnAIUpdate_FoundEnemy pick again.
        state = State.None;
        pattern = null;
    }

    /// <summary>
    /// Without the panther environment no shadows are made; the coroutine only waits 1 s and then
    /// reveals the king.
    /// </summary>
    private IEnumerator CloneDaggerPatternCoroutine(bool isCutscene = false)
    {
        // During the cutscene, stealth is handled by EnterAction, so it is not set here.
        if (!isCutscene)
            king.SetStealth(true);

        if (pantherEnvironment)
        {
            PantherRogueKingShadow shadow1;
            PantherRogueKingShadow shadow2;
            if (!isCutscene)
            {
                // insideUnitCircle is normalized, so each shadow lands on the rim of the clone
                // area circle, not inside it.
                Vector2 cloneAreaPos = (Vector2)pantherEnvironment.transform.position + pantherEnvironment.cloneShurikenCloneAreaOffset + UnityEngine.Random.insideUnitCircle.normalized * pantherEnvironment.cloneShurikenCloneAreaRadius;
                shadow1 = king.CreateShadow(cloneAreaPos);
                cloneAreaPos = (Vector2)pantherEnvironment.transform.position + pantherEnvironment.cloneShurikenCloneAreaOffset + UnityEngine.Random.insideUnitCircle.normalized * pantherEnvironment.cloneShurikenCloneAreaRadius;
                shadow2 = king.CreateShadow(cloneAreaPos);
            }
            else
            {
                // The cutscene layout is fixed: one shadow at 40 degrees on the full radius, the
                // other at 200 degrees on 0.4 of it.
                Vector2 cloneAreaPos = (Vector2)pantherEnvironment.transform.position + pantherEnvironment.cloneShurikenCloneAreaOffset + BratavexUtility.GetVector2FromAngle(40.0f) * pantherEnvironment.cloneShurikenCloneAreaRadius;
                shadow1 = king.CreateShadow(cloneAreaPos);
                cloneAreaPos = (Vector2)pantherEnvironment.transform.position + pantherEnvironment.cloneShurikenCloneAreaOffset + BratavexUtility.GetVector2FromAngle(200.0f) * pantherEnvironment.cloneShurikenCloneAreaRadius * 0.4f;
                shadow2 = king.CreateShadow(cloneAreaPos);
            }


            if (isCutscene)
            {
                // Polls each frame until the enter cutscene ends or is skipped, then allows 2.4 s
                // before the throw.
                while (!isEndEnterCutScene)
                {
                    yield return null;
                }

                yield return new WaitForSeconds(2.4f);
            }
            else
            {
                yield return new WaitForSeconds(1.0f);
            }
            Debug.Log("발사");

            // Both shadows throw at the current target together and are removed 2 s later.
            shadow1.ThrowDagger(Avatar, CurrentTarget);
            shadow2.ThrowDagger(Avatar, CurrentTarget);

            yield return new WaitForSeconds(2.0f);

            king.DestroyShadow(shadow1);
            king.DestroyShadow(shadow2);
        }

        yield return new WaitForSeconds(1.0f);
        king.SetStealth(false);

        state = State.None;
        pattern = null;
    }
    /// <summary>
    /// Timeline after the shadows appear: daggers at 1.4 s (king), 2.0 s (shadow1), 2.6 s
    /// (shadow2), 3.2 s (shadow1) and 3.8 s (king); the shadows go at 5.3 s and state clears at 6.3
    /// s.
    /// </summary>
    private IEnumerator CloneRandomDaggerPatternCoroutine()
    {
        if (pantherEnvironment)
        {
            Vector3 prevTargetPos = CurrentTarget.transform.position;

            Vector2 cloneAreaPos = (Vector2)pantherEnvironment.transform.position + pantherEnvironment.cloneShurikenCloneAreaOffset + UnityEngine.Random.insideUnitCircle.normalized * pantherEnvironment.cloneShurikenCloneAreaRadius;
            PantherRogueKingShadow shadow1 = king.CreateShadow(cloneAreaPos);
            cloneAreaPos = (Vector2)pantherEnvironment.transform.position + pantherEnvironment.cloneShurikenCloneAreaOffset + UnityEngine.Random.insideUnitCircle.normalized * pantherEnvironment.cloneShurikenCloneAreaRadius;
            PantherRogueKingShadow shadow2 = king.CreateShadow(cloneAreaPos);

            yield return new WaitForSeconds(1.4f);

            // Each throw re-reads the target position, keeping the previous one if the target is
            // gone.
            if (CurrentTarget != null)
                prevTargetPos = CurrentTarget.transform.position;

            king.RandomDagger(prevTargetPos);

            yield return new WaitForSeconds(0.6f);

            if (CurrentTarget != null)
                prevTargetPos = CurrentTarget.transform.position;

            shadow1.RandomDagger(Avatar, prevTargetPos);

            yield return new WaitForSeconds(0.6f);

            if (CurrentTarget != null)
                prevTargetPos = CurrentTarget.transform.position;

            shadow2.RandomDagger(Avatar, prevTargetPos);

            yield return new WaitForSeconds(0.6f);

            if (CurrentTarget != null)
                prevTargetPos = CurrentTarget.transform.position;

            shadow1.RandomDagger(Avatar, prevTargetPos);

            yield return new WaitForSeconds(0.6f);

            if (CurrentTarget != null)
                prevTargetPos = CurrentTarget.transform.position;

            king.RandomDagger(prevTargetPos);

            yield return new WaitForSeconds(1.5f);

            king.DestroyShadow(shadow1);
            king.DestroyShadow(shadow2);
        }

        yield return new WaitForSeconds(1.0f);

        state = State.None;
        pattern = null;
    }
    /// <summary>
    /// Without pantherEnvironment only the king's own spread is thrown; only reached in hard mode.
    /// </summary>
    private IEnumerator CloneDaggerSpreadPatternCoroutine()
    {
        if (!pantherEnvironment)
        {
            king.DaggerSpread();
            yield return null;
            // The one-frame yield comes before state is cleared, so the selector cannot start a
            // new pattern in the same frame.
            state = State.None;
            pattern = null;
            yield break;
        }

        Vector2 cloneAreaPos = (Vector2)pantherEnvironment.transform.position + pantherEnvironment.cloneShurikenCloneAreaOffset + UnityEngine.Random.insideUnitCircle.normalized * pantherEnvironment.cloneShurikenCloneAreaRadius;
        PantherRogueKingShadow shadow1 = king.CreateShadow(cloneAreaPos);

        king.DaggerSpread();

        yield return new WaitForSeconds(0.5f);
        shadow1.DaggerSpread(Avatar);

        // State is cleared right after the shadow's spread, so a new pattern can be picked while
        // the shadow still waits 1.5 s to be removed.
        state = State.None;
        pattern = null;

        yield return new WaitForSeconds(1.5f);
        king.DestroyShadow(shadow1);
    }

    /// <summary>
    /// Hides for 1.2 s, blinks beside the target if there is one, then reveals, aims and attacks,
    /// with 1 s of recovery before state clears.
    /// </summary>
    private IEnumerator BasicAttackPatternCoroutine()
    {
        king.SetStealth(true);

        yield return new WaitForSeconds(1.2f);

        if (CurrentTarget != null)
        {
            Vector3 prevTargetPos = CurrentTarget.transform.position;

            bool blinkPosFound = false;
            Vector2 blinkPos;
            do
            {
                if (CurrentTarget != null)
                    prevTargetPos = CurrentTarget.transform.position;

                // The blink spot lies exactly 3 units from the target in a random direction,
                // clamped to stay 3 units inside the boss zone.
                blinkPos = (Vector2)prevTargetPos + UnityEngine.Random.insideUnitCircle.normalized * 3.0f;
                if (Environment)
                {
                    blinkPos.x = Mathf.Clamp(blinkPos.x, Environment.transform.position.x + Environment.bossZoneLeftSide + 3.0f, Environment.transform.position.x + Environment.bossZoneRightSide - 3.0f);
                    blinkPos.y = Mathf.Clamp(blinkPos.y, Environment.transform.position.y + Environment.bossZoneBottomSide + 3.0f, Environment.transform.position.y + Environment.bossZoneTopSide - 3.0f);
                }

                if (!Physics2D.CircleCast(blinkPos, 1.5f, Vector2.zero, 0.0f, CombatManager.BlockCharacterLayerMask))
                {
                    blinkPosFound = true;
                }

                // Each failed attempt waits a frame, so the search spreads over frames and
                // re-reads the target position on every try.
                yield return null;
            }
            while (blinkPosFound == false);
            king.ReqSetPosition(blinkPos, true);

            yield return new WaitForSeconds(0.1f);
        }
        // The reveal happens even when there was no target to blink to; the attack then goes off
        // where the king stands.
        king.SetStealth(false);
        yield return new WaitForSeconds(0.1f);

        if (CurrentTarget != null)
            king.ForceAimToPosition(CurrentTarget.transform.position);
        king.BasicAttack();

        yield return new WaitForSeconds(1.0f);

        state = State.None;
        pattern = null;
    }
}
