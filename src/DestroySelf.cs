/*
 * Destroys its GameObject destroyDelay seconds after Start runs.
 */
using UnityEngine;

public class DestroySelf : MonoBehaviour
{
    [SerializeField] float destroyDelay = 1;

    void Start()
    {
        Destroy(gameObject, destroyDelay);
    }
}
