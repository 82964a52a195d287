/*
 * Shows each animation frame by setting a Light2D's cookie sprite, and reads or sets that light's
 * colour.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Animator2D on a sprite Light2D: the frames become the light's cookie sprite.
/// </summary>
public class Animator2D_Light : Animator2D_Basic
{
    public Light2D light2D;

    private void Awake()
    {
        // Keeps a light assigned in the Inspector; otherwise takes the Light2D on this object,
        // which may be absent, leaving later calls with nothing to set.
        if (light2D == null)
        {
            light2D = GetComponent<Light2D>();
        }
    }

    protected override void ApplySprite(Sprite sprite)
    {
        if (light2D != null)
        {
            light2D.lightCookieSprite = sprite;
        }
    }

    public override Color GetColor()
    {
        return light2D != null ? light2D.color : Color.white;
    }

    public override void SetColor(Color color)
    {
        if (light2D != null)
        {
            light2D.color = color;
        }
    }
}
