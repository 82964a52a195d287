/*
 * Gives a top-down object a fake height axis: the root transform moves in the 2D plane while the
 * body child's local y shows height. Each Update integrates gravity into yPosition, then applies
 * the moves summed by RequestMove through Move, which shortens them with raycasts against tiles,
 * and against pits while grounded and pit movement is off. CheckPitStanding then runs on the new
 * position, and a body standing fully inside a pit starts pit falling, which lets height sink to
 * -20 while the body fades and shrinks.
 */
using UnityEngine.Rendering;
using UnityEngine;

public class TopdownParticleRigidbody : MonoBehaviour
{
    [Header("Body"), SerializeField] public SortingGroup bodyWrapper;
    [SerializeField] public Transform body;
    [SerializeField] public SpriteRenderer bodyRenderer;
    /// <summary>
    /// Sign of the x scale; the setter keeps the magnitude, so setting 5 on scale x -2 gives 2, and
    /// Mathf.Sign treats zero as positive.
    /// </summary>
    public float Direction
    {
        get
        {
            return Mathf.Sign(transform.localScale.x);
        }
        set
        {
            var sign = Mathf.Sign(value);
            var scale = transform.localScale;
            scale.x = sign * Mathf.Abs(scale.x);
            transform.localScale = scale;
        }
    }
    public float YPos => body.transform.localPosition.y;
    /// <summary>
    /// Prefers the sorting group, then the renderer, and falls back to 0 when neither is set.
    /// </summary>
    public int SortingOrder
    {
        get
        {
            if (bodyWrapper)
            {
                return bodyWrapper.sortingOrder;
            }
            else if (bodyRenderer)
            {
                return bodyRenderer.sortingOrder;
            }
            return 0;
        }
    }
    /// <summary>
    /// While true the pit layer is left out of the move mask, so an airborne body can cross pits;
    /// it is cleared only when grounded with no corner over a pit.
    /// </summary>
    bool enablePitMovement;

    [Header("Physics"), SerializeField] public float mass = 1f;
    [SerializeField] public float movementColliderRadius = 0.5f;
    [SerializeField] public int horizontalRayCount = 3;
    [SerializeField] public int verticalRayCount = 3;

    public const float Gravity = -25f;
    /// <summary>
    /// Insets the outermost rays so they start just inside the collider edge.
    /// </summary>
    const float SkinWidth = 0.005f;

    [Header("Gravity")]
    float yPosition = 0; //y position 
    public float YPosition
    {
        get
        {
            return yPosition;
        }
        set
        {
            yPosition = value;
            UpdateBodyYPosition(yPosition);
        }
    }
    public float GravityVelocity { get; set; }
    public float GravityScale { get; set; } = 1f;
    /// <summary>
    /// Bodies with zero or negative gravity scale, and bodies in a pit fall, never count as
    /// grounded.
    /// </summary>
    public bool IsGrounded
    {
        get 
        {
            if (IsPitFalling)
            {
                return false;
            }
            if (GravityScale <= 0f)
            {
                return false;
            }
            return GravityVelocity <= 0f && Mathf.Abs(body.transform.localPosition.y) <= float.Epsilon;
        }
    }

    public bool IsPitFalling { get; private set; }

