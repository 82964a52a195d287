using UnityEngine;

/// <summary>
/// Animator2D on a SpriteRenderer. The size methods change the renderer's size, used by tiled or
/// sliced effects that are stretched between two points.
/// </summary>
public class Animator2D_SpriteRenderer : Animator2D_Basic
{
    public SpriteRenderer spriteRenderer;

    private void Awake()
    {
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }
    }

    protected override void ApplySprite(Sprite sprite)
    {
        if (spriteRenderer != null)
        {
            spriteRenderer.sprite = sprite;
        }
    }

    public override Color GetColor()
    {
        return spriteRenderer != null ? spriteRenderer.color : Color.white;
    }

    public override void SetColor(Color color)
    {
        if (spriteRenderer != null)
        {
            spriteRenderer.color = color;
        }
    }

    public Vector2 GetSize()
    {
        return spriteRenderer != null ? spriteRenderer.size : Vector2.zero;
    }

    public void SetSize(Vector2 size)
    {
        if (spriteRenderer != null)
        {
            spriteRenderer.size = size;
        }
    }

    public void SetSizeY(float y)
    {
        SetSize(new Vector2(GetSize().x, y));
    }
}
