/*
 * Holds offset and speed settings for a flame sword image.
 */
using UnityEngine;

public class FlameSwordImage : MonoBehaviour
{
    public Vector3 offset = Vector3.zero;
    public float speed = 12f;
}
