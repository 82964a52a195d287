using UnityEngine;

/// <summary>
/// A camera setting the game camera blends to (TargetTracker.blendTarget): the zoom, and, when
/// changeTarget is set, this object's position as the camera position.
/// </summary>
public class CameraBlend : MonoBehaviour
{
    public bool changeTarget = true;
    public float orthographicSize = TargetTracker.DefaultZoom;

    private void OnDrawGizmos()
    {
        // The view the camera would show, for a 16:9 screen.
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireCube(transform.position, new Vector3(orthographicSize * 2f * 16f / 9f, orthographicSize * 2f, 0f));
    }
}
