/*
 * Drops a stone from a start height under constant acceleration until it passes a target height,
 * then calls back once and disables itself.
 */
using UnityEngine;

public class MoleDrumStageStone : MonoBehaviour
{
    float yVelocity;
    const float fallAcceleration = -25;
    float targetHeight;
    System.Action onHeight;

    void Update()
    {
        Vector3 pos = transform.localPosition;
        // Velocity is updated before position; after one second of falling, the stone moves down
        // at 25 units per second.
        yVelocity += fallAcceleration * Time.deltaTime;
        pos.y += yVelocity * Time.deltaTime;
        // The stone is left at its overshoot position rather than snapped to the target.
        if (pos.y <= targetHeight)
        {
            targetHeight = pos.y;
            onHeight?.Invoke();
            Deactivate();
        }
        this.transform.localPosition = pos;
    }

    public void Activate (float height, float target, System.Action on)
    {
        targetHeight = target;
        onHeight = on;
        transform.localPosition = new Vector3(0, height);
        this.gameObject.SetActive(true);
        yVelocity = 0;
    }

    public void Deactivate ()
    {
        this.gameObject.SetActive(false);
    }
}
