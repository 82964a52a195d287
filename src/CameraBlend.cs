using UnityEngine;

/// <summary>
/// A camera setting the game camera blends to (TargetTracker.blendTarget): the zoom, and, when
/// changeTarget is set, this object's position as the camera position.
/// </summary>
public class CameraBlend : MonoBehaviour
{
    public bool changeTarget = true;
    public float orthographicSize = TargetTracker.DefaultZoom;
}
