/*
 * Simulates physics for a networked top-down actor: a fake vertical height kept in transform z
 * with gravity and flying, planar movement that raycasts against tile, cliff and pit layers,
 * falling into pits, and push-apart between nearby bodies. Update drives it each frame. First it
 * re-registers the body in the spatial hash and refreshes the push vector. On the authority side
 * it then integrates height, decides grounding, decays external force, runs Move and checks for
 * pits. Every instance then updates the body sprite and the object's layer from the height. Public
 * setters act directly with authority, go to the owning client by TargetRpc from the server, or go
 * to the server by Command otherwise. The prevent-position rectangles from the five prevent layers
 * are intersected into one bound that Move enforces.
 */
using System;
using System.Collections.Generic;
using FMOD;
using FMOD.Studio;
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Tilemaps;
using Debug = UnityEngine.Debug;

/// <summary>
/// The rendering metadata is fetched in Awake and used without a null check; the CircleCollider2D
/// fetched beside it is not enforced by this attribute.
/// </summary>
[RequireComponent(typeof(TopdownActorRenderingMetadata))]
public class TopdownRigidbody : NetworkBehaviour
{
    /// <summary>
    /// Facing is derived from the sign of the x scale, so flipping the facing mirrors the whole
    /// transform.
    /// </summary>
    public float Direction
    {
        // Mathf.Sign returns 1 for zero, so a zero x scale reads as facing right.
        get => Mathf.Sign(transform.localScale.x);
        set
        {
            // Only the sign of the value is used and the magnitude of the scale is kept, e.g. a
            // scale.x of -2 set to 3 becomes 2.
            float dir = Mathf.Sign(value);
            Vector3 scale = transform.localScale;
            scale.x = dir * Mathf.Abs(scale.x);
            transform.localScale = scale;
        }
    }
    
    //중력 로직
    public const float Gravity = -25f;
    /// <summary>
    /// Vertical speed in z units per second, integrated in Update and zeroed on landing or at the
    /// pit depth floor.
    /// </summary>
    public float GravityVelocity { get; private set; }
    /// <summary>
    /// Written only on the authority path in Update and synchronised to the other instances.
    /// </summary>
    [SyncVar] public bool isGrounded;
    /// <summary>
    /// Multiplies Gravity; landing only counts as grounded while this is positive.
    /// </summary>
    public float gravityScale { get; private set; } = 1f;
    private const float SkinWidth = .005f;
    /// <summary>
    /// Counter rather than flag: each SetFlyState(true) adds one and each false subtracts one, and
    /// flying is active only while it is above zero.
    /// </summary>
    private sbyte isFlying = 0;
    //날 때 도착할 높이
    [Header("날기")]
    public float flyTargetHeight = 0.3f;
    /// <summary>
    /// Turns the remaining height into rise speed, e.g. target 0.3, height 0.1 and multiplier 1
    /// give 0.2 per second, so the rise slows as the target nears.
    /// </summary>
    public float flySpeedMultiplier = 1f;
    /// <summary>
    /// Counter; any positive value forces normal gravity even while the fly counter is active.
    /// </summary>
    private sbyte blockFlying = 0;
    /// <summary>
    /// 바닥에 닿아있는 상태?
    /// </summary>
    public bool IsGrounded => isGrounded;
    /// <summary>
    /// Starts true so no grounded event fires on the first frame; it lets OnGroundedAuthority fire
    /// only on the airborne-to-grounded transition.
    /// </summary>
    private bool isGroundedLastFrame = true;

    //Y위치: z
    public float YPosition
    {
        // Height is stored in world z, which the 2D raycasts ignore.
        get => transform.position.z;
        set
        {
            // Only the authority instance may write height; the body sprite is refreshed at once
            // instead of waiting for the next Update.
            if (authority)
            {
                var p = transform.position;
                p.z = value;
                transform.position = p;
                UpdateBodyYPosition(value);
            }
            else
                Debug.LogError("TopdownRigidbody.YPosition is not allowed to be set on This User");
        }
    }
    
    //Prevent Position
    [Header("Prevent Position (Server Only)")]
    public TopdownRigidbodyServerPreventPosition preventPositionServer;
    /// <summary>
    /// Result of UpdatePreventArea; while true Move blocks motion that leaves the calculated
    /// rectangle.
    /// </summary>
    public bool calculatedPreventActivation;
    /// <summary>
    /// Intersection of all active prevent rectangles, in world x and y.
    /// </summary>
    public Vector2 calculatedPreventBottomLeft, calculatedPreventTopRight;
    [Header("Prevent Position")]
    public List<bool> isPreventPosition = new(); 
    /// <summary>
    /// Indexed by prevent layer; Awake fills these lists to PreventConstLayerCount entries so
    /// indices 0 to 4 are valid.
    /// </summary>
    public List<Vector3> preventAreaBottomLeft = new();
    public List<Vector3> preventAreaTopRight = new();
    /// <summary>
    /// Number of independent prevent slots; a preventLayer outside 0 to 4 throws on list indexing.
    /// </summary>
    public const int PreventConstLayerCount = 5; 
    
    //Pit Falling
    [Header("Pit Falling")]
    public float pitFallingColliderOffset;
    /// <summary>
    /// When true, the tile and cliff masks are left out of the movement collision layer.
    /// </summary>
    public bool canMoveThroughTileLayer;
    /// <summary>
    /// While this dash reports IsDashing, pit-fall checks are skipped so a dash can start from the
    /// ground edge.
    /// </summary>
    public CharacterDash currentDash;
    /// <summary>
    /// Accumulates time while all four probe points are over pit colliders and is reset to zero as
    /// soon as one is not.
    /// </summary>
    public Timer pitStandingCoyoteTimer = new(.0166666f);
    /// <summary>
    /// False until the body has once stood grounded with no probe on a pit.
    /// </summary>
    public bool IsLastGroundedPositionInitialized { get; private set; }
    public Vector3 LastGroundedPosition { get; private set; }
    public bool IsPitFalling { get; private set; }
    /// <summary>
    /// Far-away sentinel that OnEnable overwrites; it holds the cell the body is registered in so
    /// removal uses the right key.
    /// </summary>
    private Vector2Int hashKeyInPrevFrame = new Vector2Int(-999999, -999999);
    /// <summary>
    /// These events are raised only by the instance running the authority path.
    /// </summary>
    public event System.Action OnGroundedAuthority;
    public event System.Action OnBeginFallingAuthority;
    public event Action OnEndFallingAuthority;

