/*
 * Plays a scripted hero scene driven by global switches. Each frame Update polls SwitchManager and
 * turns one-way flags on, and the animator transition criteria built in Start read those same
 * flags, so setting a switch advances the body and shadow animations without any direct call.
 * Landing and floating slide the body child vertically, while the move-point step slides the whole
 * object toward a target. The flags are never cleared, so each stage happens once per instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScenarioHeroChapter4Obj : MonoBehaviour
{
    [Header("Landing")] public string landingSwitchName = "HERO_BODY_LANDING";
    public float landingSpeed = 1f;

    [Header("Stun")] public string stunSwitchName = "HERO_STUN";

    [Header("Shadow")] public string shadowSwitchName = "HERO_SHADOW";

    public string shadowEatSwitchName = "HERO_SHADOW_EAT";

    [Header("Floating")] public string floatingSwitchName = "HERO_FLOATING";
    public float floatingSpeed = 1f;

    [Header("Move Point")] public string movePointSwitchName = "HERO_MOVE_POINT_START";
    public float moveSpeed = 5f;

    public Transform body;

    [Header("Components")] public Animator2D_Basic bodyAnimator;
    public SpriteRenderer bodyShadow;
    public Sprite bodyShadowEatSprite;

    bool isLanding;
    bool isStun;

    public Animator2D_Basic shadowAnimator;

    bool isShadow;
    bool isShadowEat;

    public float floatingYPosTarget;

    float floatingYPos;
    bool isFloating;

    public Transform movingPoint;
    bool isMoving;

    private void Start()
    {
        // Body states chain IDLE, IDLE_GROUNDED, STUN, SHADOW, SHADOW_LOOP in that order, so stun
        // only shows after landing finishes even if its switch came on earlier, and the body
        // leaves STUN only once the shadow eat flag is set.
        bodyAnimator.SetTransition(new List<FSMTransitionMetadata>
        {
            new("IDLE", "IDLE_GROUNDED",
                new FSMTransitionCriteria(() => isLanding), false),
            new("IDLE_GROUNDED", "STUN",
                new FSMTransitionCriteria(() => isStun), false),
            new("STUN", "SHADOW",
                new FSMTransitionCriteria(() => isShadowEat), false),
            new("SHADOW", "SHADOW_LOOP",
                new FSMTransitionCriteria(() => true), true),
        });

        shadowAnimator.SetTransition(new List<FSMTransitionMetadata>
        {
            new("IDLE", "START",
                new FSMTransitionCriteria(() => isShadow), false),
            new("START", "LOOP",
                new FSMTransitionCriteria(() => true), true),
            new("LOOP", "END",
                new FSMTransitionCriteria(() => isShadowEat), false)
        });
    }

    private void Update()
    {
        // Landing
        if (!isLanding && SwitchManager.GetSwitch(landingSwitchName))
        {
            // Slides the body down at landingSpeed per second and clears its local x and z; with
            // landingSpeed 1, a body starting at y 2 reaches 0 and sets the flag after about two
            // seconds.
            float currentBodyY = body.localPosition.y;
            currentBodyY = Mathf.MoveTowards(currentBodyY, 0f, landingSpeed * Time.deltaTime);
            body.localPosition = new Vector3(0f, currentBodyY, 0f);

            if (currentBodyY <= 0f)
                isLanding = true;
        }

        // Stun
        if (!isStun && SwitchManager.GetSwitch(stunSwitchName))
            isStun = true;

        // Shadow
        if (!isShadow)
        {
            if (SwitchManager.GetSwitch(shadowSwitchName))
                isShadow = true;
        }
        else
        {
            // Eat is only read once the shadow flag is set, so the shadow eat switch on its own
            // does nothing.
            if (!isShadowEat && SwitchManager.GetSwitch(shadowEatSwitchName))
                isShadowEat = true;
        }

        // Floating
        if (!isFloating)
        {
            if (SwitchManager.GetSwitch(floatingSwitchName))
                isFloating = true;
        }
        else
        {
            // Runs every frame after the floating switch, with no end flag, and starts from
            // whatever height landing may already have written this frame.
            float currentBodyY = body.localPosition.y;
            currentBodyY = Mathf.MoveTowards(currentBodyY, floatingYPosTarget, floatingSpeed * Time.deltaTime);
            body.localPosition = new Vector3(0f, currentBodyY, 0f);
        }

        // Move Point
        if (!isMoving)
        {
            if (SwitchManager.GetSwitch(movePointSwitchName))
                isMoving = true;
        }
        else
        {
            if (movingPoint != null)
            {
                Vector3 dir = movingPoint.position - transform.position;
                float dirMagntidue = dir.magnitude;

                // With moveSpeed 5 at 60 frames per second one step is about 0.083, smaller than
                // the 0.15 stop radius, so the object halts inside it instead of stepping past.
                if (dirMagntidue > 0.15f)
                {
                    Vector3 moveDir = dir.normalized * moveSpeed;
                    transform.position += moveDir * Time.deltaTime;
                }
            }
        }
    }

    #region Animator event

    [AnimatorEvent]
    public void OnShadowEat()
    {
        // Invoked as an animator event to swap the body shadow's sprite for the eaten version.
        bodyShadow.sprite = bodyShadowEatSprite;
    }

    #endregion
}
