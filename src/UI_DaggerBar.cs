/*
 * Maps immersionRatio each frame onto a fill between fill0Percent and fill100Percent, e.g. 0.5
 * gives 0.25 with the defaults. Fury text shows only above 1.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_DaggerBar : MonoBehaviour
{
    public float immersionRatio;
    public float fill100Percent = 0.375f;
    public float fill0Percent = 0.125f;
    public TextMeshProUGUI furyText;
    public Image maxAmmoBar;

    void Update()
    {
        maxAmmoBar.fillAmount = Mathf.Lerp(fill0Percent, fill100Percent, immersionRatio);
    }

    public void SetFury(int f)
    {
        if (f > 1)
        {
            furyText.text = f.ToString();
        }
        else
        {
            furyText.text = "";
        }
    }
}
