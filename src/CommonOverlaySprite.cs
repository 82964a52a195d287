using UnityEngine;

/// <summary>
/// An overlay sprite whose strength the owner sets through ratio (0 hidden, 1 full); values
/// outside 0..1 are clamped when drawn.
/// </summary>
public class CommonOverlaySprite : MonoBehaviour
{
    public SpriteRenderer overlayRenderer;
    public Color color = Color.white;

    public float ratio;

    private void Awake()
    {
        if (!overlayRenderer)
        {
            overlayRenderer = GetComponent<SpriteRenderer>();
        }
    }

    private void LateUpdate()
    {
        if (overlayRenderer)
        {
            var c = color;
            c.a = color.a * Mathf.Clamp01(ratio);
            overlayRenderer.color = c;
        }
    }
}
