/*
 * Defines a box of size centred at position plus offset, returning that centre and drawing it as a
 * wire gizmo.
 */
using UnityEngine;

public class BoxArea : MonoBehaviour
{
    public Vector2 size = Vector2.zero;
    public Vector2 offset = Vector2.zero;

    public Vector2 GetWorldPosition()
    {
        return transform.position + (Vector3)offset;
    }

    private void OnDrawGizmos()
    {
        Gizmos.DrawWireCube(transform.position + (Vector3)offset, size);
    }
}
