using UnityEngine;

/// <summary>
/// Rectangle warning of a size (world units) centred on the to point.
/// </summary>
public class UI_AOEWarning_Rectangle : UI_AOEWarning
{
    public override void SetToPosition(Vector3 to)
    {
        base.SetToPosition(to);
        transform.position = to;
    }

    public void SetSize(Vector2 size)
    {
        float ppu = ParentRoot ? ParentRoot.PPU : 16f;

        if (areaImage)
            areaImage.rectTransform.sizeDelta = size * ppu;
    }
}
