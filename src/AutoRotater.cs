/*
 * Spins the object about its local z axis at speed degrees per second, with the direction picked
 * once in Awake. With useAcceleration, the rate ramps from 1x up to maxSpeedMultiplier over
 * accelerationTime, and ResetAcceleration restarts that ramp.
 */
using UnityEngine;

public class AutoRotater : MonoBehaviour
{
    [Header("Rotation")]
    public float speed = 360f;

    [Header("Acceleration")]
    public bool useAcceleration;
    public float accelerationTime = 1f;
    [Range(1, 5)] public float maxSpeedMultiplier = 2f;

    Transform target;
    float currentTime;

    [Header("Random Direction")]
    public bool isRandomDir;
    int rotateDir = 1;

    void Awake()
    {
        target = GetComponent<Transform>();

        if (isRandomDir)
        {
            rotateDir = BratavexUtility.GetRandomSign();
        }
    }

    private void Update()
    {
        if (!target)
        {
            return;
        }

        float acceleration = 1;

        if (useAcceleration)
        {
            currentTime = Mathf.Min(currentTime + Time.deltaTime, accelerationTime);
            // currentTime is capped at accelerationTime, so the multiplier holds at its maximum
            // once reached; e.g. time 1 and multiplier 2 give 1.5x after half a second.
            acceleration = Mathf.Lerp(1, maxSpeedMultiplier, currentTime / accelerationTime);
        }

        float z = target.localEulerAngles.z;

        z += Time.deltaTime * speed * acceleration * rotateDir;

        if (z > 360)
        {
            z -= 360;
        }

        // x and y are rewritten as zero every frame, so only z rotation survives.
        target.localEulerAngles = new Vector3(0, 0, z);
    }

    public void ResetAcceleration()
    {
        currentTime = 0f;
    }
}
