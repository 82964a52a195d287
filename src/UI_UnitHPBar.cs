using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// HP bar of a unit. A world bar follows its unit; the fill shows hp over max hp. The lost part
/// stays on the trail image for trailDelayTimer before it drops to the fill; Hide with resetTimer
/// also drops it and restarts that delay.
/// </summary>
public class UI_UnitHPBar : MonoBehaviour
{
    protected UnitAvatar target;

    public Image valueImage;

    [Header("Trail")]
    public Image lostValueImage;
    public Timer trailDelayTimer = new Timer(0.5f, false);

    [Header("World")]
    public Vector3 worldOffset = Vector3.zero;

    /// <summary>
    /// True when the bar stands in the world over its unit (false: a screen bar).
    /// </summary>
    public virtual bool IsWorldUI => true;

    protected float HpRatio => target && target.MaxHp > 0f ? Mathf.Clamp01(target.hp / target.MaxHp) : 0f;

    protected virtual void LateUpdate()
    {
        if (!target)
            return;

        if (IsWorldUI)
            transform.position = target.transform.position + worldOffset;

        float ratio = HpRatio;

        if (valueImage.fillAmount > ratio)
            trailDelayTimer.SetTimer();

        valueImage.fillAmount = ratio;

        if (lostValueImage)
        {
            if (lostValueImage.fillAmount < ratio)
                lostValueImage.fillAmount = ratio;
            else if (trailDelayTimer.Update(Time.deltaTime))
                lostValueImage.fillAmount = ratio;
        }
    }

    public virtual void SetTarget(UnitAvatar t)
    {
        target = t;

        if (!target)
            return;

        valueImage.fillAmount = HpRatio;

        if (lostValueImage)
            lostValueImage.fillAmount = valueImage.fillAmount;

        if (IsWorldUI)
            transform.position = target.transform.position + worldOffset;
    }

    public virtual void Show()
    {
        gameObject.SetActive(true);
    }

    public virtual void Hide(bool resetTimer = true)
    {
        if (resetTimer)
        {
            trailDelayTimer.SetTimer();

            if (lostValueImage)
                lostValueImage.fillAmount = valueImage.fillAmount;
        }

        gameObject.SetActive(false);
    }
}
