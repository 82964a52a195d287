using UnityEngine;

/// <summary>
/// Cursor over the unit the player's aim snaps to. It shows while a magic or a ranged weapon can
/// aim; with auto aim the attacks go at its target.
/// </summary>
public class UI_TargetingCursor : UIBase
{
    public GameObject cursorObject;

    public UnitAvatar Target { get; private set; }

    /// <summary>
    /// True while shown with auto aim: attacks go at the target.
    /// </summary>
    public bool AutoAiming { get; private set; }

    public bool IsVisible { get; private set; }

    public void SetTarget(UnitAvatar target)
    {
        Target = target;
        Refresh();
    }

    public void SetVisible(bool visible, bool autoAim = false)
    {
        IsVisible = visible;
        AutoAiming = visible && autoAim;
        Refresh();
    }

    private void LateUpdate()
    {
        if (Target && (Target.IsDead || !Target.isActiveAndEnabled))
            Target = null;

        Refresh();

        if (Target)
            transform.position = Target.transform.position;
    }

    /// <summary>
    /// The cursor shows only while visible and on a target.
    /// </summary>
    private void Refresh()
    {
        if (cursorObject)
            cursorObject.SetActive(IsVisible && Target);
    }
}
