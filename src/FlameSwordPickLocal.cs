/*
 * A pickup that is thrown from a start point to a random reachable spot. Horizontal motion moves
 * the root transform, and the arc's height is simulated on childTransform's local y. Initialize
 * chooses the landing spot and solves the arc. Update then integrates gravity, lands the pickup,
 * and picks it up when the combo effect's avatar comes close or the auto-destroy timer runs out.
 * Picking destroys the object, spawns a pickup effect and adds one sword to the combo effect, and
 * the animator switches from IDLE to GROUNDED once landed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class FlameSwordPickLocal : MonoBehaviour
{
    public float gravity = -9.81f;
    public float gravityScale = 1;
    public float gravityHeight = 4.75f;
    /// <summary>
    /// Horizontal velocity in units per second. Initialize sets it to the distance to the landing
    /// spot divided by lifeTime, and only magnetic steering changes it afterwards.
    /// </summary>
    Vector2 velocity = Vector3.zero;

    public float lifeTime = 2;
    Vector3 targetPosition = Vector3.zero;

    public GameObject pickFxPrefab;
    public SortingGroup sortingGroup;
    public Animator2D_Basic animator;
    public Transform childTransform;

    bool isGrounded = false;
    float currentY = 0;
    public float gravityVelocity = 0;
    float currentTime = 0;

    ComboEffect_FlameSword comboEffect = null;
    bool isPicked = false;
    public Timer autoDestroyTimer = new Timer(20f);
    public bool returnMagnetic = false;

    public bool IsGrounded { get => isGrounded; }
    public bool IsPicked { get => isPicked; }

    void Start()
    {
        var transitions = new List<FSMTransitionMetadata>() {
            new FSMTransitionMetadata("IDLE", "GROUNDED", new FSMTransitionCriteria(() => {
                        return isGrounded;
                    }))
            };
        animator.SetTransition(transitions);
    }

    /// <summary>
    /// Copies flight state, sorting order and the remaining auto-destroy ratio from another
    /// instance so this one continues its arc. velocity and targetPosition are left unchanged.
    /// </summary>
    public void CopyOrigin(FlameSwordPickLocal origin)
    {
        this.isGrounded = origin.isGrounded;
        this.currentY = origin.currentY;
        this.gravityScale = origin.gravityScale;
        this.gravityVelocity = origin.gravityVelocity;
        this.sortingGroup.sortingOrder = origin.sortingGroup.sortingOrder;
        this.lifeTime = origin.lifeTime;
        this.currentTime = origin.currentTime;
        this.returnMagnetic = origin.returnMagnetic;
        this.comboEffect = origin.comboEffect;

        this.autoDestroyTimer.Ratio = origin.autoDestroyTimer.Ratio;
    }

    void Update()
    {
        gravityVelocity += gravity * gravityScale * Time.deltaTime;
        currentY += gravityVelocity * Time.deltaTime;

        // Landing needs both a non-positive vertical speed and the child at or below zero. The
        // child height read here is the previous frame's value, because currentY is applied below.
        if (gravityVelocity <= 0 && childTransform.localPosition.y <= 0)
        {
            // The sorting order drops to 0 only on the first grounded frame.
            if (!isGrounded)
               sortingGroup.sortingOrder = 0;

            isGrounded = true;
            currentY = 0;
        }

        childTransform.localPosition = new Vector3(0, currentY, 0);

        // An unpicked sword picks itself once the 20 s auto-destroy timer fires, so its sword is
        // still handed back.
        if (!isPicked)
        {
            if (autoDestroyTimer.Update(Time.deltaTime))
                Pick();
        }

        if (!isGrounded)
        {
            currentTime += Time.deltaTime;

            if (returnMagnetic && comboEffect && comboEffect.Networkavatar)
            {
                // The target velocity covers the remaining gap in the remaining flight time,
                // clamped to at least 0.1 s so it cannot blow up near the end. Example: 2 units
                // away with 0.5 s left gives 4 units per second.
                float curLifeTime = lifeTime - currentTime;
                if(curLifeTime < 0.1f)
                    curLifeTime = 0.1f;

                Vector2 targetVelocity = (comboEffect.Networkavatar.transform.position - transform.position) / curLifeTime;

                // The blend factor grows with elapsed flight time, so steering is weak early and
                // near full later; Lerp clamps it at 1.
                velocity = Vector2.Lerp(velocity, targetVelocity, currentTime * 20f * Time.deltaTime);
            }

            transform.position += (Vector3)velocity * Time.deltaTime;
        }
        else
        {
            if (comboEffect && comboEffect.Networkavatar)
            {
                Vector3 avatarPos = comboEffect.Networkavatar.transform.position;
                Vector3 pickPos = transform.position;

                var sqrPos = (avatarPos - pickPos).sqrMagnitude;

                // 0.75 * 0.75 * 4 is 1.5 squared, so the avatar must be within 1.5 units to pick
                // the sword up.
                if (sqrPos < 0.75f * 0.75f * 4f)
                    Pick();
            }
        }
    }

    public void Pick()
    {
        // Unity defers Destroy to the end of the frame, so the rest of this method still runs.
        // isPicked stops a second call from adding another sword.
        Destroy(gameObject);
        if (!isPicked)
        {
            isPicked = true;

            if (pickFxPrefab)
                SpriteFx.Pool.Spawn(pickFxPrefab, transform.position);

            if (comboEffect)
                comboEffect.AddSword(1);
        }
    }

    public void Initialize(ComboEffect_FlameSword comboEffect, Vector3 startPosition, int fastFall)
    {
        this.comboEffect = comboEffect;

        // Integer Random.Range(-1, 1) returns only -1 or 0, and Mathf.Sign(0) is 1, so the sprite
        // is mirrored about half the time.
        this.transform.localScale = new Vector3(Mathf.Sign(UnityEngine.Random.Range(-1, 1))*1, 1, 1);

        // Jitters the flight time by up to 0.1 s either way.
        lifeTime += UnityEngine.Random.Range(-0.1f,0.1f);

        int overflow = 0;

        #region 
        if (comboEffect && comboEffect.Networkavatar)
        {
            // A positive FLAMESWORDRETURN stat enables magnetic steering back toward the avatar.
            if (comboEffect.Networkavatar.GetCustomStatUnsafe("FLAMESWORDRETURN") > 0)
            {
                returnMagnetic = true;
            }

            targetPosition = startPosition;
            // Tries up to 150 points within 4.25 units of the start, clamped into the rigidbody's
            // prevent bounds when those are active. A point is accepted when a straight ray from
            // it to the avatar hits nothing on the block layer. If every try is blocked,
            // targetPosition stays at startPosition.
            while (overflow < 150)
            {
                Vector3 positionError = startPosition + (Vector3)UnityEngine.Random.insideUnitCircle * 4.25f;

                if (comboEffect.Networkavatar.TopdownRigidbody)
                {
                    var rigid = comboEffect.Networkavatar.TopdownRigidbody;

                    if (rigid.calculatedPreventActivation)
                    {
                        positionError.x = Mathf.Clamp(positionError.x, rigid.calculatedPreventBottomLeft.x, rigid.calculatedPreventTopRight.x);
                        positionError.y = Mathf.Clamp(positionError.y, rigid.calculatedPreventBottomLeft.y, rigid.calculatedPreventTopRight.y);
                    }
                }

                Vector2 dir = comboEffect.Networkavatar.transform.position - positionError;

                RaycastHit2D ray = Physics2D.Raycast(positionError, dir.normalized, dir.magnitude, CombatManager.BlockCharacterLayerMask);
                if (ray)
                {
                    overflow += 1;
                    continue;
                }

                targetPosition = positionError;
                break;
            }
        }
        else
        {
            targetPosition = startPosition;
            // With no avatar, a point is accepted when a 0.5 radius circle there overlaps no
            // blocking collider; the same 150-try limit and fallback apply.
            while (overflow < 150)
            {
                Vector3 positionError = startPosition + (Vector3)UnityEngine.Random.insideUnitCircle * 4.25f;

                Collider2D col = Physics2D.OverlapCircle(positionError, 0.5f, CombatManager.BlockCharacterLayerMask);
                if (col)
                {
                    overflow += 1;
                    continue;
                }

                targetPosition = positionError;
                break;
            }
        }
        #endregion

        // Velocity uses lifeTime before the fast-fall scaling below.
        velocity = (targetPosition- startPosition) / lifeTime;
        gravityScale = 0;
        gravityVelocity = 0;
        currentY = 0;

        // fastFall is a percentage speed-up. Example: 50 gives a factor of 1.5, so a 2 s flight
        // becomes about 1.33 s.
        float fastFallSpeed = 1 + (float)fastFall / 100f;
        lifeTime /= fastFallSpeed;

        // Solves a symmetric arc. The effective acceleration, gravity * gravityScale, equals -8 *
        // gravityHeight / lifeTime², and the launch speed of half that times lifeTime peaks at
        // gravityHeight at lifeTime / 2. Example: gravity -9.81, height 4.75 and lifeTime 2 give a
        // scale of about 0.97 and a launch speed of 9.5.
        if (Mathf.Abs(gravity) > 0.0001f && lifeTime > 0.01f)
        {
            float halftime = (lifeTime);
            gravityScale = (-gravityHeight) / (0.5f * 0.25f * gravity * halftime * halftime);

            float halftime2 = lifeTime * 0.5f;
            gravityVelocity = -gravity * gravityScale * (halftime2);
        }
    }
}
