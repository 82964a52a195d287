/*
 * Drives a boss that fires missile volleys and hand or head attacks at its current target, and
 * posts server-triggered speech bubbles to clients. Each found-enemy update runs three independent
 * parts in order: a pending error message, the missile cycle (the timer arms a launch, and the
 * next update lays out one volley) and the hand/head cycle (this runs only while both head and
 * hands are idle). The hand area sets the default missile lanes and is passed to the golem unit
 * through SetArea. The hard-mode flag speeds up the missile timer and unlocks the wider missile
 * layouts and the head subshot.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class UnitAI_ArmadilloGolem : UnitAI_NewBasic
{
    /// <summary>
    /// When true, the missile timer runs 1.2 times faster, two extra missile layouts become
    /// possible (only when an environment is set), and the laser pattern also fires the head
    /// subshot.
    /// </summary>
    public bool hardPatternActivated;
    public BossEnvironment_MadArmadillo armadilloEnvironment;

    /// <summary>
    /// Counts only while head and hands are both idle, so 2.12 s is the idle gap between patterns.
    /// </summary>
    private Timer handPatternTimer = new Timer(2.12f);
    public Timer missileTimer = new Timer(5f);
    /// <summary>
    /// Seconds of warning that every missile gets. It is also subtracted from each missile's total
    /// timer to give its start delay.
    /// </summary>
    public float missileWarning = 1.5f;
    /// <summary>
    /// Step in world units between points on a missile line, used both when walking back to the
    /// line's start and when marching forward along it.
    /// </summary>
    public float missileGap = 1f;
    /// <summary>
    /// Extra delay per missile along a line. With the defaults, missile k fires after 1.5 + 0.3k
    /// seconds.
    /// </summary>
    public float missileFireInterval = 0.3f;
    /// <summary>
    /// Radius of the random circle added to every missile position.
    /// </summary>
    public float missileError = 0.3f;
    /// <summary>
    /// Set when the timer expires. The volley is built on the next update, and the flag is then
    /// cleared.
    /// </summary>
    private bool missileLaunch;

    /// <summary>
    /// Queue of pattern ids drawn from the front and refilled by RestockPatterns.
    /// </summary>
    private List<int> randomPatternForRoundRobin = new List<int>();

    private Unit_ArmadilloGolem golem;
    private Vector2 handAreaTopRight;
    private Vector2 handAreaBottomLeft;

    [Header("ArmadilloGolem")]
    public UI_SpeechBubble_NonPool speechBubblePrefab;
    public LocalizedString[] errorMessages;
    private int errorMessageIndex;

    public LocalizedString errorMessage_DramaticDying;
    private bool readySayErrorMessage;
    private Timer sayErrorMessageTimer = new Timer(0.5f);

    protected override void Awake()
    {
        base.Awake();

        // Default hand area, 16 units wide and spanning from 10 to 1 units below the boss. SetArea
        // can replace it.
        handAreaBottomLeft = (Vector2)transform.position + new Vector2(-8, -10);
        handAreaTopRight = (Vector2)transform.position + new Vector2(8, -1);

        // Fills the queue before the first pattern draw, so the queue is never empty on first use.
        RestockPatterns();

        Avatar.ForceDie();

        // SetArea uses golem, so it must not be called before this assignment.
        golem = GetComponent<Unit_ArmadilloGolem>();
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        Avatar.Networkhp = 0;
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        // The flag is set by SayErrorMessage. The 0.5 s timer only advances while the flag is set,
        // which delays each message by at least that long.
        if (readySayErrorMessage)
        {
            if (sayErrorMessageTimer.Update(Time.deltaTime))
            {
                // The index was bounds-checked when the flag was set, and it only grows here, so
                // each message is said once, in order.
                CreateInstantSpeechBubble(errorMessages[errorMessageIndex].key, false, 2.5f);
                errorMessageIndex++;
                readySayErrorMessage = false;
            }
        }

        if (!missileLaunch)
        {
            float timeScale = 1;
            if (hardPatternActivated)
            {
                // Example: at 1.2x the 5 s missile timer fills after about 4.17 s.
                timeScale = 1.2f;
            }

            if (missileTimer.Update(Time.deltaTime * timeScale))
            {
                missileLaunch = true;
                // Random.Range with ints excludes the max, so this is 0 or 1.
                golem.SetMissileZoneDir(UnityEngine.Random.Range(0, 2));
                golem.PlayMissileStartSound();
            }
        }
        else
        {
            int missilePatternId = 0;
            // A Unity object converts to false when it is unassigned or destroyed. This keeps
            // layouts 1 and 2, which read the environment's zone bounds, from running without one.
            if (hardPatternActivated && (bool)armadilloEnvironment)
            {
                // Picks 0, 1 or 2. Any value other than 0 or 1 goes to the default branch.
                missilePatternId = UnityEngine.Random.Range(0, 3);
            }

            switch (missilePatternId)
            {
                case 0:
                    {
                        Vector3 targetedPosition = CurrentTarget.transform.position;

                        // The line's origin sits 5 above the area top, shifted 2–6 units sideways.
                        // Example: a target right of and above the area centre gives +1 × +1, so
                        // the origin is to its right and the line runs down-left through the
                        // target. A target right of and below the centre gives −1, so the origin
                        // is to its left instead.
                        Vector3 from = new Vector3(targetedPosition.x + UnityEngine.Random.Range(2f, 6f) * (targetedPosition.x > (handAreaBottomLeft.x + handAreaTopRight.x) / 2 ? 1 : -1) * (targetedPosition.y > (handAreaBottomLeft.y + handAreaTopRight.y) / 2 ? 1 : -1), handAreaTopRight.y + 5);
                        Vector3 normalized = (targetedPosition - from).normalized;

                        Vector3 targetFireBeginPosition = targetedPosition;

                        // Walks back from the target toward the origin until the point is within 2
                        // units of the area top or leaves the area sideways. This makes the volley
                        // start near the top edge and still pass through the target.
                        while (targetFireBeginPosition.y < handAreaTopRight.y - 2 && (targetFireBeginPosition.x >= handAreaBottomLeft.x && targetFireBeginPosition.x <= handAreaTopRight.x))
                        {
                            targetFireBeginPosition += -normalized * missileGap;
                        }

                        int missileCount = 0;
                        // Marches at most 20 units along the line and stops once a point reaches
                        // the area bottom. With a gap of 1, that is up to 20 missiles.
                        for (float i = 0; i < 20; i += missileGap)
                        {
                            Vector3 missilePos = targetFireBeginPosition + normalized * i;

                            if (missilePos.y <= handAreaBottomLeft.y)
                                break;

                            float timer = missileWarning + missileFireInterval * missileCount;
                            // Arguments are the jittered position, total time, start delay (0.3 ×
                            // count) and warning length. Missiles therefore land in sequence along
                            // the line, from its start.
                            golem.LaunchMissile(missilePos + (Vector3)UnityEngine.Random.insideUnitCircle * missileError, timer, timer - missileWarning, missileWarning);

                            missileCount++;
                        }
                    }
                    break;
                case 1:
                    {
                        // Absolute boss-zone bounds: environment position plus the side offsets.
                        // These are used to drop missiles outside the arena.
                        float env_xLeft = armadilloEnvironment.transform.position.x + armadilloEnvironment.bossZoneLeftSide;
                        float env_xRight = armadilloEnvironment.transform.position.x + armadilloEnvironment.bossZoneRightSide;
                        float env_yTop = armadilloEnvironment.transform.position.y + armadilloEnvironment.bossZoneTopSide;
                        float env_yBottom = armadilloEnvironment.transform.position.y + armadilloEnvironment.bossZoneBottomSide;

                        Vector3 targetedPosition = CurrentTarget.transform.position;

                        Vector3 from = new Vector3(targetedPosition.x + UnityEngine.Random.Range(2f, 6f) * (targetedPosition.x > (handAreaBottomLeft.x + handAreaTopRight.x) / 2 ? 1 : -1) * (targetedPosition.y > (handAreaBottomLeft.y + handAreaTopRight.y) / 2 ? 1 : -1), handAreaTopRight.y + 5);
                        Vector3 normalized = (targetedPosition - from).normalized;

                        Vector3 targetFireBeginPosition = targetedPosition;

                        // Same walk-back as layout 0, so the central line matches that layout.
                        while (targetFireBeginPosition.y < handAreaTopRight.y - 2 && (targetFireBeginPosition.x >= handAreaBottomLeft.x && targetFireBeginPosition.x <= handAreaTopRight.x))
                        {
                            targetFireBeginPosition += -normalized * missileGap;
                        }

                        int missileCount = 0;
                        for (float i = 0; i < 20; i += missileGap)
                        {
                            float timer = missileWarning + missileFireInterval * missileCount;

                            Vector3 missilePos = targetFireBeginPosition + normalized * i;

                            if (missilePos.y <= handAreaBottomLeft.y)
                                break;

                            // left

                            for (int j = 1; j < 5; j++)
                            {
                                // The tiny random y offset (under 0.0625) varies each copy
                                // slightly. The zone check below discards copies outside the
                                // arena.
                                Vector3 leftMissilePos = missilePos + new Vector3(-j * 3.6f, UnityEngine.Random.Range(0, 0.0625f));
                                if (leftMissilePos.x >= env_xLeft && leftMissilePos.x <= env_xRight && leftMissilePos.y <= env_yTop && leftMissilePos.y >= env_yBottom)
                                {
                                    golem.LaunchMissile(leftMissilePos + (Vector3)UnityEngine.Random.insideUnitCircle * missileError, timer, timer - missileWarning, missileWarning);
                                }
                            }
                            for (int j = 1; j < 5; j++)
                            {
                                Vector3 rightMissilePos = missilePos + new Vector3(j * 3.6f, UnityEngine.Random.Range(0, 0.0625f));
                                if (rightMissilePos.x >= env_xLeft && rightMissilePos.x <= env_xRight && rightMissilePos.y <= env_yTop && rightMissilePos.y >= env_yBottom)
                                {
                                    golem.LaunchMissile(rightMissilePos + (Vector3)UnityEngine.Random.insideUnitCircle * missileError, timer, timer - missileWarning, missileWarning);
                                }
                            }

                            // Counted once per central point, so all side copies of one row share
                            // the same timer.
                            missileCount++;
                        }
                    }
                    break;
                default:
                    {
                        float env_xLeft = armadilloEnvironment.transform.position.x + armadilloEnvironment.bossZoneLeftSide;
                        float env_xRight = armadilloEnvironment.transform.position.x + armadilloEnvironment.bossZoneRightSide;
                        float env_yTop = armadilloEnvironment.transform.position.y + armadilloEnvironment.bossZoneTopSide;
                        float env_yBottom = armadilloEnvironment.transform.position.y + armadilloEnvironment.bossZoneBottomSide;
                        // The horizontal midpoint of the zone, where the vertical line starts in
                        // the second variant.
                        float env_xCenter = armadilloEnvironment.transform.position.x + (armadilloEnvironment.bossZoneLeftSide + armadilloEnvironment.bossZoneRightSide) / 2f;

                        int missileCount = 0;

                        Vector2 targetFireBeginPosition_left, targetFireDir_left, targetFireBeginPosition_right, targetFireDir_right;

                        // Equal chance of the two variants.
                        if (UnityEngine.Random.Range(0f, 100f) >= 50f)
                        {
                            // Diagonals from each top corner toward the opposite bottom corner,
                            // forming an X across the zone.
                            targetFireDir_left = new Vector2(env_xRight - env_xLeft, env_yBottom - env_yTop).normalized;
                            targetFireDir_right = new Vector2(env_xLeft - env_xRight, env_yBottom - env_yTop).normalized;
                            targetFireBeginPosition_left = new Vector2(env_xLeft, env_yTop);
                            targetFireBeginPosition_right = new Vector2(env_xRight, env_yTop);
                        }
                        else
                        {
                            targetFireDir_left = new Vector2(0, -1);
                            // Not normalised, so the horizontal line's points are 1.6 × missileGap
                            // apart and reach up to 32 units. It starts at the left edge at the
                            // target's height, while the other line falls straight down from the
                            // top centre.
                            targetFireDir_right = new Vector2(1.6f, 0);
                            targetFireBeginPosition_left = new Vector2(env_xCenter, env_yTop);
                            targetFireBeginPosition_right = new Vector2(env_xLeft, CurrentTarget.transform.position.y);
                        }

                        // Both lines advance together, so points with the same index share a
                        // timer. Points outside the zone are skipped, but the count still
                        // advances.
                        for (float i = 0; i < 20; i += missileGap)
                        {
                            float timer = missileWarning + missileFireInterval * missileCount;

                            // left
                            {
                                Vector2 missilePos = targetFireBeginPosition_left + targetFireDir_left * i;
                                if (missilePos.x >= env_xLeft && missilePos.x <= env_xRight && missilePos.y <= env_yTop && missilePos.y >= env_yBottom)
                                {
                                    golem.LaunchMissile(missilePos + UnityEngine.Random.insideUnitCircle * missileError, timer, timer - missileWarning, missileWarning);
                                }
                            }
                            // right
                            {
                                Vector2 missilePos = targetFireBeginPosition_right + targetFireDir_right * i;
                                if (missilePos.x >= env_xLeft && missilePos.x <= env_xRight && missilePos.y <= env_yTop && missilePos.y >= env_yBottom)
                                {
                                    golem.LaunchMissile(missilePos + UnityEngine.Random.insideUnitCircle * missileError, timer, timer - missileWarning, missileWarning);
                                }
                            }

                            missileCount++;
                        }
                    }
                    break;
            }

            // Cleared after a volley, which lets the missile timer run again on the next update.
            missileLaunch = false;
        }


        // Patterns are only started while both parts are idle, so a new pattern never overlaps a
        // running one.
        if (golem.HeadState == Unit_ArmadilloGolem_HeadState.Idle && golem.HandState == Unit_ArmadilloGolem_HandState.Idle)
        {
            if (handPatternTimer.Update(Time.deltaTime))
            {
                // Refills while one entry remains, so of each shuffled batch of five, four are
                // played before the next refill. Stomp appears twice per batch, which makes it
                // more likely.
                if (randomPatternForRoundRobin.Count <= 1)
                {
                    RestockPatterns();
                }

                switch (randomPatternForRoundRobin[0])
                {
                    case 0:
                        // Stomp count is 3 or 4, since the int max is excluded.
                        golem.HandPattern_Stomp(UnityEngine.Random.Range(3, 5), CurrentTarget.transform);
                        break;
                    case 1:
                        // 머리 패턴
                        if (hardPatternActivated)
                        {
                            golem.HeadPattern_Subshot(CurrentTarget.transform);
                        }
                        // The laser covers the hand area's x range, with y bounds shifted to 0.75
                        // below the bottom and 1 below the top.
                        golem.HandPattern_Laser(handAreaBottomLeft.x, handAreaTopRight.x, handAreaBottomLeft.y - 0.75f, handAreaTopRight.y - 1f);
                        break;
                    case 2:
                        // 버블 머리샷
                        golem.HeadPattern_SpreadBullet();
                        break;
                    case 3:
                        // 밟기
                        golem.HandPattern_ShockwaveSmash(CurrentTarget.transform);
                        break;
                }

                // Removed only after a pattern fires, so the front entry stays queued while the
                // timer is counting.
                randomPatternForRoundRobin.RemoveAt(0);
            }
        }
    }

    /// <summary>
    /// Replaces the default hand area. It also pushes the laser area (0.5 above the bottom, 3 below
    /// the top) and a missile effect zone (widened by 1 on each side, with 3 trimmed vertically) to
    /// the golem.
    /// </summary>
    public void SetArea(Vector2 bottomLeft, Vector2 topRight)
    {
        handAreaBottomLeft = bottomLeft;
        handAreaTopRight = topRight;
        golem.SetLaserPatternArea(handAreaBottomLeft.x, handAreaTopRight.x, handAreaBottomLeft.y + 0.5f, handAreaTopRight.y - 3);
        golem.SetMissileFxZone(bottomLeft + new Vector2(-1, 3), topRight + new Vector2(1, -3));
    }

    private void RestockPatterns()
    {
        // Clears first so a refill never stacks onto leftover entries.
        randomPatternForRoundRobin.Clear();
        randomPatternForRoundRobin.Add(0);
        randomPatternForRoundRobin.Add(0);
        randomPatternForRoundRobin.Add(1);
        randomPatternForRoundRobin.Add(2);
        randomPatternForRoundRobin.Add(3);

        randomPatternForRoundRobin.Shuffle();
    }

    public void SayErrorMessage()
    {
        // Non-server calls do nothing, since the message timer and the RPC run on the server only.
        if (!isServer)
            return;

        // Once all messages are used, further calls are ignored.
        if (errorMessageIndex < errorMessages.Length)
        {
            readySayErrorMessage = true;
        }
    }

    public void SayErrorMessage_DramaticDying()
    {
        if (!isServer)
            return;

        // Unlike SayErrorMessage, this one speaks at once, through the inherited
        // CreateSpeechBubble, with no queue or index.
        CreateSpeechBubble(errorMessage_DramaticDying.key, false, 2.5f, false, null);
    }

    /// <summary>
    /// The Server attribute restricts this to the server. It forwards the key to every client
    /// through the RPC below.
    /// </summary>
    [Server]
    public void CreateInstantSpeechBubble(string key, bool showName = true, float time = 2.5f, Loc.KeywordValue[] keywords = null)
    {
        RpcCreateInstantSpeechBubble(key, showName, time, keywords);
    }

    [ClientRpc]
    private void RpcCreateInstantSpeechBubble(string key, bool showName, float time, Loc.KeywordValue[] keywords)
    {
        // The speaker name is left empty when showName is false. The error messages pass false.
        string text = ((!showName) ? "" : Avatar.Name.ToString());
        // Localises the key. When keywords are given, they are substituted into the localised
        // text.
        string text2 = ((keywords != null) ? Loc.Convert(Loc._(key), keywords) : Loc._(key));
        // Spawns the bubble at the boss under the world-space UI root. Each client builds its own
        // bubble from the key it receives.
        UI_SpeechBubble_NonPool speechBubble = Instantiate(speechBubblePrefab, transform.position, Quaternion.identity, UIManager.Instance.GetRootFromType(EUIObjectPoolingParent.World).transform);
        speechBubble.Initialize(0f, text, text2, time, true, true);
        speechBubble.gameObject.SetActive(true);
        speechBubble.SetTopdownActor(TopdownActor);
        speechBubble.SetSpeaker(transform);
        // Also records the spoken line in the game log, using the localised text.
        GameLogWriter.Instance.WriteLog(Avatar.Name.ToString() + " : \"" + text2 + "\"", Color.white);
    }
}
