/*
 * Player mana gauge that stays hidden until mana drops or reserved mana changes. LateUpdate sets
 * both fill images from the target. On such a change it restarts showTimer and shows the group,
 * and the timer, run on unscaled time, hides the group again when done. Connect and Disconnect set
 * the target and start hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_MiniMPBar : UIBase, IUIPlayerSettable
{
    public CanvasGroup group;
    public Image valueImage;
    public Image reservedValueImage;

    public Timer showTimer = new Timer(0.5f, false, false);
    private UnitAvatar target;

    private int lastMp;
    private int lastReservedMp;

    public void Connect(GameObject playerObject)
    {
        var unit = playerObject.GetComponent<UnitAvatar>();
        SetTarget(unit);
        showTimer.Ratio = 1;
        group.alpha = 0;
    }

    public void Disconnect()
    {
        SetTarget(null);
        showTimer.Ratio = 1;
        group.alpha = 0;
    }

    private void LateUpdate()
    {
        if (!target)
            return;

        if (!showTimer.Check())
        {
            if (showTimer.Update(Time.unscaledDeltaTime))
            {
                group.alpha = 0;
            }
        }

        // The casts keep the ratio fractional; with 30 of 50 mana the fill is 0.6.
        valueImage.fillAmount = (float)target.mp / target.MaxMp;
        reservedValueImage.fillAmount = (float)target.reservedMp / target.MaxMp;

        var mp = target.mp;
        var reservedMp = target.reservedMp;

        // A rise in mana alone does not show the bar, but any change in reserved mana does.
        if (mp < lastMp || reservedMp != lastReservedMp)
        {
            showTimer.Ratio = 0;
            group.alpha = 1;
        }

        lastMp = mp;
        lastReservedMp = reservedMp;
    }

    public void SetTarget(UnitAvatar unit)
    {
        target = unit;
    }
}
