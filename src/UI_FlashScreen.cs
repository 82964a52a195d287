using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Full screen flash: the screen is covered in the given colour, whose alpha fades to nothing over
/// time seconds (game time with SCALED, real time with UNSCALED). A new flash replaces the current one.
/// </summary>
public class UI_FlashScreen : UIBase
{
    public Image flashImage;

    private Color flashColor;

    private float duration;

    private float elapsed;

    private EFlashScreenTImeType timeType;

    public void Flash(Color color, float time, EFlashScreenTImeType timeType = EFlashScreenTImeType.UNSCALED)
    {
        flashColor = color;
        duration = time;
        elapsed = 0f;
        this.timeType = timeType;

        Open();
        Apply();
    }

    private void Update()
    {
        elapsed += timeType == EFlashScreenTImeType.SCALED ? Time.deltaTime : Time.unscaledDeltaTime;

        if (elapsed >= duration)
        {
            Close();
            return;
        }

        Apply();
    }

    /// <summary>
    /// Alpha falls linearly from the flash colour's alpha to 0.
    /// </summary>
    private void Apply()
    {
        if (!flashImage)
            return;

        Color color = flashColor;
        color.a = duration > 0f ? flashColor.a * (1f - Mathf.Clamp01(elapsed / duration)) : 0f;
        flashImage.color = color;
    }
}
