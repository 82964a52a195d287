using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Status icon of the player's effect HUD (a charm's or weapon's state): sorted as a boon or a
/// condition, it shows the value and fill its source sets and flashes on request.
/// </summary>
public class UI_EffectHUD_Basic : MonoBehaviour
{
    public enum EEffectType
    {
        Boon,
        Condition,
    }

    public EEffectType effectType = EEffectType.Boon;

    /// <summary>
    /// Placed at the front of its zone.
    /// </summary>
    public bool firstSibling;

    public Image fillImage;
    public TextMeshProUGUI valueText;

    [Header("Flash")]
    public Image flashImage;
    public float flashFadeSpeed = 3f;

    public void SetValue(string value)
    {
        if (valueText)
        {
            valueText.text = value;
            valueText.gameObject.SetActive(!string.IsNullOrEmpty(value));
        }
    }

    public void SetFillAmount(float ratio)
    {
        if (fillImage)
            fillImage.fillAmount = Mathf.Clamp01(ratio);
    }

    /// <summary>
    /// Flashes the icon: the flash image is fully shown again and fades out.
    /// </summary>
    public void ResetAlpha()
    {
        if (!flashImage)
            return;

        Color color = flashImage.color;
        color.a = 1f;
        flashImage.color = color;
    }

    private void Update()
    {
        if (!flashImage || flashImage.color.a <= 0f)
            return;

        Color color = flashImage.color;
        color.a = Mathf.Max(0f, color.a - flashFadeSpeed * Time.deltaTime);
        flashImage.color = color;
    }
}
