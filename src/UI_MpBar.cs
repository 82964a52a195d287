/*
 * After SetTarget, each LateUpdate draws the target's MP and reserved MP as fill fractions of
 * MaxMp. The text is rewritten only when current MP or usable max changes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_MpBar : MonoBehaviour
{
    public Image valueImage;
    public TextMeshProUGUI valueText;
    public Image reservedValueImage;

    UnitAvatar target;
    int lastMp;
    int lastMaxMp;

    private void LateUpdate()
    {
        if(!target)
        {
            return;
        }

        valueImage.fillAmount = (float)target.mp / target.MaxMp;
        reservedValueImage.fillAmount = (float)target.reservedMp / target.MaxMp;

        int currentMp = target.mp;
        // Usable max excludes reserved MP. For example, MaxMp 100, reservedMp 30 and mp 50 give
        // "50/70", with 70 colored because reservedMp > 0.
        int maxMp = target.MaxMp - target.reservedMp;
        if(currentMp != lastMp || maxMp != lastMaxMp)
        {
            if (target.reservedMp > 0)
            {
                valueText.text = string.Format($"{currentMp}/<color=#ff00ffff>{maxMp}</color>");
            }
            else
            {
                valueText.text = string.Format($"{currentMp}/{maxMp}");
            }
        }
        lastMp = currentMp;
        lastMaxMp = maxMp;
    }

    public void SetTarget(UnitAvatar unit)
    {
        target = unit;
    }
}
