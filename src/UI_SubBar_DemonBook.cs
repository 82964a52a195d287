/*
 * Fills the demon book bar with currentValue over maxValue, so 30 of 120 fills a quarter.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_SubBar_DemonBook : MonoBehaviour
{
    public Image valueImage;

    public void UpdateValue(float currentValue, float maxValue)
    {
        valueImage.fillAmount = currentValue / maxValue;
    }
}
