/*
 * Updates the dagger sub bar: a level label, a bar that empties as valueRatio rises (0.25 leaves
 * 0.75), and a count bar filled in sevenths.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_SubBar_Dagger : MonoBehaviour
{
    public Image valueImage;
    public Image furryCountImage;

    public TextMeshProUGUI furryLevelText;

    public void UpdateValue(int level, int furryCount, float valueRatio)
    {
        furryLevelText.text = level.ToString();
        valueImage.fillAmount = 1 - valueRatio;
        furryCountImage.fillAmount = furryCount / 7f;
    }
}
