using UnityEngine;

/// <summary>
/// A sprite drawn over the unit's body that copies the body's current frame and flashes when the
/// unit is hit: full alpha on SetDamaged, fading out over flashTime.
/// </summary>
public class UnitOverlaySprite : MonoBehaviour
{
    public SpriteRenderer overlayRenderer;
    public Color flashColor = Color.white;
    public float flashTime = 0.1f;

    private UnitAvatar avatar;
    private float flashTimer;

    public void Initialize(UnitAvatar avatar)
    {
        this.avatar = avatar;
        if (!overlayRenderer)
        {
            overlayRenderer = GetComponent<SpriteRenderer>();
        }
        SetAlpha(0f);
    }

    public void SetDamaged()
    {
        flashTimer = flashTime;
        SetAlpha(1f);
    }

    private void LateUpdate()
    {
        if (!overlayRenderer)
        {
            return;
        }

        if (avatar && avatar.TopdownActor && avatar.TopdownActor.bodyRenderer)
        {
            var body = avatar.TopdownActor.bodyRenderer;
            overlayRenderer.sprite = body.sprite;
            overlayRenderer.flipX = body.flipX;
        }

        if (flashTimer > 0f)
        {
            flashTimer -= Time.deltaTime;
            SetAlpha(flashTime > 0f ? Mathf.Clamp01(flashTimer / flashTime) : 0f);
        }
    }

    private void SetAlpha(float alpha)
    {
        if (overlayRenderer)
        {
            var color = flashColor;
            color.a = alpha;
            overlayRenderer.color = color;
        }
    }
}