    //Hidden Target (HIDDEN)
    public EHiddenType hiddenType;
    /// <summary>
    /// Corpse forces the hidden layer in UpdateAirLayer regardless of height.
    /// </summary>
    public enum EHiddenType { None, Corpse, Ghost }
    
    //External Force
    [Header("External Force")]
    public Vector2 externalForce = Vector2.zero;
    /// <summary>
    /// Read-only view of the force that SetExternalForce replaces and Update decays.
    /// </summary>
    public Vector2 ExternalForce => externalForce;
    /// <summary>
    /// Magnitude lost per second while grounded, e.g. force (5,0) over 0.1 s loses 1.3 and becomes
    /// (3.7,0).
    /// </summary>
    public float ExternalForceDrag { get; } = 13f;
    /// <summary>
    /// Applied only while airborne with externalForceAirborneControl true; otherwise the force
    /// keeps its value in the air.
    /// </summary>
    public float ExternalForceDragAirborne { get; } = 8.5f;
    
    /// <summary>
    /// Displacement gathered from RequestMove plus this frame's push and external force, consumed
    /// by Move and cleared.
    /// </summary>
    private Vector2 moveRequestInThisFrame;
    
    //Movement Collision Detection
    [Header("Movement Collision Detection")]
    public float maxSlopeAngl = 80;
    /// <summary>
    /// Inset of the ray origins from the collider edge; rays are lengthened by the same amount so
    /// contact is found from inside.
    /// </summary>
    public const float skinWidth = .015f;
    /// <summary>
    /// Target gap between parallel rays, used to derive the ray counts.
    /// </summary>
    private const float dstBetweenRays = .125f;
    /// <summary>
    /// These four values are computed once in Start by CalculateRaySpacing.
    /// </summary>
    [HideInInspector] public int horizontalRayCount;
    [HideInInspector] public int verticalRayCount;
    [HideInInspector] public float horizontalRaySpacing;
    [HideInInspector] public float verticalRaySpacing;
    public TopdownRigidbody.RaycastOrigins raycastOrigins;
    public TopdownRigidbody.CollisionInfo collisions;
    /// <summary>
    /// While true the pit mask is not added, so pit colliders do not block; it turns on once the
    /// body is airborne or dash-ignoring, and CheckPitStandingAuthority turns it off when the body
    /// stands fully clear of pits.
    /// </summary>
    private bool enablePitMovement;
    /// <summary>
    /// While not false the pit mask is not added even when grounded, and pit blocking is not
    /// re-enabled.
    /// </summary>
    public NestedBoolean dashPitCollisionIgnore = NestedBoolean.Default;
    /// <summary>
    /// Corners of the movement collider bounds shrunk by skinWidth, refreshed at the start of each
    /// Move.
    /// </summary>
    public struct RaycastOrigins
    {
        public Vector2 topLeft, topRight;
        public Vector2 bottomLeft, bottomRight;
    }
    /// <summary>
    /// Per-move results written by Move and its collision helpers.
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
        /// <summary>
        /// The move as requested before clamping, restored when a descending slope gives way to a
        /// climb.
        /// </summary>
        public Vector2 moveAmountOld;
        /// <summary>
        /// Last nonzero horizontal direction; horizontal rays are cast this way even when the move
        /// has no x part. Start sets it to 1.
        /// </summary>
        public int faceDir;
        /// <summary>
        /// Layer of the last hit collider, or -1 when nothing was hit this move.
        /// </summary>
        public int collisionLayer;