    public bool onBounce = true;
    public event System.Action OnWallBounced_X;
    public event System.Action OnWallBounced_Y;

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, movementColliderRadius);
    }
    /// <summary>
    /// YPosition is set from the current body height before the body is reset to zero, so the
    /// stored height survives and the next Update reapplies it.
    /// </summary>
    public void Initialize()
    {
        YPosition = YPos;
        GravityVelocity = 0f;
        moveRequestInThisFrame = Vector3.zero;
        var color = bodyRenderer.color;
        color.a = 1f;
        var newPos = body.localPosition;
        newPos.y = 0f;
        bodyRenderer.color = color;
        body.localPosition = newPos;
        body.localScale = new Vector3(1f, 1f, 1f);
        IsPitFalling = false;
    }
    private void Awake()
    {
        Initialize();
    }

    //dont use rigidbody2d
    //rigidbody2d 만 쓰면 이런 높낮이가 있는 환경을 구현할수 없음 (낙하감을 위해 중력도 1개씩)
    private void Update()
    {
        // Velocity is updated before position; a grounded body gets -25 times deltaTime, dips
        // below zero and is clamped back to 0 with velocity 0 every frame.
        GravityVelocity += Gravity * GravityScale * Time.deltaTime;
        yPosition += GravityVelocity * Time.deltaTime;

        if (IsPitFalling)
        {
            // -20 is the floor of a pit fall, where alpha has already reached 0.
            if (yPosition <= -20)
            {
                GravityVelocity = 0;
                yPosition = -20;
            }

        }
        else
        {
            if (yPosition <= 0)
            {
                yPosition = 0;
                GravityVelocity = 0;
            }
        }

        UpdateBodyYPosition(yPosition);

        var layer = 0;
        // Tiles always block; pits are added only while grounded and not in pit movement.
        layer |= CombatManager.TileLayerMask;

        //pit 
        if (IsGrounded)
        {
            if (enablePitMovement == false)
            {
                layer |= CombatManager.PitLayerMask;
            }
        }
        else
        {
            if (enablePitMovement == false)
            {
                enablePitMovement = true;
            }
        }


        // The request is consumed once and cleared so the next frame starts from zero.
        Move(moveRequestInThisFrame, layer);
        moveRequestInThisFrame = Vector3.zero;

        CheckPitStanding();
    }

    Vector3 moveRequestInThisFrame = Vector3.zero;
    public void RequestMove(Vector3 move)
    {
        moveRequestInThisFrame += (Vector3)move;
    }

    /// <summary>
    /// A zero mask means a plain translation; otherwise the vertical part is resolved and applied
    /// first, so the horizontal rays start from the updated position.
    /// </summary>
    public void Move(Vector3 move, int layer)
    {
        if (layer == 0)
        {
            var pos = transform.position;
            pos.x += move.x;
            pos.y += move.y;
            transform.position = pos;
            return;
        }

        bool isContactX = false;
        bool isContactY = false;

        // Vertical direction is read from the pending request, which equals move when Update calls
        // this.
        if (moveRequestInThisFrame.y > 0)
        {
            for (int i = 0; i < verticalRayCount; i++)
            {
                var hit = Physics2D.Raycast((Vector3)transform.position + new Vector3(GetSlicedBound(movementColliderRadius, i, verticalRayCount), movementColliderRadius), Vector2.up, move.y, layer);
                if (hit)
                {
                    isContactY = true;
                    // The move is cut to the gap between collider edge and hit: radius 0.5 at y 0
                    // hitting at 0.8 leaves 0.3.
                    move.y = hit.point.y - (transform.position.y + movementColliderRadius);
                    break;
                }
            }
        }
        else if (moveRequestInThisFrame.y < 0)
        {
            for (int i = 0; i < verticalRayCount; i++)
            {
                var hit = Physics2D.Raycast(transform.position + new Vector3(GetSlicedBound(movementColliderRadius, i, verticalRayCount), -movementColliderRadius), Vector2.down, -move.y, layer);
                if (hit)
                {
                    isContactY = true;
                    move.y = hit.point.y - (transform.position.y - movementColliderRadius);
                    break;
                }
            }
        }

        var newPos = transform.position;
        newPos.y += move.y;
        transform.position = newPos;

        if (move.x > 0)
        {
            for (int i = 0; i < horizontalRayCount; i++)
            {
                var hit = Physics2D.Raycast((Vector3)transform.position + new Vector3(movementColliderRadius, GetSlicedBound(movementColliderRadius, i, horizontalRayCount)), Vector2.right, move.x, layer);
                if (hit)
                {
                    isContactX = true;
                    move.x = hit.point.x - (transform.position.x + movementColliderRadius);
                    break;
                }
            }
        }
        else
        {
            for (int i = 0; i < horizontalRayCount; i++)
            {
                var hit = Physics2D.Raycast((Vector3)transform.position + new Vector3(-movementColliderRadius, GetSlicedBound(movementColliderRadius, i, horizontalRayCount)), Vector2.left, -move.x, layer);
                if (hit)
                {
                    isContactX = true;
                    move.x = hit.point.x - (transform.position.x - movementColliderRadius);
                    break;
                }
            }
        }

        // Bounce events fire after both axes are checked but before the x move is applied.
        if (isContactX)
        {
            OnWallBounced_X?.Invoke();
        }
        if (isContactY)
        {
            OnWallBounced_Y?.Invoke();
        }
        newPos = transform.position;
        newPos.x += move.x;
        transform.position = newPos;
    }

    /// <summary>
    /// Samples the four corners of the square around the collider; partial overlap neither starts a
    /// fall nor resets pit movement.
    /// </summary>
    void CheckPitStanding()
    {
        var dst = movementColliderRadius;
        var pit1 = Physics2D.OverlapPoint((Vector3)transform.position + new Vector3(-dst, -dst), CombatManager.PitLayerMask);
        var pit2 = Physics2D.OverlapPoint((Vector3)transform.position + new Vector3(-dst, dst), CombatManager.PitLayerMask);
        var pit3 = Physics2D.OverlapPoint((Vector3)transform.position + new Vector3(dst, -dst), CombatManager.PitLayerMask);
        var pit4 = Physics2D.OverlapPoint((Vector3)transform.position + new Vector3(dst, dst), CombatManager.PitLayerMask);

        if (pit1 == false && pit2 == false && pit3 == false && pit4 == false)
        {
            if (IsGrounded && enablePitMovement)
            {
                enablePitMovement = false;
            }
        }
        if (pit1 && pit2 && pit3 && pit4 && IsPitFalling == false && IsGrounded)
        {
            IsPitFalling = true;
        }
    }

    void SetLayer(int layer)
    {
        if (gameObject.layer != layer)
        {
            gameObject.layer = layer;
        }
    }

    /// <summary>
    /// Above -0.4 the body follows the height; below it the body stays at -0.4 while alpha and
    /// scale drop by 1/16 per extra unit, so height -8.4 gives alpha 0.5, scale 0.5.
    /// </summary>
    void UpdateBodyYPosition(float yPosition)
    {
        var newPos = body.localPosition;
        var newColor = bodyRenderer.color;
        if (yPosition > -0.4f)
        {
            newPos.y = yPosition;
        }
        else
        {
            var dst = yPosition + 0.4f;
            newPos.y = -0.4f;
            newColor.a = Mathf.Clamp01(1f + dst / 16f);
            var scale = 1f + dst / 16f;
            // Scale never drops below half, while alpha can reach 0.
            if (scale < 0.5f)
            {
                scale = 0.5f;
            }
            body.localScale = new Vector3(scale, scale);
        }
        bodyRenderer.color = newColor;
        body.localPosition = newPos;
    }

    /// <summary>
    /// Spreads ray i evenly across the inset span; radius 0.5 with 3 rays gives -0.495, 0 and
    /// 0.495.
    /// </summary>
    float GetSlicedBound(float halfLength, int i, int max)
    {
        return Mathf.Lerp(-halfLength + SkinWidth, halfLength - SkinWidth, (float)i / ((float)max - 1));
    }
}
