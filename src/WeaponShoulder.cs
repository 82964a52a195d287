/*
 * Places a shoulder anchor: SetPosition stores a scaled base position without moving anything, and
 * Aim then writes the transform's local position with a small front or back offset.
 */
using UnityEngine;

public class WeaponShoulder : MonoBehaviour
{
    public enum EAxisType
    {
        YAxis, XAxis, None
    }
    public Transform swingPoint;
    public Vector3 Position { get; private set; }

    public Vector3 aimedPosition = Vector3.zero;

    public EAxisType axis = EAxisType.YAxis;
    public float fatScale = 1;
    public float tallScale = 1;

    public bool IsFront { get; private set; }

    public void SetPosition(Vector3 position)
    {
        position.y *= tallScale;
        position.x *= fatScale;
        Position = position;
    }

    public void Aim(bool isFront)
    {
        IsFront = isFront;
        switch (axis)
        {
            case EAxisType.YAxis:
                // Example: Position (0.5, 1, 0) with isFront true gives (0.5, 1.0625, 0); false
                // gives (0.5, 0.9375, 0).
                transform.localPosition = Position + new Vector3(0, (isFront ? 0.0625f : -0.0625f));
                break;
            case EAxisType.XAxis:
                transform.localPosition = Position + new Vector3((isFront ? 0.0625f : -0.0625f), 0);
                break;
            default:
                transform.localPosition = Position;
                break;
        }
    }
}