        /// <summary>
        /// slopeAngleOld takes the previous angle so the next horizontal pass can tell a new slope
        /// from the current one; faceDir and moveAmountOld are left as they are.
        /// </summary>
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
            collisionLayer = -1;
        }
    }
    
    /// <summary>
    /// Byte used as a boolean through SByteExtensions.IsTrue to allow airborne drag on external
    /// force.
    /// </summary>
    [SyncVar] public sbyte externalForceAirborneControl;
    /// <summary>
    /// Assigning through this property calls the SyncVar setter with dirty bit 2 instead of writing
    /// the field directly.
    /// </summary>
    public sbyte NetworkexternalForceAirborneControl { get => externalForceAirborneControl; set => GeneratedSyncVarSetter(value, ref externalForceAirborneControl, 2uL, null); }
    /// <summary>
    /// When true the authority path skips gravity, movement and pit checks, and UpdateBodyYPosition
    /// returns without touching the sprite.
    /// </summary>
    public bool ignoreTransformAuthority = false;
    
    /// <summary>
    /// 오브젝트 시각(SpriteFX)을 제어하기 위해 사용되는 필드.
    /// 해당 스크립트는 TopdownActor에 종속되며, 이 필드는 TopdownActor 내부의 BodyPosition필드에 영향합니다. 
    /// </summary>
    public TopdownActorRenderingMetadata TopdownActor { get; private set; }
    /// <summary>
    /// The emitter below is played once when a pit fall begins.
    /// </summary>
    [Header("Pit Falling")]
    public FMODUnity.StudioEventEmitter fallingSoundEvent;
    /// <summary>
    /// Sprite alpha at or above the sink threshold; below it the alpha is scaled from this value.
    /// </summary>
    public float baseAlpha = 1f;
    /// <summary>
    /// Lets the splash effect and sound play only once per fall; RpcSetPitFalling(false) clears it.
    /// </summary>
    public bool wasPlopFxPlayed = false;
    
    //SpatialHash (Physics)
    [Header("Physics")]
    public float mass = 1f;
    /// <summary>
    /// Tracks whether the body currently sits in a spatial hash cell, so disabling removes it only
    /// once.
    /// </summary>
    [Header("Spatial Hash")]
    private bool isHashRegistered;
    /// <summary>
    /// Tracks whether this transform is in the static dictionary.
    /// </summary>
    private bool isRigidbodyCached;
    
    /// <summary>
    /// Planar push velocity of 1.25 units per second away from the first neighbour found,
    /// recomputed every 0.0667 s.
    /// </summary>
    [Header("Push Each Other")]
    public Vector2 pushEachOther;
    private float pushTimer;
    /// <summary>
    /// Static state shared by every body, null until Initialize runs and again after Destroy.
    /// </summary>
    private static Dictionary<Transform, TopdownRigidbody> cachedRigidbodies;
    private static TopdownRigidbody[] rigidbodies;
    /// <summary>
    /// One-slot buffer handed to the push query, so only its first entry is inspected.
    /// </summary>
    private static TopdownRigidbody[] rigidbodiesOnlyPushEachOther;
    /// <summary>
    /// Circle used for ray origins, ray spacing and the pit probe points.
    /// </summary>
    public CircleCollider2D MovementCollider { get; private set; }
    
    /// <summary>
    /// Fills the prevent lists with PreventConstLayerCount inactive entries; without this,
    /// SetPreventPositionData would index an empty list.
    /// </summary>
    private void Awake()
    {
        TopdownActor = GetComponent<TopdownActorRenderingMetadata>();
        MovementCollider = GetComponent<CircleCollider2D>();
        
        //Prevent Position
        for (int i = 0; i < PreventConstLayerCount; ++i)
        {
            isPreventPosition.Add(false);
            preventAreaBottomLeft.Add(new ());
            preventAreaTopRight.Add(new ());
        }
    }
    /// <summary>
    /// Creates the shared caches on first use, then registers the body in the dictionary and in the
    /// hash cell of its current position. Re-enabling works because OnDisable removed both entries.
    /// </summary>
    private void OnEnable()
    {
        //Spatial Hashing
        if (cachedRigidbodies == null) Initialize();
        cachedRigidbodies.Add(this.transform, this);
        isRigidbodyCached = true;
        Vector2Int key = TopdownSpatialHash.GetHashKey(transform.position);
        TopdownSpatialHash.Add(key, this);
        hashKeyInPrevFrame = key;
        isHashRegistered = true;
        
        //Pit Standing
        pitStandingCoyoteTimer.SetTimer(0);
        IsPitFalling = false;
    }
    /// <summary>
    /// Ray counts and spacing come from the collider bounds once here, so a collider resized later
    /// needs CalculateRaySpacing called again.
    /// </summary>
    private void Start()
    {
        LastGroundedPosition = transform.position;
        //Physics
        CalculateRaySpacing();
        collisions.faceDir = 1;
    }
    /// <summary>
    /// Does the same cleanup as OnDisable; the cleared flags keep a later OnDisable from removing
    /// the entries a second time.
    /// </summary>
    private void OnApplicationQuit()
    {
        //Spatial Hashing
        if (isRigidbodyCached)
        {
            if (cachedRigidbodies != null)
            {
                if(cachedRigidbodies.Count > 0)
                    cachedRigidbodies.Remove(this.transform);
            }

            isRigidbodyCached = false;
        }
        if(isHashRegistered)
        {
            TopdownSpatialHash.Remove(hashKeyInPrevFrame, this);
            isHashRegistered = false;
        }
    }
    /// <summary>
    /// Removal mirrors OnEnable; the null check covers caches already cleared by Destroy.
    /// </summary>
    private void OnDisable()
    {
        //Spatial Hashing
        if (isRigidbodyCached)
        {
            if (cachedRigidbodies != null)
            {
                cachedRigidbodies.Remove(this.transform);
            }

            isRigidbodyCached = false;
        }
        if(isHashRegistered)
        {
            TopdownSpatialHash.Remove(hashKeyInPrevFrame, this);
            isHashRegistered = false;
        }
    }
    
    private void Update()
    {
        //Spatial Hashing
        {
            Vector2Int key = TopdownSpatialHash.GetHashKey(transform.position);
            if (hashKeyInPrevFrame != key) //Spatial Hash 텍스쳐의 픽셀에 맞춰서만 위치를 갱신시킵니다.
            {
                // Removal has to use the previous key, since that is the cell the body was added
                // to.
                TopdownSpatialHash.Remove(hashKeyInPrevFrame, this);
                isHashRegistered = false;
                TopdownSpatialHash.Add(key, this);
                isHashRegistered = true;
                hashKeyInPrevFrame = key;
            }
        }
        //Push
        {
            // The neighbour query runs about fifteen times per second rather than every frame, and
            // pushEachOther keeps its value between runs.
            pushTimer += Time.deltaTime;
            if (pushTimer >= 0.0667f)
            {
                pushTimer = 0;
                int count = TopdownSpatialHash.CircleCastNonAllocFromSelf(this, rigidbodiesOnlyPushEachOther);
                // Only a body no heavier than its neighbour is pushed, e.g. mass 1 against 2 is
                // pushed, while mass 2 against 1 or any mass of 999 or more gets zero.
                if (count > 0 && mass < 999f && mass <= rigidbodiesOnlyPushEachOther[0].mass)
                {
                    // The difference still includes z when normalised, so a height gap shortens
                    // the planar push, e.g. (0.3,0,0.4) gives (0.6,0,0.8) and a push of (0.75,0).
                    var direction = transform.position - rigidbodiesOnlyPushEachOther[0].transform.position;
                    pushEachOther = 1.25f * (Vector2)direction.normalized;
                }
                else
                {
                    pushEachOther = default;
                }
            }
        }
        if (authority && !ignoreTransformAuthority)
        {
            //중력 부분
            if (blockFlying > 0 || isFlying <= 0) //날아오르는 상태가 아니다
            {
                // Plain gravity integration, e.g. scale 1 over a 0.02 s frame lowers the velocity
                // by 0.5.
                GravityVelocity += Gravity * gravityScale * Time.deltaTime;
            }
            else
            {
                float currentHeight = YPosition;
                float heightDifference = flyTargetHeight - currentHeight;
                //목표 높이보다 아래 있으면 날아오름
                if (currentHeight < flyTargetHeight)
                {
                    // Velocity is set, not added, so the rise eases toward the target height.
                    GravityVelocity = heightDifference * flySpeedMultiplier;
                }
                else //목표 높이 도달했으면 하강
                {
                    GravityVelocity += Gravity * gravityScale * Time.deltaTime;
                }
            }
            
            //Z축(중력 입력) 계산
            Vector3 pos = transform.position;
            // Height is integrated from the velocity chosen above before any clamping.
            pos.z += GravityVelocity * Time.deltaTime;
            
            //pit falling position
            if (IsPitFalling)
            {
                // A falling body sinks to a floor of -20 and stays there with zero velocity until
                // the fall ends.
                const float DepthBase = 20f;
                if (pos.z <= -DepthBase)
                {
                    GravityVelocity = 0;
                    pos.z = -DepthBase;
                }
                isGrounded = false;
            }
            //Z축 체크
            else if (pos.z <= 0)
            {
                // Reaching z 0 counts as landing only while gravity pulls down and the body is not
                // moving up; in other cases height is still clamped to 0 but the body stays
                // ungrounded.
                if (gravityScale > 0 && GravityVelocity <= 0)
                {
                    // isGroundedLastFrame still holds last frame's value here, because it is
                    // updated only further down.
                    if (!isGroundedLastFrame)
                    {
                        OnGroundedAuthority?.Invoke();
                    }
                    isGrounded = true; //Physics Touch
                }
                else
                {
                    isGrounded = false;
                }
                GravityVelocity = 0;
                pos.z = 0;
            }
            else
            {
                isGrounded = false;
            }
            //중력 로직에 따른 Z축 위치 이동
            transform.position = pos;
            
            //2D Plane Collision
            int layer = 0;
            {
                //Push Each Other는 독립된 방식으로 구현한다

                if (!canMoveThroughTileLayer)
                {
                    // Tiles and cliffs block movement unless canMoveThroughTileLayer is set.
                    layer |= CombatManager.TileLayerMask;
                    layer |= CombatManager.CliffLayerMask;
                }
                // Pits block only a grounded, non-dash-ignoring body that has not yet been
                // released; once airborne or dash-ignoring, the release stays on until the body
                // stands clear of pits.
                if (isGrounded && dashPitCollisionIgnore.IsFalse())
                {
                    if (!enablePitMovement)
                    {
                        layer |= CombatManager.PitLayerMask;
                    }
                }
                else if(!enablePitMovement)
                    enablePitMovement = true;
                
                isGroundedLastFrame = isGrounded;

                //External Force
                if (IsGrounded)
                {
                    externalForce = Vector2.MoveTowards(externalForce, Vector2.zero, ExternalForceDrag * Time.deltaTime);
                }
                else if (SByteExtensions.IsTrue(externalForceAirborneControl))
                {
                    externalForce = Vector2.MoveTowards(externalForce, Vector2.zero, ExternalForceDragAirborne * Time.deltaTime);
                }
                // Conversion from Vector3.zero to Vector2 gives a zero force, so a falling body
                // cannot be shoved.
                if (IsPitFalling) externalForce = Vector3.zero;
                
                //Push Physics (2D 평면에서의 이동)
                moveRequestInThisFrame += (pushEachOther + externalForce) * Time.deltaTime;
                // RequestMove values arrive as displacement, while push and external force are
                // velocities scaled by deltaTime here; the buffer is cleared after use so later
                // requests carry into the next frame.
                Move(moveRequestInThisFrame, layer);
                moveRequestInThisFrame = Vector3.zero;
            }
            
            //Pit Falling
            CheckPitStandingAuthority();
        }
        
        // Runs on every instance, so non-authority copies also draw the body from the current z.
        UpdateBodyYPosition(transform.position.z);
        
        //Shadow
        UpdateAirLayer();
    }

    /// <summary>
    /// Runs on the server's copy of the object.
    /// </summary>
    [Command]
    private void CmdSetGravityVelocity(float v)
    {
        GravityVelocity = v;
    }

    /// <summary>
    /// Runs only on the owning client's copy.
    /// </summary>
    [TargetRpc]
    private void TargetSetGravityVelocityClient(NetworkConnectionToClient conn, float v)
    {
        GravityVelocity = v;
    }

    /// <summary>
    /// With authority the value is set locally; the server without authority forwards it to the
    /// owner, and a client without authority sends it to the server.
    /// </summary>
    public void SetGravityVelocity(float v)
    {
        if (authority)
        {
            GravityVelocity = v;
        }
        else if(isServer)
        {
            TargetSetGravityVelocityClient(connectionToClient, v);
        }
        else
        {
            CmdSetGravityVelocity(v);
        }
    }
    [Command]
    private void CmdSetGravityScale(float scale)
    {
        gravityScale = scale;
    }

    [TargetRpc]
    private void TargetSetGravityScale(NetworkConnectionToClient conn, float scale)
    {
        gravityScale = scale;
    }
    /// <summary>
    /// Same routing as SetGravityVelocity, applied to the gravity multiplier.
    /// </summary>
    public void SetGravityScale(float scale)
    {
        if (authority)
        {
            gravityScale = scale;
        }
        else if (isServer)
        {
            TargetSetGravityScale(connectionToClient, scale);
        }
        else
        {
            CmdSetGravityScale(scale);
        }
    }

    [Command]
    private void CmdSetGravityVelocityAndScale(float v, float scale)
    {
        GravityVelocity = v;
        gravityScale = scale;
    }

    [TargetRpc]
    private void TargetSetGravityVelocityAndScale(NetworkConnectionToClient conn, float v, float scale)
    {
        GravityVelocity = v;
        gravityScale = scale;
    }
    /// <summary>
    /// The scale defaults to 0, so calling with only a velocity stops gravity, e.g.
    /// SetGravityVelocityAndScale(5) keeps rising at 5 per second, and touching ground later would
    /// not count as grounded.
    /// </summary>
    public void SetGravityVelocityAndScale(float v, float scale = 0f)
    {
        if (authority)
        {
            GravityVelocity = v;
            gravityScale = scale;
        }
        else if(isServer)
        {
            TargetSetGravityVelocityAndScale(connectionToClient, v, scale);
        }
        else
        {
            CmdSetGravityVelocityAndScale(v, scale);
        }
    }    

    /// <summary>
    /// Counts rather than overwrites, matching the local branch of SetFlyState.
    /// </summary>
    [Command]
    private void CmdSetFlyState(bool value)
    {
        if (value) isFlying++;
        else isFlying--;
    }

    [TargetRpc]
    private void TargetSetFlyState(NetworkConnectionToClient conn, bool value)
    {
        if (value) isFlying++;
        else isFlying--;
    }

    /// <summary>
    /// Calls must be balanced: two true calls and one false call leave the counter at 1, so flying
    /// stays on.
    /// </summary>
    public void SetFlyState(bool value)
    {
        if(authority)
        {
            if(value) isFlying++;
            else isFlying--;
        }
        else if(isServer)
        {
            TargetSetFlyState(connectionToClient, value);
        }
        else
        {
            CmdSetFlyState(value);
        }
    }
    
    [Command]
    private void CmdSetBlockFlying(bool value)
    {
        if (value) blockFlying++;
        else blockFlying--;
    }

    [TargetRpc]
    private void TargetSetBlockFlying(NetworkConnectionToClient conn, bool value)
    {
        if (value) blockFlying++;
        else blockFlying--;
    }

    /// <summary>
    /// Balanced like SetFlyState; any count above zero forces gravity.
    /// </summary>
    public void SetBlockFlying(bool value)
    {
        if(authority)
        {
            if(value) blockFlying++;
            else blockFlying--;
        }
        else if(isServer)
        {
            TargetSetBlockFlying(connectionToClient, value);
        }
        else
        {
            CmdSetBlockFlying(value);
        }
    }

    [Command]
    private void CmdSetExternalForce(Vector2 force, bool ignoreMass)
    {
        if (ignoreMass) externalForce = force;
        else externalForce = force / mass;
    }

    [TargetRpc]
    private void TargetSetExternalForce(NetworkConnectionToClient conn, Vector2 force, bool ignoreMass)
    {
        if (ignoreMass) externalForce = force;
        else externalForce = force / mass;
    }

    /// <summary>
    /// Replaces the current force instead of adding to it, e.g. (10,0) on mass 2 becomes (5,0),
    /// which Update then decays.
    /// </summary>
    public void SetExternalForce(Vector2 force, bool ignoreMass = false)
    {
        if (authority)
        {
            if (ignoreMass) externalForce = force;
            else externalForce = force / mass;
        }
        else if(isServer)
        {
            TargetSetExternalForce(connectionToClient, force, ignoreMass);
        }
        else
        {
            CmdSetExternalForce(force, ignoreMass);
        }
    }

    /// <summary>
    /// Gaining authority reruns the client start logic so the new owner takes its height from the
    /// rendering metadata.
    /// </summary>
    public override void OnStartAuthority()
    {
        base.OnStartAuthority();
        OnStartClient();
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        // The authority instance seeds transform z from the metadata height.
        if (authority)
        {
            Vector3 pos = transform.position;
            pos.z = TopdownActor.YPos;
            transform.position = pos;
        }
    }

    //Move 모션 요청
    public void RequestMove(Vector2 move)
    {
        // Accumulates displacement until this frame's Update runs Move, so several calls in one
        // frame add up.
        moveRequestInThisFrame += move;
    }
    /// <summary>
    /// Steps in order: refresh ray origins, reset collision state, apply the prevent bounds,
    /// raycast against the layer mask, then translate. A prevent bound blocks an axis only when the
    /// body is already past that edge and moving further out, e.g. bottomLeft.x 0, position x -0.1
    /// and move.x -0.2 give move.x 0, while +0.2 is allowed back in.
    /// </summary>
    public void Move(Vector2 move, int layer)
    {
        UpdateRaycastOrigins();
        collisions.Reset();
        collisions.moveAmountOld = move;

        var currentPos = this.transform.position;
        if (calculatedPreventActivation)
        {
            if (move.x < 0 && currentPos.x < calculatedPreventBottomLeft.x)
            {
                collisions.left = true;
                move.x = 0;
            }
            else if (move.x > 0 && currentPos.x > calculatedPreventTopRight.x)
            {
                collisions.right = true;
                move.x = 0;
            }
            if (move.y < 0 && currentPos.y < calculatedPreventBottomLeft.y)
            {
                collisions.below = true;
                move.y = 0;
            }
            else if (move.y > 0 && currentPos.y > calculatedPreventTopRight.y)
            {
                collisions.above = true;
                move.y = 0;
            }
        }
        // A second bound read from the server-side component, checked the same way after the
        // client rectangle.
        if (preventPositionServer && preventPositionServer.isPreventPositionOnServerside)
        {
            if (move.x < 0 && currentPos.x < preventPositionServer.preventAreaBottomLeftOnServerside.x)
            {
                collisions.left = true;
                move.x = 0;
            }
            else if (move.x > 0 && currentPos.x > preventPositionServer.preventAreaTopRightOnServerside.x)
            {
                collisions.right = true;
                move.x = 0;
            }
            if (move.y < 0 && currentPos.y < preventPositionServer.preventAreaBottomLeftOnServerside.y)
            {
                collisions.below = true;
                move.y = 0;
            }
            else if (move.y > 0 && currentPos.y > preventPositionServer.preventAreaTopRightOnServerside.y)
            {
                collisions.above = true;
                move.y = 0;
            }
        }
        // With an empty mask no rays are cast and the clamped move is applied as is.
        if (layer != 0)
        {
            if (move.x != 0)
            {
                collisions.faceDir = (int)Mathf.Sign(move.x);
            }

            // Runs even when move.x is 0, casting short rays along faceDir so a wall in contact
            // still sets the left or right flag.
            HorizontalCollisions(ref move, layer);
            if (move.y != 0)
            {
                VerticalCollisions(ref move, layer);
            }
        }
        transform.Translate(move);
    }
    
    /// <summary>
    /// Rays start at the leading bottom corner and step upward; each hit shortens rayLength so
    /// later rays only count closer obstacles. Only the lowest ray may start a slope climb, e.g.
    /// move.x 0.1 gives a 0.115 ray, and a wall hit at 0.065 cuts move.x to 0.05.
    /// </summary>
    private void HorizontalCollisions(ref Vector2 moveAmount, int layer)
    {
        float directionX = collisions.faceDir;
        float rayLength = Mathf.Abs(moveAmount.x) + skinWidth;

        // Gives a minimum ray of 2 × skinWidth so contact is still found when nearly still.
        if (Mathf.Abs(moveAmount.x) < skinWidth)
        {
            rayLength = 2 * skinWidth;
        }

        for (int i = 0; i < horizontalRayCount; i++)
        {
            Vector2 rayOrigin = (directionX == -1) ? raycastOrigins.bottomLeft : raycastOrigins.bottomRight;
            rayOrigin += Vector2.up * (horizontalRaySpacing * i);
            RaycastHit2D hit = Physics2D.Raycast(rayOrigin, Vector2.right * directionX, rayLength, layer);

            Debug.DrawRay(rayOrigin, Vector2.right * directionX, Color.red);

            if (hit)
            {
                // A zero distance means the ray starts inside a collider; skipping it keeps an
                // overlap from pinning the move to zero.
                if (hit.distance == 0)
                {
                    continue;
                }

                // Angle from vertical: 0 for a floor-facing normal and 90 for a wall.
                float slopeAngle = Vector2.Angle(hit.normal, Vector2.up);
                
                if (i == 0 && slopeAngle <= maxSlopeAngl)
                {
                    if (collisions.descendingSlope)
                    {
                        collisions.descendingSlope = false;
                        moveAmount = collisions.moveAmountOld;
                    }

                    float distanceToSlopeStart = 0;

                    // On a new slope the body first walks to the slope start, climbs with the
                    // rest, then gets the walked part back, e.g. distance 0.065 gives 0.05; of
                    // move.x 0.1, 0.05 climbs and 0.05 is added back.
                    if (slopeAngle != collisions.slopeAngleOld)
                    {
                        distanceToSlopeStart = hit.distance - skinWidth;
                        moveAmount.x -= distanceToSlopeStart * directionX;
                    }

                    ClimbSlope(ref moveAmount, slopeAngle, hit.normal);
                    moveAmount.x += distanceToSlopeStart * directionX;
                }
                
                // A hit that is not climbable stops the move at the contact point less the skin.
                if (!collisions.climbingSlope || slopeAngle > maxSlopeAngl)
                {
                    moveAmount.x = (hit.distance - skinWidth) * directionX;
                    rayLength = hit.distance;
                    
                    if (collisions.climbingSlope)
                    {
                        // Keeps the slope's rise consistent with the shortened x.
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
    /// Rays run across the width from the bottom or top edge, shifted by the planned x move so they
    /// test where the body will be after the horizontal step.
    /// </summary>
    void VerticalCollisions(ref Vector2 moveAmount, int layer)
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

                if (collisions.climbingSlope)
                {
                    // Keeps x consistent with the cut y while on a slope.
                    moveAmount.x = moveAmount.y / Mathf.Tan(collisions.slopeAngle * Mathf.Deg2Rad) * Mathf.Sign(moveAmount.x);
                }

                collisions.collisionLayer = hit.transform.gameObject.layer;
                collisions.below = directionY == -1;
                collisions.above = directionY == 1;
            }
        }

        // While climbing, a ray at the new height looks for a change of slope ahead and stops at
        // its start.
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
    /// Keeps the distance travelled along the slope equal to the flat request, e.g. x 0.1 on 30°
    /// gives y 0.05 and x 0.0866; nothing changes when y already exceeds the climb.
    /// </summary>
    void ClimbSlope(ref Vector2 moveAmount, float slopeAngle, Vector2 slopeNormal)
    {
        float moveDistance = Mathf.Abs(moveAmount.x);
        float climbmoveAmountY = Mathf.Sin(slopeAngle * Mathf.Deg2Rad) * moveDistance;
        
        if (moveAmount.y <= climbmoveAmountY)
        {
            moveAmount.y = climbmoveAmountY;
            moveAmount.x = Mathf.Cos(slopeAngle * Mathf.Deg2Rad) * moveDistance * Mathf.Sign(moveAmount.x);
            collisions.below = true;
            collisions.climbingSlope = true;
            collisions.slopeAngle = slopeAngle;
            collisions.slopeNormal = slopeNormal;
        }
    }

    /// <summary>
    /// Probes four corners of a square centred on the collider, with half-size radius minus
    /// pitFallingColliderOffset, e.g. radius 0.3 and offset 0.1 give probes at ±0.2. A fall starts
    /// only when all four are over pit for the coyote time; the fall ends as soon as any probe
    /// leaves the pit.
    /// </summary>
    private void CheckPitStandingAuthority()
    {
        var offsetTowardsBackward = (Vector3)MovementCollider.offset;
        var radius = MovementCollider.radius - pitFallingColliderOffset;
        var hitbottomleft = Physics2D.OverlapPoint(transform.position + offsetTowardsBackward + new Vector3(-radius, -radius), CombatManager.PitLayerMask);
        var hittopleft = Physics2D.OverlapPoint(transform.position + offsetTowardsBackward + new Vector3(-radius, radius), CombatManager.PitLayerMask);
        var hitbottomright = Physics2D.OverlapPoint(transform.position + offsetTowardsBackward + new Vector3(radius, -radius), CombatManager.PitLayerMask);
        var hittopright = Physics2D.OverlapPoint(transform.position + offsetTowardsBackward + new Vector3(radius, radius), CombatManager.PitLayerMask);
        bool isPitAbsence = hitbottomleft == false
                            && hittopleft == false
                            && hitbottomright == false
                            && hittopright == false;
        // Standing grounded and fully clear of pits turns pit blocking back on.
        if (isPitAbsence && IsGrounded && dashPitCollisionIgnore.IsFalse() && enablePitMovement)
            enablePitMovement = false;
                    
        if (hitbottomleft && hittopleft && hitbottomright && hittopright)
        {
            pitStandingCoyoteTimer.AddTimer(Time.deltaTime);
        }
        else
        {
            pitStandingCoyoteTimer.SetTimer(0f);
            if (IsPitFalling)
            {
                IsPitFalling = false;
                // The server broadcasts directly; a client relays through the server, which then
                // broadcasts. The local flag is already set, so this instance does not wait for
                // the reply.
                if (isServer)
                {
                    RpcSetPitFalling(false);
                }
                else
                {
                    CmdSetPitFalling(false);
                }
                OnEndFallingAuthority?.Invoke();
                TopdownActor.SetActiveShadow(true);
                // Ending a fall snaps the body back to ground height; the YPosition setter
                // requires the authority this method runs under.
                this.YPosition = 0f;
            }
        }

        if (IsPitFalling == false && IsGrounded)
        {
            if (currentDash && currentDash.IsDashing)
            {
                //대시 도입부는 바닥에서 출발하는 모션이라서 가능함. pitFall 검사하면 안됨.
            }
            else
            {
                // The last safe spot is recorded only when no probe touches a pit.
                if (isPitAbsence)
                {
                    //구덩이가 아니면 
                    IsLastGroundedPositionInitialized = true;
                    LastGroundedPosition = this.transform.position;
                }

                // The timer is reset so the next fall needs a fresh accumulation.
                if (pitStandingCoyoteTimer.Check())
                {
                    pitStandingCoyoteTimer.SetTimer(0f);
                    if (fallingSoundEvent)
                        fallingSoundEvent.Play();
                    IsPitFalling = true;
                    if (isServer)
                    {
                        RpcSetPitFalling(true);
                    }
                    else
                    {
                        CmdSetPitFalling(true);
                    }
                    OnBeginFallingAuthority?.Invoke();
                    TopdownActor.SetActiveShadow(false);
                }
            }
        }
    }
    /// <summary>
    /// Chooses the layer from the metadata height rather than transform z: hidden above 0.75 or for
    /// a corpse, blockable when grounded, default otherwise.
    /// </summary>
    private void UpdateAirLayer()
    {
        const float threshold = 0.75f;
        if (TopdownActor.YPos > threshold || hiddenType == EHiddenType.Corpse)
        {
            SetLayer(CombatManager.TopdownHiddenLayer);
        }
        else
        {
            //바닥에 있는경우=>방어 판정이 가능
            if (IsGrounded)
            {
                SetLayer(CombatManager.BlockableLayer);
            }
            else
            {
                SetLayer(CombatManager.DefaultLayer);
            }
        }
    }

    /// <summary>
    /// Writes the layer only when it changes.
    /// </summary>
    void SetLayer(int layer)
    {
        if (this.gameObject.layer != layer)
        {
            this.gameObject.layer = layer;
        }
    }

    /// <summary>
    /// Turns height into sprite offset, alpha and scale. At or above -0.4 the sprite is raised by
    /// the height at full scale. Below it, a pit surface with a splash effect hides the sprite;
    /// otherwise the body shrinks and fades, e.g. -8.4 gives d -8, scale 0.5 and alpha 0.5 ×
    /// baseAlpha, while -20 gives alpha 0 and scale clamped to 0.5.
    /// </summary>
    private void UpdateBodyYPosition(float yPosition)
    {
        //공중 조작 상태
        if (ignoreTransformAuthority)
            return;
        float scale;
        Vector3 pos = TopdownActor.body.localPosition;
        var bodySpriteColor = Color.white;
        if (TopdownActor.bodyRenderer)
        {
            bodySpriteColor = TopdownActor.bodyRenderer.color;
        }
        if (yPosition > -0.4f)
        {
            scale = 1f;
            bodySpriteColor.a = baseAlpha;
            pos.y = yPosition;
        }
        else
        {
            GameObject fxPrefab = null;
            EventReference eventReference = new ();
            // Splash data comes from a PitWater on the pit collider, or else from the ground tile
            // at the body's cell.
            var c = Physics2D.OverlapPoint(this.transform.position, CombatManager.PitLayerMask);
            if (c)
            {
                if (c.TryGetComponent(out PitWater pit))
                {
                    fxPrefab = pit.plopFxPrefab;
                    eventReference = pit.plopSoundEvent;
                }
                else
                {
                    var ft = c.transform.root.GetComponent<TileFloorGenerator>();
                    if (ft)
                    {
                        // The cell is the floored offset from the generator origin, e.g.
                        // (2.7,-0.3) gives cell (2,-1); the upper ground tile is preferred over
                        // the base ground tile.
                        var dir = (Vector2)(this.transform.position - ft.transform.position);
                        var key = new Vector3Int(
                            Mathf.FloorToInt(dir.x), Mathf.FloorToInt(dir.y)
                        );
                        TileBase upperTile = ft.upperGround.GetTile(key);
                        if (upperTile)
                        {
                            var config = TileDatabase.FindGroundTile(upperTile);
                            fxPrefab = config.pitFallPlopFxPrefab;
                            eventReference = config.pitFallPlopSoundEvent;
                        }
                        else
                        {
                            var tile = ft.ground.GetTile(key);
                            if (tile)
                            {
                                var config = TileDatabase.FindGroundTile(tile);
                                fxPrefab = config.pitFallPlopFxPrefab;
                                eventReference = config.pitFallPlopSoundEvent;
                            }
                        }
                    }
                }
            }

            if (fxPrefab)
            {
                if (!wasPlopFxPlayed)
                {
                    wasPlopFxPlayed = true;
                    SpriteFx.Pool.Spawn(fxPrefab, this.transform.position + new Vector3(0f, -.0001f), null);
                    if (eventReference.IsNull == false)
                    {
                        // One-shot FMOD pattern: create, place, start, then release so the
                        // instance is freed when it finishes.
                        var instance = RuntimeManager.CreateInstance(eventReference);
                        instance.set3DAttributes(RuntimeUtils.To3DAttributes(this.transform.position));
                        instance.start();
                        instance.release();
                    }
                }
                // 잠행 구간
                scale = 0f;
                bodySpriteColor.a = 0f;
                pos.y = -0.4f;
            }
            else
            {
                float d = yPosition + 0.4f;
                pos.y = -0.4f;
                bodySpriteColor.a = Mathf.Clamp01((1f + d / 16f) * baseAlpha);
                scale = 1 + d / 16f;
                if (scale < 0.5f)
                {
                    scale = 0.5f;
                }
            }
        }
        if (TopdownActor.bodyRenderer)
        {
            TopdownActor.bodyRenderer.color = bodySpriteColor;
        }

        TopdownActor.body.localPosition = pos;
        TopdownActor.body.localScale = new Vector3(scale, scale);
    }
    
    /// <summary>
    /// Sets the flag on every client; ending a fall also re-arms the splash for the next one.
    /// </summary>
    [ClientRpc]
    void RpcSetPitFalling(bool value)
    {
        IsPitFalling = value;
        if (!value)
        {
            wasPlopFxPlayed = false;
        }
    }
    
    /// <summary>
    /// Lets a client that owns the body have the server broadcast its pit state.
    /// </summary>
    [Command]
    private void CmdSetPitFalling(bool value)
    {
        this.RpcSetPitFalling(value);
    }

    //콜라이더 끝에서 시작(Ray 시작)
    public void UpdateRaycastOrigins()
    {
        // Bounds.Expand changes total size, so -2 × skinWidth moves each edge in by one skinWidth.
        Bounds bounds = MovementCollider.bounds;
        bounds.Expand(skinWidth * -2);
        
        raycastOrigins.bottomLeft = new Vector2(bounds.min.x, bounds.min.y);
        raycastOrigins.bottomRight = new Vector2(bounds.max.x, bounds.min.y);
        raycastOrigins.topLeft = new Vector2(bounds.min.x, bounds.max.y);
        raycastOrigins.topRight = new Vector2(bounds.max.x, bounds.max.y);
    }
    //ray개수 및 간격 설정
    public void CalculateRaySpacing()
    {
        // Counts round the shrunk size over the ray gap, e.g. a diameter of 0.5 shrinks to 0.47,
        // giving 0.47 / 0.125 = 3.76, so 4 rays spaced 0.47 / 3 ≈ 0.157 apart.
        Bounds bounds = MovementCollider.bounds;
        bounds.Expand(-0.03f);

        float boundsWidth = bounds.size.x;
        float boundsHeight = bounds.size.y;

        horizontalRayCount = Mathf.RoundToInt(boundsHeight / dstBetweenRays);
        verticalRayCount = Mathf.RoundToInt(boundsWidth / dstBetweenRays);

        horizontalRaySpacing = bounds.size.y / (horizontalRayCount - 1);
        verticalRaySpacing = bounds.size.x / (verticalRayCount - 1);
    }

    /// <summary>
    /// Stores the rectangle on a client with authority or on the server without it; the other cases
    /// only log, and the bound is kept per instance, not synchronised.
    /// </summary>
    public void PreventPosition(int preventLayer, Vector3 bottomLeft, Vector3 topRight)
    {
        if (authority)
        {
            if (isClient)
                SetPreventPositionData(preventLayer, true, bottomLeft, topRight);
            else
                Debug.LogWarning("PreventPosition Cmd(Client->Server) : Not yet implemented");
        }
        else if (isServer)
        {
            SetPreventPositionData(preventLayer, true, bottomLeft, topRight);
        }
        else
        {
            Debug.LogWarning("PreventPosition Rpc(Server->Client) : Not yet implemented");
        }
    }
    /// <summary>
    /// Clears a slot in the same two cases PreventPosition handles and silently does nothing
    /// otherwise.
    /// </summary>
    public void ResetPreventPosition(int preventLayer)
    {
        if (authority)
        {
            if (isClient)
                SetPreventPositionData(preventLayer, false, default, default);
        }
        else if (isServer)
        {
            SetPreventPositionData(preventLayer, false, default, default);
        }
    }
    /// <summary>
    /// Each change recomputes the combined rectangle, so slots may be set and cleared in any order.
    /// </summary>
    private void SetPreventPositionData(int preventLayer, bool value, Vector3 bottomLeft, Vector3 topRight)
    {
        isPreventPosition[preventLayer] = value;
        preventAreaBottomLeft[preventLayer] = bottomLeft;
        preventAreaTopRight[preventLayer] = topRight;
        UpdatePreventArea();
    }
    /// <summary>
    /// Intersects the active slots by taking the largest bottom-left and the smallest top-right; z
    /// is dropped, e.g. (0,0)-(10,10) and (5,-5)-(20,8) give (5,0)-(10,8).
    /// </summary>
    private void UpdatePreventArea()
    {
        bool isNoArea = true;
        var latestBottomLeft = new Vector2(float.MinValue, float.MinValue);
        var latestTopRight = new Vector2(float.MaxValue, float.MaxValue);
        for (int i = 0; i < PreventConstLayerCount; ++i)
        {
            if (isPreventPosition[i])
            {
                isNoArea = false;
                latestBottomLeft = new Vector2(
                    Mathf.Max(latestBottomLeft.x, preventAreaBottomLeft[i].x),
                    Mathf.Max(latestBottomLeft.y, preventAreaBottomLeft[i].y)
                );
                latestTopRight = new Vector2(
                    Mathf.Min(latestTopRight.x, preventAreaTopRight[i].x),
                    Mathf.Min(latestTopRight.y, preventAreaTopRight[i].y)
                    );
            }
        }
        
        // With no active slot the rectangle values are left as they were, but Move ignores them.
        if(isNoArea)
        {
            calculatedPreventActivation = false;
        }
        else
        {
            calculatedPreventActivation = true;
            calculatedPreventBottomLeft = latestBottomLeft;
            calculatedPreventTopRight = latestTopRight;
        }
    }
    
    //Static Methods
    public static void Initialize()
    {
        // Runs before the first body is enabled: OnEnable calls it while the caches are not made.
        cachedRigidbodies = new ();
        rigidbodies = new TopdownRigidbody[4];
        rigidbodiesOnlyPushEachOther = new TopdownRigidbody[1];
    }

    public static void Destroy()
    {
        // After this the next OnEnable rebuilds the caches; bodies disabled in between skip the
        // dictionary removal because of the null check.
        cachedRigidbodies = null;
        rigidbodies = null;
        rigidbodiesOnlyPushEachOther = null;
    }
}
