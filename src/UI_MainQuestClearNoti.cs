using UnityEngine;

/// <summary>
/// Notice shown when a main quest is cleared; it closes itself after showTime seconds (real time). Popups wait while it shows.
/// </summary>
public class UI_MainQuestClearNoti : UIBase
{
    public float showTime = 3f;

    private float remainingTime;

    public override void OnOpened()
    {
        base.OnOpened();
        remainingTime = showTime;
    }

    private void Update()
    {
        remainingTime -= Time.unscaledDeltaTime;

        if (remainingTime <= 0f)
            Close();
    }
}
