/*
 * Simulates a top-down actor's body: a height kept in transform.position.z that moves under
 * gravity or toward a hover target, and planar x/y motion that is stopped by raycasts against
 * tile, cliff and pit layers. Each Update integrates height and grounding, decays the external
 * force, adds it to the moves queued by RequestMove, then calls Move, which clips the step against
 * an optional confinement box and the collision rays before translating. After moving, four pit
 * probes decide whether a fall starts or ends, the body sprite is offset, faded and scaled by
 * height, and the object's layer is picked from height and grounding. Awake must fill the prevent
 * lists and Start must compute ray spacing before the first Move.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using FMODUnity;

[RequireComponent(typeof(TopdownActorRenderingMetadata))]
public class TopdownRigidbodyLocal : MonoBehaviour
{
    /// <summary>
    /// Gravity in units per second squared, applied to the z height; being negative, it pulls
    /// toward the ground plane at z = 0.
    /// </summary>
    public const float Gravity = -25;

    private const float SkinWidth = 0.005f;
    /// <summary>
    /// Counters, not flags: SetFlyState and SetBlockFlying add or subtract one per call, so
    /// overlapping sources stack. Flight is active while isFlying is above zero and blockFlying is
    /// zero or below.
    /// </summary>
    private sbyte isFlying = 0;
    private sbyte blockFlying = 0;

    [Header("날기")]
    public float flyTargetHeight = 0.3f;
    public float flySpeedMultiplier = 1f;

    [Header("Prevent Position")]
    public List<bool> isPreventPosition = new List<bool>();
    public List<Vector3> preventAreaBottomLeft = new List<Vector3>();
    public List<Vector3> preventAreaTopRight = new List<Vector3>();
    /// <summary>
    /// Cached result of UpdatePreventArea, which Move reads every call so the lists are not
    /// rescanned per move.
    /// </summary>
    public bool calculatedPreventActivation = false;
    public Vector2 calculatedPreventBottomLeft;
    public Vector2 calculatedPreventTopRight;
    public const int PreventConstLayerCount = 5;

    [Header("Movement Collision Detection")]
    public float maxSlopeAngl = 80;
    /// <summary>
    /// While this is false and the body is grounded, pits join the movement collision mask.
    /// </summary>
    public NestedBoolean dashPitCollisionIgnore = NestedBoolean.Default;
    /// <summary>
    /// Body sprite alpha used while height is above -0.4; fading into a pit multiplies it.
    /// </summary>
    public float baseAlpha = 1f;

    [Header("Pit Falling")]
    public float pitFallingColliderOffset = 0;
    public bool canMoveThroughTileLayer = false;
    public CharacterDash currentDash;
    public EHiddenType hiddenType = EHiddenType.None;

    [Header("Physics")]
    public float mass = 1;
    public float gravityScale { get; private set; } = 1;
    /// <summary>
    /// Facing is stored as the sign of localScale.x and keeps its magnitude when set; a value of 0
    /// counts as facing right because Mathf.Sign returns 1 for 0.
    /// </summary>
    public float Direction
    {
        get { return Mathf.Sign(transform.localScale.x); }
        set
        {
            float dir = Mathf.Sign(value);
            Vector3 localScale = transform.localScale;
            localScale.x = dir * Mathf.Abs(localScale.x);
            transform.localScale = localScale;
        }
    }

    public float GravityVelocity { get; private set; }
    public bool IsGrounded => isGrounded;
    /// <summary>
    /// Setting the height also repositions the body sprite at once instead of waiting for the next
    /// Update.
    /// </summary>
    public float YPosition
    {
        get => transform.position.z;
        set
        {
            Vector3 pos = transform.position;
            pos.z = value;
            transform.position = pos;
            UpdateBodyYPosition(value);
        }
    }
    public bool IsLastGroundedPositionInitialized { get; private set; }
    public Vector3 LastGroundedPosition { get; private set; }
    public bool IsPitFalling { get; private set; }
    public Vector2 ExternalForce => externalForce;

    private bool isGroundedLastFrame = true;

    public event System.Action OnGroundedAuthority;
    public event System.Action OnBeginFallingAuthority;
    public event System.Action OnEndFallingAuthority;

    public TopdownActorRenderingMetadata TopdownActor { get; private set; }
    public CircleCollider2D MovementCollider { get; private set; }

    /// <summary>
    /// Gains time in CheckPitStandingAuthority while all four probes overlap a pit and is reset
    /// otherwise; its Check decides when a fall starts.
    /// </summary>
    public Timer pitStandingCoyoteTimer = new Timer(0.0166666f);

    /// <summary>
    /// Set whenever the body is airborne or pit collision is being ignored, so pits stop blocking
    /// movement. CheckPitStandingAuthority clears it only once the body is grounded with every
    /// probe off pits, letting a body that lands or dashes onto a pit keep moving across it.
    /// </summary>
    private bool enablePitMovement = false;

    [Header("External Force")]
    public Vector2 externalForce = Vector2.zero;
    /// <summary>
    /// Grounded decay in units per second: with drag 13, a push of 6.5 reaches zero after 0.5 s of
    /// grounded frames through MoveTowards.
    /// </summary>
    public float ExternalForceDrag { get; } = 13f;
    public float ExternalForceDragAirborne { get; } = 8.5f;
    /// <summary>
    /// Airborne decay applies only while IsTrue() holds for this value; otherwise the force
    /// persists unchanged in the air.
    /// </summary>
    public sbyte externalForceAirborneControl = 0;

    /// <summary>
    /// The prevent lists must hold five entries before PreventPosition indexes them, so they are
    /// padded here along with the component lookups.
    /// </summary>
    private void Awake()
    {
        TopdownActor = GetComponent<TopdownActorRenderingMetadata>();
        MovementCollider = GetComponent<CircleCollider2D>();

        for (int i = 0; i < PreventConstLayerCount; i++)
        {
            isPreventPosition.Add(false);
            preventAreaBottomLeft.Add(default);
            preventAreaTopRight.Add(default);
        }
    }
    /// <summary>
    /// Clears pit state so a re-enabled body starts out standing rather than falling.
    /// </summary>
    private void OnEnable()
    {
        pitStandingCoyoteTimer.SetTimer(0);
        IsPitFalling = false;
    }

    private void Start()
    {
        // Fallback respawn point until a pit-free grounded frame overwrites it.
        LastGroundedPosition = transform.position;
        CalculateRaySpacing();
        // Starting facing right means horizontal rays cast to the right until a nonzero move.x
        // sets the facing.
        collisions.faceDir = 1;
    }

    private void Update()
    {
        {
            // Ordinary gravity applies when flight is blocked or no source has asked for it.
            if (blockFlying > 0 || isFlying <= 0)
            {
                GravityVelocity += Gravity * gravityScale * Time.deltaTime;
            }
            else
            {
                float currentHeight = YPosition;
                float difference = flyTargetHeight - currentHeight;

                if (currentHeight < flyTargetHeight)
                {
                    // Below the target, velocity is set rather than accumulated, so the rise slows
                    // as the gap closes; above it, gravity brings the body back down.
                    GravityVelocity = difference * flySpeedMultiplier;
                }
                else
                {
                    GravityVelocity += Gravity * gravityScale * Time.deltaTime; // 중력 적용해서 내려가는 중
                }
            }

            Vector3 vPosition = transform.position;
            vPosition.z += GravityVelocity * Time.deltaTime;

            // While falling into a pit the ground plane is ignored: the body sinks until it is
            // clamped at -20 and is never grounded.
            if (IsPitFalling)
            {
                if (vPosition.z <= -20f)
                {
                    GravityVelocity = 0;
                    vPosition.z = -20f;
                }
                isGrounded = false;
            }
            else if (vPosition.z <= 0f)
            {
                // Landing counts as grounded only when gravity pulls down and the body is not
                // rising; a zero or negative gravityScale leaves it ungrounded at z = 0.
                // OnGroundedAuthority fires only on the first grounded frame after an airborne
                // one.
                if (gravityScale > 0 && GravityVelocity <= 0)
                {
                    if (isGroundedLastFrame == false)
                    {
                        OnGroundedAuthority?.Invoke();
                    }

                    isGrounded = true;
                }
                else
                {
                    isGrounded = false;
                }
                GravityVelocity = 0f;
                vPosition.z = 0f;
            }
            else
            {
                isGrounded = false;
            }
            transform.position = vPosition;


            // A mask of 0 makes Move skip all raycasts.
            int layer = 0;
            if (canMoveThroughTileLayer == false)
            {
                layer = layer | CombatManager.TileLayerMask;
                layer = layer | CombatManager.CliffLayerMask;
            }
            // Pits block only while grounded, not dash-ignoring and not already in pit movement;
            // any other case turns pit movement on, so pits stay passable.
            if (isGrounded && dashPitCollisionIgnore.IsFalse())
            {
                if (!enablePitMovement)
                {
                    layer = layer | CombatManager.PitLayerMask;
                }
            }
            else if (!enablePitMovement) enablePitMovement = true;

            isGroundedLastFrame = isGrounded;

            if (IsGrounded)
            {
                externalForce = Vector2.MoveTowards(externalForce, Vector2.zero, ExternalForceDrag * Time.deltaTime);
            }
            else if (externalForceAirborneControl.IsTrue())
            {
                externalForce = Vector2.MoveTowards(externalForce, Vector2.zero, ExternalForceDragAirborne * Time.deltaTime);
            }

            // A falling body gets no push, so it cannot drift out of the pit.
            if (IsPitFalling) externalForce = Vector3.zero;
            // Queued moves and the external push are combined into one step; clearing the queue
            // after Move makes each request apply exactly once.
            moveRequestInThisFrame += externalForce * Time.deltaTime;

            Move(moveRequestInThisFrame, layer);
            moveRequestInThisFrame = Vector3.zero;
        }

        // These run after Move so the pit probes, body sprite and layer all use the new position.
        CheckPitStandingAuthority();
        UpdateBodyYPosition(transform.position.z);
        UpdateAirLayer();
    }

    public void SetGravityVelocity(float v) => GravityVelocity = v;
    public void SetGravityScale(float scale) => gravityScale = scale;
    public void SetGravityVelocityAndScale(float v, float scale)
    {
        GravityVelocity = v;
        gravityScale = scale;
    }

    /// <summary>
    /// Each true call needs a matching false call, or the counter stays raised.
    /// </summary>
    public void SetFlyState(bool value)
    {
        if (value) isFlying++;
        else isFlying--;
    }

    public void SetBlockFlying(bool value)
    {
        if (value) blockFlying++;
        else blockFlying--;
    }
    
    /// <summary>
    /// Replaces rather than adds to the current push; unless ignoreMass is set, it is divided by
    /// mass, so mass 2 halves it.
    /// </summary>
    public void SetExternalForce(Vector2 force, bool ignoreMass = false)
    {
        if (ignoreMass) externalForce = force;
        else externalForce = force / mass;
    }

    private Vector2 moveRequestInThisFrame;
    /// <summary>
    /// Several requests in one frame sum into a single step.
    /// </summary>
    public void RequestMove(Vector2 move) => moveRequestInThisFrame += move;

    #region Raycasting
    /// <summary>
    /// Collision flags are reset and the requested step kept in moveAmountOld. With a confinement
    /// box active, an axis is zeroed only when the body is already past that edge and still moving
    /// outward: for a box spanning x 0 to 10 at x = -1, move.x = -0.5 becomes 0 and sets
    /// collisions.left, while +0.5 passes.
    /// </summary>
    public void Move(Vector2 move, int layer)
    {
        UpdateRaycastOrigins();
        collisions.Reset();
        collisions.moveAmountOld = move;
        Vector3 currentPosition = transform.position;

        if (calculatedPreventActivation)
        {
            if (move.x < 0 && currentPosition.x < calculatedPreventBottomLeft.x)
            {
                collisions.left = true;
                move.x = 0;
            }
            else if (move.x > 0 && currentPosition.x > calculatedPreventTopRight.x)
            {
                collisions.right = true;
                move.x = 0;
            }

            if (move.y < 0 && currentPosition.y < calculatedPreventBottomLeft.y)
            {
                collisions.below = true;
                move.y = 0;
            }
            else if (move.y > 0 && currentPosition.y > calculatedPreventTopRight.y)
            {
                collisions.above = true;
                move.y = 0;
            }
        }

        if (layer != 0)
        {
            if (move.x != 0)
            {
                collisions.faceDir = (int)Mathf.Sign(move.x);
            }

            // Horizontal runs first because it can change both axes for slopes, and the vertical
            // rays are shifted by the final move.x.
            HorizontalCollisions(ref move, layer);

            if (move.y != 0)
            {
                VerticalCollisions(ref move, layer);
            }
        }

        transform.Translate(move);
    }

    /// <summary>
    /// Rays start at the bottom corner on the facing side and step upward by horizontalRaySpacing.
    /// Their length is the move plus skinWidth, or 0.03 for tiny moves so adjacent walls still
    /// register; each hit shortens the length so later rays only catch closer obstacles.
    /// </summary>
    private void HorizontalCollisions(ref Vector2 moveAmount, int layer)
    {
        float directionX = collisions.faceDir;
        float rayLength = Mathf.Abs(moveAmount.x) + skinWidth;

        if (Mathf.Abs(moveAmount.x) < skinWidth)
        {
            rayLength = 0.03f;
        }

        for (int i = 0; i < horizontalRayCount; i++)
        {
            Vector2 rayOrigin = (directionX == -1) ? raycastOrigins.bottomLeft : raycastOrigins.bottomRight;
            rayOrigin += Vector2.up * (horizontalRaySpacing * i);
            RaycastHit2D hit = Physics2D.Raycast(rayOrigin, Vector2.right * directionX, rayLength, layer);

            Debug.DrawRay(rayOrigin, Vector2.right * directionX, Color.red);
            // A hit at distance 0 means the ray started inside a collider and is skipped.
            if (hit && hit.distance != 0)
            {
                float slopeAngle = Vector2.Angle(hit.normal, Vector2.up);

                // Only the lowest ray can start a climb. For a new slope angle, the gap up to the
                // slope is taken off before ClimbSlope and added back after, so the body crosses
                // the gap flat and climbs only with the remainder.
                if (i == 0 && slopeAngle <= maxSlopeAngl)
                {
                    if (collisions.descendingSlope)
                    {
                        collisions.descendingSlope = false;
                        moveAmount = collisions.moveAmountOld;
                    }
                    float distanceToSlopeStart = 0;
                    if (slopeAngle != collisions.slopeAngleOld)
                    {
                        distanceToSlopeStart = hit.distance - skinWidth;
                        moveAmount.x -= distanceToSlopeStart * directionX;
                    }
                    ClimbSlope(ref moveAmount, slopeAngle, hit.normal);
                    moveAmount.x += distanceToSlopeStart * directionX;
                }

                // Otherwise it is a wall: x is cut to the hit distance minus skin, and during a
                // climb y is recomputed from the slope's tangent so the body stays on the slope.
                if (!collisions.climbingSlope || slopeAngle > maxSlopeAngl)
                {
                    moveAmount.x = (hit.distance - skinWidth) * directionX;
                    rayLength = hit.distance;

                    if (collisions.climbingSlope)
                    {
                        moveAmount.y = Mathf.Tan(collisions.slopeAngle * Mathf.Deg2Rad) * Mathf.Abs(moveAmount.x);
                    }

                    collisions.collisionLayer = hit.transform.gameObject.layer;

                    collisions.left = directionX == -1;
                    collisions.right = directionX == 1;
                }
            }
        }
    }

    /// <summary>
    /// Rays run along the bottom or top edge, shifted by moveAmount.x so they test where the body
    /// will be after the horizontal step.
    /// </summary>
    private void VerticalCollisions(ref Vector2 moveAmount, int layer)
    {
        float directionY = Mathf.Sign(moveAmount.y);
        float rayLength = Mathf.Abs(moveAmount.y) + skinWidth;

        for (int i = 0; i < verticalRayCount; i++)
        {
            Vector2 rayOrigin = (directionY == -1) ? raycastOrigins.bottomLeft : raycastOrigins.topLeft;
            rayOrigin += Vector2.right * (verticalRaySpacing * i + moveAmount.x);
            RaycastHit2D hit = Physics2D.Raycast(rayOrigin, Vector2.up * directionY, rayLength, layer);

            Debug.DrawRay(rayOrigin, Vector2.up * directionY, Color.red);
            if (hit)
            {
                moveAmount.y = (hit.distance - skinWidth) * directionY;
                rayLength = hit.distance;

                // While climbing, x is recomputed from the clipped y so the step keeps the slope's
                // direction.
                if (collisions.climbingSlope)
                {
                    moveAmount.x = moveAmount.y / Mathf.Tan(collisions.slopeAngle * Mathf.Deg2Rad) * Mathf.Sign(moveAmount.x);
                }

                collisions.collisionLayer = hit.transform.gameObject.layer;

                collisions.below = directionY == -1;
                collisions.above = directionY == 1;
            }
        }

        // A final ray from the new height looks for a change of slope ahead; if the angle differs,
        // x stops at that slope's start and the new angle is recorded for the next step.
        if (collisions.climbingSlope)
        {
            float directionX = Mathf.Sign(moveAmount.x);
            rayLength = Mathf.Abs(moveAmount.x) + skinWidth;
            Vector2 rayOrigin = ((directionX == -1) ? raycastOrigins.bottomLeft : raycastOrigins.bottomRight) + Vector2.up * moveAmount.y;
            RaycastHit2D hit = Physics2D.Raycast(rayOrigin, Vector2.right * directionX, rayLength, layer);

            if (hit)
            {
                float slopeAngle = Vector2.Angle(hit.normal, Vector2.up);
                if (slopeAngle != collisions.slopeAngle)
                {
                    moveAmount.x = (hit.distance - skinWidth) * directionX;
                    collisions.slopeAngle = slopeAngle;
                    collisions.slopeNormal = hit.normal;
                }
            }
        }
    }

    /// <summary>
    /// Converts horizontal distance into motion along the slope: at 30° and distance 1, y becomes
    /// 0.5 and x about 0.866. It applies only when the existing y is not already larger, so a
    /// bigger upward move is kept.
    /// </summary>
    private void ClimbSlope(ref Vector2 moveAmount, float slopeAngle, Vector2 slopeNormal)
    {
        float moveDistance = Mathf.Abs(moveAmount.x);
        float climbMoveAmountY = Mathf.Sin(slopeAngle * Mathf.Deg2Rad) * moveDistance;

        if (moveAmount.y <= climbMoveAmountY)
        {
            moveAmount.y = climbMoveAmountY;
            moveAmount.x = Mathf.Cos(slopeAngle * Mathf.Deg2Rad) * moveDistance * Mathf.Sign(moveAmount.x);
            collisions.below = true;
            collisions.climbingSlope = true;
            collisions.slopeAngle = slopeAngle;
            collisions.slopeNormal = slopeNormal;
        }
    }

    /// <summary>
    /// Bounds are shrunk by skinWidth on each side so rays start just inside the collider.
    /// </summary>
    public void UpdateRaycastOrigins()
    {
        Bounds bounds = MovementCollider.bounds;
        bounds.Expand(skinWidth * -2);

        raycastOrigins.bottomLeft = new Vector2(bounds.min.x, bounds.min.y);
        raycastOrigins.bottomRight = new Vector2(bounds.max.x, bounds.min.y);
        raycastOrigins.topLeft = new Vector2(bounds.min.x, bounds.max.y);
        raycastOrigins.topRight = new Vector2(bounds.max.x, bounds.max.y);
    }

    /// <summary>
    /// One ray per 1/8 unit, spread edge to edge: a collider 0.53 tall shrinks to 0.5, giving 4
    /// rays spaced 0.5/3 ≈ 0.167. It is called from Start, so a later collider resize needs another
    /// call.
    /// </summary>
    public void CalculateRaySpacing()
    {
        Bounds bounds = MovementCollider.bounds;
        bounds.Expand(skinWidth * -2);

        float boundsWidth = bounds.size.x;
        float boundsHeight = bounds.size.y;

        horizontalRayCount = Mathf.RoundToInt(boundsHeight / dstBetweenRays);
        verticalRayCount = Mathf.RoundToInt(boundsWidth / dstBetweenRays);

        horizontalRaySpacing = bounds.size.y / (horizontalRayCount - 1);
        verticalRaySpacing = bounds.size.x / (verticalRayCount - 1);
    }
    #endregion
    /// <summary>
    /// Per-Move collision result; Reset moves the previous slope angle into slopeAngleOld so
    /// HorizontalCollisions can tell whether a slope is new.
    /// </summary>
    public struct CollisionInfo
    {
        public bool above, below;
        public bool left, right;
        public bool climbingSlope;
        public bool descendingSlope;
        public bool slidingDownMaxSlope;
        public float slopeAngle, slopeAngleOld;
        public Vector2 slopeNormal;
        public Vector2 moveAmountOld;
        public int faceDir;
        public int collisionLayer;
        public void Reset()
        {
            above = below = false;
            left = right = false;
            climbingSlope = false;
            descendingSlope = false;
            slidingDownMaxSlope = false;

            slopeNormal = Vector2.zero;
            slopeAngleOld = slopeAngle;
            slopeAngle = 0;

            // -1 marks that nothing was hit during this move.
            collisionLayer = -1;
        }
    }

    public const float skinWidth = 0.015f;
    private const float dstBetweenRays = 1 / 8f;
    [HideInInspector] public int horizontalRayCount;
    [HideInInspector] public int verticalRayCount;
    [HideInInspector] public float horizontalRaySpacing;
    [HideInInspector] public float verticalRaySpacing;
    public RaycastOrigins raycastOrigins;
    public CollisionInfo collisions;
    public bool isGrounded;

    [Header("Pit Falling")]
    public StudioEventEmitter fallingSoundEvent;
    /// <summary>
    /// Makes the plop effect and sound play once per fall; ending a fall through
    /// RpcSetPitFalling(false) rearms it.
    /// </summary>
    public bool wasPlopFxPlayed = false;

    public struct RaycastOrigins
    {
        public Vector2 topLeft, topRight;
        public Vector2 bottomLeft, bottomRight;
    }


    #region Checking Pit Standing
    /// <summary>
    /// Above -0.4 the body sprite sits at the height with scale 1 and base alpha. Lower down it
    /// looks under the actor for a PitWater, or else a tile on the floor's upper ground and then
    /// ground layer through TileDatabase, to choose a plop effect and sound. If one is found, the
    /// effect plays once and the body is hidden; otherwise the body shrinks and fades with depth.
    /// </summary>
    private void UpdateBodyYPosition(float yPosition)
    {
        float scale;
        Vector3 bodyPosition = TopdownActor.body.localPosition;
        Color color = Color.white;
        if (TopdownActor.bodyRenderer) color = TopdownActor.bodyRenderer.color;


        if (yPosition > -0.4f)
        {
            scale = 1;
            color.a = baseAlpha;
            bodyPosition.y = yPosition;
        }
        else
        {
            GameObject plopFxPrefab = null;

            var value = new EventReference();

            Collider2D overlaped = Physics2D.OverlapPoint(transform.position, CombatManager.PitLayerMask);
            if (overlaped)
            {
                var water = overlaped.GetComponent<PitWater>();
                if (water)
                {
                    plopFxPrefab = water.plopFxPrefab;
                    value = water.plopSoundEvent;
                }
                else
                {
                    var floor = overlaped.transform.root.GetComponent<TileFloorGenerator>();
                    if (floor)
                    {
                        var pos = transform.position - floor.transform.position;
                        var tilePos = new Vector3Int(Mathf.FloorToInt(pos.x), Mathf.FloorToInt(pos.y));
                        var tile = floor.upperGround.GetTile(tilePos);
                        if (tile)
                        {
                            var entity = TileDatabase.FindGroundTile(tile);
                            plopFxPrefab = entity.pitFallPlopFxPrefab;
                            value = entity.pitFallPlopSoundEvent;
                        }
                        else
                        {
                            var groundTile = floor.ground.GetTile(tilePos);
                            if (groundTile)
                            {
                                var entity = TileDatabase.FindGroundTile(groundTile);
                                plopFxPrefab = entity.pitFallPlopFxPrefab;
                                value = entity.pitFallPlopSoundEvent;
                            }

                        }
                    }
                }
            }

            if (plopFxPrefab)
            {
                if (!wasPlopFxPlayed)
                {
                    wasPlopFxPlayed = true;
                    SpriteFx.Pool.Spawn(plopFxPrefab, transform.position + new Vector3(0, -0.0001f));

                    // A one-shot FMOD instance: created, placed, started and released straight
                    // away so it is freed once it finishes.
                    if (!value.IsNull)
                    {
                        var fmodEvent = RuntimeManager.CreateInstance(value);
                        fmodEvent.set3DAttributes(transform.position.To3DAttributes());
                        fmodEvent.start();
                        fmodEvent.release();
                    }
                }

                scale = 0;
                color.a = 0;
                bodyPosition.y = -0.4f;
            }
            else
            {
                // Example: at y = -8.4, higherValue is -8, so scale is 0.5 and alpha is half of
                // baseAlpha. Scale is held at 0.5 deeper down while alpha keeps falling and
                // reaches 0 at y = -16.4.
                var higherValue = yPosition + 0.4f;
                bodyPosition.y = -0.4f;
                color.a = Mathf.Clamp01((1 + higherValue / 16) * baseAlpha);
                scale = (1 + (higherValue / 16));
                if (scale < 0.5f) scale = 0.5f;
            }
        }

        if (TopdownActor.bodyRenderer) TopdownActor.bodyRenderer.color = color;
        TopdownActor.body.localPosition = bodyPosition;
        TopdownActor.body.localScale = new Vector3(scale, scale);
    }

    /// <summary>
    /// Ending a fall rearms the plop effect for the next one.
    /// </summary>
    private void RpcSetPitFalling(bool value)
    {
        IsPitFalling = value;
        if (!value) wasPlopFxPlayed = false;
    }

    private void CmdSetPitFalling(bool value)
    {
        RpcSetPitFalling(value);
    }

    /// <summary>
    /// Probes the four corners of a square around the collider centre with half-side radius minus
    /// pitFallingColliderOffset; radius 0.3 and offset 0.1 put them at ±0.2.
    /// </summary>
    private void CheckPitStandingAuthority()
    {
        Vector3 groundedOriginDeltaPosition = MovementCollider.offset;
        float pitFallingMovementPadding = MovementCollider.radius;
        pitFallingMovementPadding -= pitFallingColliderOffset;
        
        Collider2D p0 = Physics2D.OverlapPoint(transform.position + groundedOriginDeltaPosition + new Vector3(-pitFallingMovementPadding, -pitFallingMovementPadding), CombatManager.PitLayerMask);
        Collider2D p1 = Physics2D.OverlapPoint(transform.position + groundedOriginDeltaPosition + new Vector3(-pitFallingMovementPadding, +pitFallingMovementPadding), CombatManager.PitLayerMask);
        Collider2D p2 = Physics2D.OverlapPoint(transform.position + groundedOriginDeltaPosition + new Vector3(+pitFallingMovementPadding, -pitFallingMovementPadding), CombatManager.PitLayerMask);
        Collider2D p3 = Physics2D.OverlapPoint(transform.position + groundedOriginDeltaPosition + new Vector3(+pitFallingMovementPadding, +pitFallingMovementPadding), CombatManager.PitLayerMask);

        bool isNonPit = !p0 && !p1 && !p2 && !p3;
        // Fully off pits while grounded and not dash-ignoring, pits become blocking again.
        if (isNonPit && IsGrounded && dashPitCollisionIgnore.IsFalse() && enablePitMovement) enablePitMovement = false;

        // All four corners over a pit advance the timer. Any corner off a pit resets it and ends a
        // fall in progress: the event fires, the shadow returns and the height is reset to 0,
        // which also repositions the body sprite.
        if (p0 && p1 && p2 && p3)
        {
            pitStandingCoyoteTimer.AddTimer(Time.deltaTime);
        }
        else
        {
            pitStandingCoyoteTimer.SetTimer(0);

            if (IsPitFalling)
            {
                IsPitFalling = false;
                RpcSetPitFalling(false);
                OnEndFallingAuthority?.Invoke();
                TopdownActor.SetActiveShadow(true);

                YPosition = 0;
            }
        }

        // Only a grounded, non-falling, non-dashing body records a safe position or starts a fall,
        // and the position is recorded only when no probe touches a pit.
        if (!IsPitFalling && IsGrounded)
        {
            if (currentDash && currentDash.IsDashing) { }
            else
            {
                if (isNonPit)
                {
                    IsLastGroundedPositionInitialized = true;
                    LastGroundedPosition = transform.position;
                }

                if (pitStandingCoyoteTimer.Check())
                {
                    pitStandingCoyoteTimer.SetTimer(0);

                    if (fallingSoundEvent)
                    {
                        fallingSoundEvent.Play();
                    }
                    // From the next Update the ground plane is ignored, so gravity pulls the
                    // height down toward -20.
                    IsPitFalling = true;
                    RpcSetPitFalling(true);
                    OnBeginFallingAuthority?.Invoke();
                    TopdownActor.SetActiveShadow(false);
                }
            }
        } 
    }
    #endregion

    #region Sorting Layers
    /// <summary>
    /// Height at most 0.75 puts a non-corpse on the blockable layer when grounded or on the default
    /// layer when airborne; anything higher, and every corpse, goes to the hidden layer.
    /// </summary>
    private void UpdateAirLayer()
    {
        if (TopdownActor.YPos <= 0.75f && hiddenType != EHiddenType.Corpse)
        {
            if (IsGrounded) SetLayer(CombatManager.BlockableLayer);
            else SetLayer(CombatManager.DefaultLayer);
        }
        else SetLayer(CombatManager.TopdownHiddenLayer);
    }

    private void SetLayer(int layer)
    {
        // Writes only on change to avoid a redundant layer assignment each frame.
        if (gameObject.layer != layer) gameObject.layer = layer;
    }

    public enum EHiddenType
    {
        None,
        Corpse,
        Ghost
    }
    #endregion

    #region Prevent Position
    /// <summary>
    /// preventLayer must be 0–4, or the list indexer throws; the combined box is rebuilt at once.
    /// </summary>
    public void PreventPosition(int preventLayer, Vector3 bottomLeft, Vector3 topRight)
    {
        SetPreventPositionData(preventLayer, true, bottomLeft, topRight);
    }

    private void SetPreventPositionData(int preventLayer, bool value, Vector3 bottomLeft, Vector3 topRight)
    {
        isPreventPosition[preventLayer] = value;
        preventAreaBottomLeft[preventLayer] = bottomLeft;
        preventAreaTopRight[preventLayer] = topRight;
        UpdatePreventArea();
    }

    /// <summary>
    /// Intersects every enabled rectangle by taking the largest bottom-left and smallest top-right:
    /// (0,0)–(10,10) with (5,-5)–(20,8) gives (5,0)–(10,8). The z values are dropped; with no slot
    /// enabled, confinement turns off.
    /// </summary>
    private void UpdatePreventArea()
    {
        bool nothingIsPreventing = true;

        Vector2 gatheredDotLine1 = new Vector2(float.MinValue, float.MinValue);
        Vector2 gatheredDotLine2 = new Vector2(float.MaxValue, float.MaxValue);

        for (int i = 0; i < PreventConstLayerCount; i++)
        {
            if (isPreventPosition[i])
            {
                nothingIsPreventing = false;
                gatheredDotLine1 = new Vector2(Mathf.Max(gatheredDotLine1.x, preventAreaBottomLeft[i].x), Mathf.Max(gatheredDotLine1.y, preventAreaBottomLeft[i].y));
                gatheredDotLine2 = new Vector2(Mathf.Min(gatheredDotLine2.x, preventAreaTopRight[i].x), Mathf.Min(gatheredDotLine2.y, preventAreaTopRight[i].y));
            }
        }

        if (nothingIsPreventing)
        {
            calculatedPreventActivation = false;
        }
        else
        {
            calculatedPreventActivation = true;
            calculatedPreventBottomLeft = gatheredDotLine1;
            calculatedPreventTopRight = gatheredDotLine2;
        }
    }
    #endregion
}
