/*
 * Spins the object around its local z axis at speed degrees per second.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class RotateSelf : MonoBehaviour
{
    public float speed = 360f;

    public void Update()
    {
        transform.Rotate(0, 0, speed * Time.deltaTime);
    }
}
