/*
 * Simulates a jump height on the body child of a TopdownActorRenderingMetadata, pulling it back to
 * local y zero with gravity of -25 per second squared set in Awake.
 */
using UnityEngine;

public class GravityController : MonoBehaviour
{
    public float Velocity { get; set; }
    /// <summary>
    /// True only while enabled, the body is at or below zero height and velocity is not upward, so
    /// AddForce with a positive value makes this false and lets Update run.
    /// </summary>
    public bool IsGrounded
    {
        get 
        {
            return enabled && TopdownActor.body.transform.localPosition.y <= float.Epsilon && Velocity <= float.Epsilon;
        }
    }
    public float gravity;
    public TopdownActorRenderingMetadata TopdownActor { get; private set; }
	public System.Action onGrounded;

    private void Awake()
    {
        TopdownActor = GetComponent<TopdownActorRenderingMetadata>();
        gravity = -25f;
    }

    private void Update()
    {
        if (TopdownActor.body && !IsGrounded)
        {
            var pos = TopdownActor.body.localPosition;
            pos.y += Velocity * Time.deltaTime;
            Velocity += gravity * Time.deltaTime;
            if (pos.y <= 0)
            {
                Velocity = 0;
                pos.y = 0f;
                onGrounded?.Invoke();
            }
            TopdownActor.body.localPosition = pos;
        }
    }
    /// <summary>
    /// Replaces the current velocity rather than adding to it.
    /// </summary>
    public void AddForce(float y)
    {
        Velocity = y;
    }
}
