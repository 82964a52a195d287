/*
 * Gives transform.position plus offset as a teleport destination, and draws that spot as a red
 * wire sphere of radius 0.5 when the object is selected.
 */
using Mirror;
using UnityEngine;

public class TeleportPoint : MonoBehaviour
{
    public Vector3 offset;

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position + offset, 0.5f);
    }

    public Vector3 GetTeleportTargetPosition()
    {
        return transform.position + offset;
    }
}
