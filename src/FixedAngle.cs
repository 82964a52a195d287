/*
 * Forces the world rotation to fixedAngle degrees about z every frame.
 */
using UnityEngine;

public class FixedAngle : MonoBehaviour
{
    public float fixedAngle = 0f;

    public void Update()
    {
        transform.rotation = Quaternion.Euler(0, 0, fixedAngle);
    }
}
