/*
 * Shows each animation frame as a UI Image's sprite, and reads or sets that Image's colour.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Animator2D on a UI Image.
/// </summary>
public class Animator2D_UI : Animator2D_Basic
{
    public Image image;

    private void Awake()
    {
        // Without an Image, frames and colour changes are ignored and GetColor returns white.
        if (image == null)
        {
            image = GetComponent<Image>();
        }
    }

    protected override void ApplySprite(Sprite sprite)
    {
        if (image != null)
        {
            image.sprite = sprite;
        }
    }

    public override Color GetColor()
    {
        return image != null ? image.color : Color.white;
    }

    public override void SetColor(Color color)
    {
        if (image != null)
        {
            image.color = color;
        }
    }
}
