using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Animator2D that shows each frame on several SpriteRenderers at once (e.g. a body and the
/// overlays copied onto it, which are added to and removed from spriteRenderers at run time).
/// </summary>
public class Animator2D_MultipleSpriteRenderer : Animator2D_Basic
{
    public List<SpriteRenderer> spriteRenderers = new List<SpriteRenderer>();

    protected override void ApplySprite(Sprite sprite)
    {
        foreach (SpriteRenderer spriteRenderer in spriteRenderers)
        {
            if (spriteRenderer != null)
            {
                spriteRenderer.sprite = sprite;
            }
        }
    }

    public override Color GetColor()
    {
        foreach (SpriteRenderer spriteRenderer in spriteRenderers)
        {
            if (spriteRenderer != null)
            {
                return spriteRenderer.color;
            }
        }
        return Color.white;
    }

    public override void SetColor(Color color)
    {
        foreach (SpriteRenderer spriteRenderer in spriteRenderers)
        {
            if (spriteRenderer != null)
            {
                spriteRenderer.color = color;
            }
        }
    }
}
