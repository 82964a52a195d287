/*
 * Fades a roof sprite out while the camera's observer stands inside a box collider's area, and
 * back in when they leave. Alpha moves at speed per second, so with speed 2 a full fade takes 0.5
 * seconds.
 */
using UnityEngine;

public class LibraryBossHiddenRoomActivator : MonoBehaviour
{
    public Timer checkTimer = new Timer(0.1f);
    public SpriteRenderer roofRenderer;
    public BoxCollider2D col;

    private TopdownRigidbody[] rigidbodies = new TopdownRigidbody[5];
    public float speed = 2f;
    private bool inPlayer = false;

    private void Update()
    {
        Color targetColor = roofRenderer.color;
        if (inPlayer)
        {
            targetColor.a = Mathf.MoveTowards(targetColor.a, 0, speed * Time.deltaTime);
        }
        else
        {
            targetColor.a = Mathf.MoveTowards(targetColor.a, 1, speed * Time.deltaTime);
        }

        roofRenderer.color = targetColor;

        // Fading keeps running without an observer; only the area check is skipped.
        if (GameCamera.Instance.Observer == null)
            return;

        // The area is rechecked only when the timer fires, every 0.1 seconds by default.
        if (checkTimer.Update(Time.deltaTime))
        {
            inPlayer = false;
            var length = TopdownSpatialHash.BoxCastNonAlloc(transform.position + (Vector3)col.offset, col.size, rigidbodies);

            for (int i = 0; i < length; i++)
            {

                if (GameCamera.Instance.Observer.transform == rigidbodies[i].transform)
                {
                    inPlayer = true;
                    return;
                }
            }
        }
    }
}
