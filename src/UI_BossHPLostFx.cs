using UnityEngine;

/// <summary>
/// Piece of a boss bar that breaks off when hp is lost: as wide as the lost part, it flies off
/// with the velocity given, falls and fades out.
/// </summary>
public class UI_BossHPLostFx : UIBase
{
    public float gravity = 400f;
    public float fadeSpeed = 2f;

    private Vector3 velocity;

    public void Spawn()
    {
        gameObject.SetActive(true);
        velocity = Vector3.zero;

        if (CanvasGroup)
            CanvasGroup.alpha = 1f;
    }

    /// <summary>
    /// Width of the piece in bar pixels.
    /// </summary>
    public void SetLostValue(float width)
    {
        rectTransform.sizeDelta = new Vector2(width, rectTransform.sizeDelta.y);
    }

    public void SetVelocity(Vector3 velocity)
    {
        this.velocity = velocity;
    }

    private void Update()
    {
        rectTransform.anchoredPosition += (Vector2)(velocity * Time.deltaTime);
        velocity.y -= gravity * Time.deltaTime;

        if (!CanvasGroup)
            return;

        CanvasGroup.alpha -= fadeSpeed * Time.deltaTime;
        if (CanvasGroup.alpha <= 0f)
            gameObject.SetActive(false);
    }
}
