using UnityEngine;

/// <summary>
/// Base of the dialog boxes opened through <see cref="UI_MessageBoxHolder"/>. A message box is
/// modal: it always takes the control while open and is drawn over the other UIs of its root.
/// </summary>
public abstract class UI_MessageBox : UIBase
{
    protected override void Awake()
    {
        base.Awake();
        hasControl = true;
    }

    public override void OnOpened()
    {
        base.OnOpened();
        transform.SetAsLastSibling();
    }
}
