/*
 * Draws one beam that starts on a ring around a center point and extends along laserAngle until it
 * meets the edge of an axis-aligned box, resizing its sprite, end marker and damage collider to
 * that length every frame. Its phase moves from ready to active through an animator event, to
 * ending through EndLaser, and to deletable once the end sprite has faded. The owning controller
 * sets angle, center and box and polls IsActive and IsDeletable. While active and enabled for
 * damage it periodically overlaps its collider box to hurt living avatars, and an animator event
 * spawns impact effects at the beam end.
 */
using System.Collections.Generic;
using UnityEngine;

public class LibraryChapter4Dorm_CoreLaser : MonoBehaviour
{
    private Vector2 laserBoxBottomLeftPoint = Vector2.zero;
    private Vector2 laserBoxTopRightPoint = Vector2.zero;
    private Vector3 laserCenter = Vector2.zero;

    public float laserAngle = 0;
    private int laserNormalAngle = 0;

    public SpriteRenderer body;
    public Transform end;
    public Animator2D_SpriteRenderer bodyAnimator;
    public Animator2D_SpriteRenderer startAnimator;
    public Animator2D_SpriteRenderer endAnimator;

    private float laserCenterRadius;
    private SpriteRenderer endSpriteRenderer;

    private int laserPhase = 0; // Ready, Active, End, Deletable

    [Header("Damage Check")]
    public BoxCollider2D damageCheckCollider;
    public Timer damageCheckTimer = new Timer(0.2f);
    private bool onDamageCheck = false;
    public float damage = 8;

    [Header("Fx")]
    public List<GameObject> fxList = new List<GameObject>();
    private int fxIndex = 0;

    public bool IsActive()
    {
        return laserPhase == 1;
    }

    public bool IsDeletable()
    {
        return laserPhase == 3;
    }

    void Start()
    {
        endSpriteRenderer = end.GetComponent<SpriteRenderer>();

        // Body and start animators go from IDLE to LOOP at once and to END when the phase reaches
        // 2; the end animator only has the IDLE to LOOP step.
        List<FSMTransitionMetadata> stateTransitions = new List<FSMTransitionMetadata>();
        stateTransitions.Add(new FSMTransitionMetadata("IDLE", "LOOP", new FSMTransitionCriteria(() => { return true; }), true));
        stateTransitions.Add(new FSMTransitionMetadata("LOOP", "END", new FSMTransitionCriteria(() => { return laserPhase == 2; }), false));
        bodyAnimator.SetTransition(stateTransitions);
        startAnimator.SetTransition(stateTransitions);

        List<FSMTransitionMetadata> stateTransitions2 = new List<FSMTransitionMetadata>();
        stateTransitions2.Add(new FSMTransitionMetadata("IDLE", "LOOP", new FSMTransitionCriteria(() => { return true; }), true));
        endAnimator.SetTransition(stateTransitions2);
    }

    public void SetLaserCenter(Vector3 center, float radius)
    {
        laserCenter = center;
        laserCenterRadius = radius;
    }

    public void SetLaserbBox(Vector2 bottomLeft, Vector2 topRight)
    {
        laserBoxBottomLeftPoint = bottomLeft;
        laserBoxTopRightPoint = topRight;
    }

    public void TurnOnDamageCheck()
    {
        onDamageCheck = true;
    }

