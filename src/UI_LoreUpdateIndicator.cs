using UnityEngine;

/// <summary>
/// Indicator shown when the journal's lore got new entries; it goes away by itself after showTime seconds (real time).
/// </summary>
public class UI_LoreUpdateIndicator : UIBase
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
