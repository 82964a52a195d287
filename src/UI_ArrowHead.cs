using UnityEngine;

/// <summary>
/// Arrow head of a drag feedback: turned to point along the drag (angle in degrees).
/// </summary>
public class UI_ArrowHead : MonoBehaviour
{
    public void SetAngle(float angle)
    {
        transform.eulerAngles = new Vector3(0f, 0f, angle);
    }
}
