/*
 * Fills the great sword bar with currentValue over maxValue, shows the current value as
 * whole-number text, and lets callers recolor the bar.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_SubBar_GreatSword : MonoBehaviour
{
    public Image valueImage;
    public TextMeshProUGUI valueText;

    public void UpdateValue(float currentValue, float maxValue)
    {
        valueImage.fillAmount = currentValue / maxValue;
        // N0 rounds to no decimals and uses the culture's group separators.
        valueText.text = currentValue.ToString("N0");
    }

    public void SetBarColor(Color color)
    {
        valueImage.color = color;
    }
}
