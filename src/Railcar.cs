using UnityEngine;

/// <summary>
/// A cart that rolls along connected rail pieces. At each piece it keeps straight when it can,
/// otherwise takes the other open side (never back the way it came), and stops where the rails end.
/// </summary>
public class Railcar : MonoBehaviour
{
    public float speed = 3f;
    public Vector2Int startDirection = Vector2Int.right;
    public bool moveOnStart;

    public bool IsMoving { get; private set; }

    private Vector2Int direction;
    private Vector2 target;

    private void Start()
    {
        if (moveOnStart) StartMove(startDirection);
    }

    /// <summary>Starts rolling from the current piece toward the direction, if the rails go there.</summary>
    public void StartMove(Vector2Int dir)
    {
        var rail = Rail.Find(transform.position);
        if (!rail || !rail.HasRail(dir)) return;
        direction = dir;
        target = (Vector2)rail.transform.position + (Vector2)dir;
        IsMoving = true;
    }

    private void Update()
    {
        if (!IsMoving) return;

        Vector2 pos = Vector2.MoveTowards(transform.position, target, speed * Time.deltaTime);
        transform.position = new Vector3(pos.x, pos.y, transform.position.z);
        if ((pos - target).sqrMagnitude > 0.0001f) return;

        var rail = Rail.Find(target);
        Vector2Int back = -direction;
        if (!rail || !rail.HasRail(back))
        {
            IsMoving = false;
            return;
        }

        if (!rail.HasRail(direction))
        {
            Vector2Int next = Vector2Int.zero;
            foreach (var d in new[] { Vector2Int.up, Vector2Int.right, Vector2Int.down, Vector2Int.left })
            {
                if (d != back && rail.HasRail(d))
                {
                    next = d;
                    break;
                }
            }
            if (next == Vector2Int.zero)
            {
                IsMoving = false;
                return;
            }
            direction = next;
        }
        target = (Vector2)rail.transform.position + (Vector2)direction;
    }
}
