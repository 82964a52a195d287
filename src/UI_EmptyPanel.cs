/// <summary>
/// Panel with nothing on it, opened while a cut scene plays: it holds the control, so neither the
/// player nor another UI acts until the cut scene closes it.
/// </summary>
public class UI_EmptyPanel : UIBase
{
    protected override void Awake()
    {
        base.Awake();
        hasControl = true;
        canCloseControlWithESC = false;
    }
}
