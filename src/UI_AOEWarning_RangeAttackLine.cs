using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Line warning from one point to another (projectiles, lasers): the area image is stretched
/// from the from point to the to point and turned along the line.
/// </summary>
public class UI_AOEWarning_RangeAttackLine : UI_AOEWarning
{
    public override void SetFromPosition(Vector3 from)
    {
        base.SetFromPosition(from);
        UpdateLine();
    }

    public override void SetToPosition(Vector3 to)
    {
        base.SetToPosition(to);
        UpdateLine();
    }

    public void SetFromTo(Vector3 from, Vector3 to)
    {
        fromPosition = from;
        toPosition = to;
        UpdateLine();
    }

    /// <summary>
    /// The marker stands at the from point; the image is as long as the line (in canvas pixels)
    /// and turned towards the to point.
    /// </summary>
    private void UpdateLine()
    {
        transform.position = fromPosition;

        Vector2 line = toPosition - fromPosition;
        float ppu = ParentRoot ? ParentRoot.PPU : 16f;

        transform.eulerAngles = new Vector3(0f, 0f, Mathf.Atan2(line.y, line.x) * Mathf.Rad2Deg);

        if (areaImage)
            areaImage.rectTransform.sizeDelta = new Vector2(line.magnitude * ppu, areaImage.rectTransform.sizeDelta.y);
    }
}
