/*
 * Health bar that follows a breakable prop and fills in proportion to its remaining hp.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_PropHPBar : MonoBehaviour
{
    BreakableProp target;

    public Image frameImage;
    public Image valueImage;

    private void LateUpdate()
    {
        // Runs in LateUpdate, so it tracks the prop's position after that frame's movement.
        if (target)
        {
            transform.position = target.transform.position;
        }
    }

    public void SetTarget(BreakableProp t)
    {
        target = t;
        // Passing null only clears the target and leaves the bar's current state as it is.
        if (target)
        {
            UpdateHPValue();
        }
    }

    public void UpdateHPValue()
    {
        if (!target)
        {
            return;
        }

        // Each HP update reactivates the bar.
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        transform.position = target.transform.position;
        valueImage.color = RuntimeFactionManager.Instance.GetRelationColor(EFactionRelation.Enemy);
        // maxHP is a float, so the division is floating-point; hp 30 of MaxHP 120 gives a fill of
        // 0.25.
        float maxHP = target.MaxHP;
        valueImage.fillAmount = target.hp / maxHP;
    }
}
