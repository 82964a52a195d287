/*
 * Plays a scripted creature sequence from global switches. Update turns one-way flags on in a
 * fixed order, and both animators read them through one shared transition list. A move switch
 * replays two curves as an offset from where the creature stood, and animator events slide a
 * shadow child, shake the camera and set a switch for other scenario objects.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScenarioQliphothRabbit : MonoBehaviour
{
    [Header("Grab")] public string grabSwitchName = "QLIPHOTH_GRAB";
    public string grabSwingSwitchName = "QLIPHOTH_SWING";
    public string grabEatSwitchName = "QLIPHOTH_EAT";

    public string grabAskardSwitchName = "ASKARD_ALPHA_ZERO";

    [Header("Move")] public string moveSwitchName = "QLIPHOTH_MOVE";
    public AnimationCurve moveCurve_x = new();
    public AnimationCurve moveCurve_y = new();
    Vector3 startPosition = Vector3.zero;

    [Header("End")] public string endSwitchName = "QLIPHOTH_END";

    public Animator2D_Basic animator;
    public Animator2D_Basic animator_Unlit;

    private void Start()
    {
        // States run IDLE, GRAB_PHASE1, GRAB_PHASE2, GRAB_PHASE3, GRAB_EAT, IDLE_DARK, END; the
        // same list goes to the lit and unlit animators so both follow the same flags.
        List<FSMTransitionMetadata> transitions = new List<FSMTransitionMetadata>
        {
            new("IDLE", "GRAB_PHASE1",
                new FSMTransitionCriteria(() => isGrab), false),
            new("GRAB_PHASE1", "GRAB_PHASE2",
                new FSMTransitionCriteria(() => isGrabSwing), false),
            new("GRAB_PHASE2", "GRAB_PHASE3",
                new FSMTransitionCriteria(() => true), true),
            new("GRAB_PHASE3", "GRAB_EAT",
                new FSMTransitionCriteria(() => isGrabEat), false),
            new("GRAB_EAT", "IDLE_DARK",
                new FSMTransitionCriteria(() => true), true),
            new("IDLE_DARK", "END",
                new FSMTransitionCriteria(() => isEnd), false)
        };

        animator.SetTransition(transitions);
        animator_Unlit.SetTransition(transitions);
    }

    bool isGrab;
    bool isGrabSwing;
    bool isGrabEat;

    float moveTime;
    bool isMoving;

    bool isEnd;

    private void Update()
    {
        // Grab
        if (!isGrab)
        {
            if (SwitchManager.GetSwitch(grabSwitchName))
                isGrab = true;
        }
        else
        {
            // The grab flags are nested, so the swing switch is only read after grab and the eat
            // switch only after swing.
            if (!isGrabSwing)
            {
                if (SwitchManager.GetSwitch(grabSwingSwitchName))
                    isGrabSwing = true;
            }
            else
            {
                if (!isGrabEat)
                {
                    if (SwitchManager.GetSwitch(grabEatSwitchName))
                        isGrabEat = true;
                }
            }
        }

        // Move
        if (!isMoving)
        {
            if (SwitchManager.GetSwitch(moveSwitchName))
            {
                isMoving = true;
                // Time.time is stored rather than accumulated, so the curves are evaluated in
                // seconds since the move switch was seen; 1.5 seconds in, the offset is
                // moveCurve_x and moveCurve_y at 1.5, added to startPosition.
                moveTime = Time.time;
                startPosition = transform.position;
            }
        }
        else
        {
            float currentMoveTime = (Time.time - moveTime);

            Vector3 moveDir = new Vector3(moveCurve_x.Evaluate(currentMoveTime),
                moveCurve_y.Evaluate(currentMoveTime), 0f);

            // Position is overwritten each frame while moving, so other movement of this transform
            // has no lasting effect.
            transform.position = startPosition + moveDir;
        }

        // End
        if (!isEnd && SwitchManager.GetSwitch(endSwitchName))
            isEnd = true;

        if (shadowTransform != null)
        {
            if (enableShadowOffset)
            {
                // The shadow only moves right, at 1 unit per second, until it is within 0.05 of
                // the chosen offset; from x 0 toward 0.45 it stops near 0.40 after about 0.4
                // seconds. If it already sits right of the target, it stays put.
                if (((shadowOffsetIndex == 0) ? shadowOffset : shadowOffset2) -
                    shadowTransform.localPosition.x > 0.05f)
                {
                    Vector3 shadowMoveDir =
                        Vector3.right * shadowMoveSpeed;

                    shadowTransform.localPosition += shadowMoveDir * Time.deltaTime;
                }
            }
            else
            {
                // With the offset disabled the shadow slides back left until x is at most 0.05.
                if (shadowTransform.localPosition.x > 0.05f)
                {
                    Vector3 shadowMoveDir =
                        Vector3.left * shadowMoveSpeed;

                    shadowTransform.localPosition += shadowMoveDir * Time.deltaTime;
                }
            }
        }
    }

    public Transform shadowTransform;

    float shadowMoveSpeed = 1f;

    float shadowOffset = 0.45f;

    float shadowOffset2 = 0.185f;

    bool enableShadowOffset;
    int shadowOffsetIndex;

    [AnimatorEvent]
    public void OnShadowOffset()
    {
        enableShadowOffset = true;
        shadowOffsetIndex = 0;
    }

    [AnimatorEvent]
    public void OnShadowOffset2()
    {
        enableShadowOffset = true;
        shadowOffsetIndex = 1;
    }

    [AnimatorEvent]
    public void OnShadowOffsetEnd()
    {
        enableShadowOffset = false;
    }

    [AnimatorEvent]
    public void ShakeCamera()
    {
        GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position,
            EShakeCameraType.Impact, Vector2.right * 0.4f, 0.4f, 1f);
    }

    [AnimatorEvent]
    public void GrabAskard()
    {
        // Triggered by an animation event; the switch it sets is read by other scenario code.
        SwitchManager.SetSwitch(grabAskardSwitchName, true);
    }
}