    /// <summary>
    /// For each of the four box edges it solves startPoint + direction * t for that edge's x or y,
    /// keeps hits with t &gt; 0 that fall within the edge's span, and takes the nearest distance as
    /// the beam length.
    /// </summary>
    public void UpdateLaser()
    {
        Vector3 startPoint = laserCenter + BratavexUtility.GetVector3FromAngle(laserAngle) * laserCenterRadius;
        body.transform.position = startPoint;
        body.transform.eulerAngles = new Vector3(0, 0, laserAngle);


        float result = 0;

        Vector3 direction = BratavexUtility.GetVector3FromAngle(laserAngle);
        
        Vector2 startPoint2D = (Vector2)startPoint;
        Vector2 direction2D = (Vector2)direction;

        float minH = float.MaxValue;
        Vector2 hitNormal = Vector2.zero;
        // Edges parallel to the direction are skipped by the 0.0001 threshold, avoiding division
        // by nearly zero; e.g. a direction of (0,1) tests only the bottom and top edges.
        if (Mathf.Abs(direction2D.x) > 0.0001f)
        {
            float t = (laserBoxBottomLeftPoint.x - startPoint2D.x) / direction2D.x;
            if (t > 0)
            {
                float h = startPoint2D.y + direction2D.y * t;
                if (h >= laserBoxBottomLeftPoint.y && h <= laserBoxTopRightPoint.y)
                {
                    // Multiplying t by the direction's length turns the ray parameter into a
                    // distance, so the result holds even if the direction is not unit length.
                    float realH = t * direction2D.magnitude;
                    if (realH < minH)
                    {
                        minH = realH;
                        // The stored normal points into the box, here +x for the left edge.
                        hitNormal = new Vector2(1, 0);
                    }
                }
            }
        }
        if (Mathf.Abs(direction2D.x) > 0.0001f)
        {
            float t = (laserBoxTopRightPoint.x - startPoint2D.x) / direction2D.x;
            if (t > 0)
            {
                float h = startPoint2D.y + direction2D.y * t;
                if (h >= laserBoxBottomLeftPoint.y && h <= laserBoxTopRightPoint.y)
                {
                    float realH = t * direction2D.magnitude;
                    if (realH < minH)
                    {
                        minH = realH;
                        hitNormal = new Vector2(-1, 0);
                    }
                }
            }
        }
        if (Mathf.Abs(direction2D.y) > 0.0001f)
        {
            float t = (laserBoxBottomLeftPoint.y - startPoint2D.y) / direction2D.y;
            if (t > 0)
            {
                float w = startPoint2D.x + direction2D.x * t;
                if (w >= laserBoxBottomLeftPoint.x && w <= laserBoxTopRightPoint.x)
                {
                    float realH = t * direction2D.magnitude;
                    if (realH < minH)
                    {
                        minH = realH;
                        hitNormal = new Vector2(0, 1);
                    }
                }
            }
        }
        if (Mathf.Abs(direction2D.y) > 0.0001f)
        {
            float t = (laserBoxTopRightPoint.y - startPoint2D.y) / direction2D.y;
            if (t > 0)
            {
                float w = startPoint2D.x + direction2D.x * t;
                if (w >= laserBoxBottomLeftPoint.x && w <= laserBoxTopRightPoint.x)
                {
                    float realH = t * direction2D.magnitude;
                    if (realH < minH)
                    {
                        minH = realH;
                        hitNormal = new Vector2(0, -1);
                    }
                }
            }
        }

        
        // If no edge is hit ahead, result stays 0 and the beam collapses to zero length while
        // laserNormalAngle keeps its last value. Example: start (0,1.25), direction (0,1), box top
        // at y=1.5: the bottom gives t=-2.75 and is rejected, the top gives t=0.25 with x=0
        // inside, so the beam is 0.25 long with normal (0,-1).
        if (minH < float.MaxValue)
        {
            result = minH;

            if (hitNormal != Vector2.zero)
            {
                laserNormalAngle = Mathf.RoundToInt(BratavexUtility.GetAngleFromVector(hitNormal));
            }
        } 

        // Sprite height, end marker and collider all use the same length, with the collider
        // centered halfway along the beam.
        body.size = new Vector2(body.size.x, result);
        end.localPosition = new Vector3(0, result, 0);
        damageCheckCollider.transform.localPosition = new Vector3(0, result * 0.5f, 0);
        damageCheckCollider.size = new Vector2(damageCheckCollider.size.x, result);
    }

    /// <summary>
    /// Static buffer shared by all lasers, so one overlap sees at most 20 colliders.
    /// </summary>
    static Collider2D[] colliders = new Collider2D[20];

    void Update()
    {
        UpdateLaser();

        if (laserPhase == 1)
        {
            if (onDamageCheck)
            {
                if (damageCheckTimer.Update(Time.deltaTime))
                {
                    // The box is rotated by laserAngle to line up with the beam and filtered by
                    // CombatManager.Topdown1FLayerMask.
                    int count = Physics2D.OverlapBoxNonAlloc(damageCheckCollider.transform.position, damageCheckCollider.size, laserAngle, colliders, CombatManager.Topdown1FLayerMask);
                    for (int i = 0; i < count; i++)
                    {
                        // Only hitboxes whose combat behaviour is a living UnitAvatar take damage,
                        // and each is hit again on every check tick it still overlaps.
                        if (colliders[i].TryGetComponent<Hitbox>(out Hitbox hit))
                        {
                            CombatBehaviour comb = hit.GetCombatBehaviour();
                            if (comb)
                            {
                                UnitAvatar avatar = comb as UnitAvatar;
                                if (avatar != null)
                                {
                                    if (avatar.IsDead == false)
                                    {
                                        float dam = damage;
                                        // Damage is sent as projectile damage from a trap,
                                        // directed along the beam.
                                        avatar.ApplyDamage(DamageInstance.GetDamage(null, null, avatar.transform.position, uint.MaxValue, dam, EDamageType.Projectile, EDamageFromType.Trap, BratavexUtility.GetVector2FromAngle(laserAngle), 0, 0));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        if (laserPhase == 2)
        {
            // END

            Color col = endSpriteRenderer.color;
            col.a = Mathf.MoveTowards(col.a, 0, Time.deltaTime * 4.0f);
            endSpriteRenderer.color = col;

            // At 4 alpha per second a fully opaque end sprite drops below 0.01 in about 0.25 s,
            // after which the controller may destroy the group.
            if (col.a < 0.01f)
            {
                laserPhase = 3;
            }
        }
    }

    /// <summary>
    /// Animator callback that makes the beam active, enabling damage ticks and impact effects.
    /// </summary>
    [AnimatorEvent]
    public void Anim_LaserActive()
    {
        laserPhase = 1;
    }

    [AnimatorEvent]
    public void Anim_CreateFx()
    {
        if (laserPhase == 1)
        {
            // Effects cycle through fxList in order, wrapping to the start, and are rotated to the
            // last hit edge's normal; fxList must not be empty.
            SpriteFx fx = SpriteFx.Pool.Spawn(fxList[fxIndex], end.transform.position, null);
            fx.SetRotation(new Vector3(0, 0, laserNormalAngle));

            fxIndex++;
            if (fxIndex >= fxList.Count)
                fxIndex = 0;
        }
    }

    /// <summary>
    /// Called by the controller; the animators react through the phase-2 transition and Update
    /// fades the end sprite.
    /// </summary>
    public void EndLaser()
    {
        laserPhase = 2;
    }
}
