/*
 * Pulls every TopdownRigidbody found within radius toward this object's position each frame, while
 * the camera's reverse radial distortion runs for as long as the component is enabled. The pull is
 * a per-frame move request of length gravitatePower times deltaTime along the normalized
 * direction, so its speed does not depend on distance.
 */
using UnityEngine;

public class GravitateArea : MonoBehaviour
{
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, radius);
    }

    private void OnEnable()
    {
        if (GameCamera.Instance)
        {
            GameCamera.Instance.reverseRadialDistortion.PlayReverse(transform, 999f);
        }
    }
    private void OnDisable()
    {
        if (GameCamera.Instance)
        {
            GameCamera.Instance.reverseRadialDistortion.StopReverse();
        }
    }

    public float radius = 2.5f;
    public float gravitatePower = 1.0f;
    /// <summary>
    /// Reused hit buffer of six slots; count from the cast limits which slots are read.
    /// </summary>
    TopdownRigidbody[] rigidbodies = new TopdownRigidbody[6];

    Timer distortionTimer = new Timer(1.2f);

    private void Update()
    {
        int count = TopdownSpatialHash.CircleCastNonAlloc(transform.position, radius, rigidbodies);
        for (int i = 0; i < count; i++)
        {
            var vec = transform.position - rigidbodies[i].transform.position;
            rigidbodies[i].RequestMove((Vector2)(gravitatePower * Time.deltaTime * vec.normalized));
        }
    }
}
