using UnityEngine;

/// <summary>
/// The drain effect that flies from a victim to the seed. After SetMove it speeds up toward the
/// target and disappears on arrival.
/// </summary>
public class AskardExecutionFx : MonoBehaviour
{
    public float startSpeed = 1f;
    public float acceleration = 12f;
    public float maxSpeed = 14f;

    private Vector3 target;
    private bool moving;
    private float speed;

    public void SetMove(Vector3 target)
    {
        this.target = target;
        moving = true;
        speed = startSpeed;
    }

    private void Update()
    {
        if (!moving)
        {
            return;
        }

        speed = Mathf.Min(maxSpeed, speed + acceleration * Time.deltaTime);
        transform.position = Vector3.MoveTowards(transform.position, target, speed * Time.deltaTime);
        if ((transform.position - target).sqrMagnitude < 0.0001f)
        {
            moving = false;
            Destroy(gameObject);
        }
    }
}
