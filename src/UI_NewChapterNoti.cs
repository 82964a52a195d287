using UnityEngine;

/// <summary>
/// Notice shown when a new chapter begins; it closes itself after showTime seconds (real time). Popups wait while it shows.
/// </summary>
public class UI_NewChapterNoti : UIBase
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
