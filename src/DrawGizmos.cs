/*
 * Draws a solid 0.4-unit cube gizmo at the object's position.
 */
using UnityEngine;

public class DrawGizmos : MonoBehaviour
{
    void OnDrawGizmos()
    {
        Gizmos.DrawCube(transform.position, Vector3.one * 0.4f);
    }
}
