/*
 * Shows a pooled, fading copy of a sprite. SetSprite sets the sprite, colour, scale and fade
 * length and restarts the timer; each Update then scales the start alpha down until the timer
 * reports done and the object despawns.
 */
using UnityEngine;

/// <summary>
/// After-image left behind by a fast-moving unit: shows a copy of a sprite in a colour and fades
/// it out over the given time, then returns to the pool.
/// </summary>
public class SilhouetteFx : ObjectPoolable
{
    private static SingleObjectPoolingFactory<SilhouetteFx> pool;

    public static SingleObjectPoolingFactory<SilhouetteFx> Pool =>
        pool ??= new SingleObjectPoolingFactory<SilhouetteFx>(Resources.Load<SilhouetteFx>("SilhouetteFx"));

    public SpriteRenderer spriteRenderer;

    /// <summary>
    /// Cached in Awake so OnDespawn can undo SetMaterial before the pooled object is reused.
    /// </summary>
    private Material defaultMaterial;
    private Color startColor;
    private readonly Timer fadeTimer = new Timer(0.4f, false);

    private void Awake()
    {
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>() ?? gameObject.AddComponent<SpriteRenderer>();
        }
        defaultMaterial = spriteRenderer.sharedMaterial;
    }

    public void SetSprite(Sprite sprite, Color color, Vector3 scale, float duration)
    {
        spriteRenderer.sprite = sprite;
        spriteRenderer.color = color;
        transform.localScale = scale;
        startColor = color;
        // duration replaces the 0.4 second default the timer was built with.
        fadeTimer.time = duration;
        fadeTimer.SetTimer(0f);
    }

    public void SetMaterial(Material material)
    {
        spriteRenderer.sharedMaterial = material;
    }

    private void Update()
    {
        if (!IsSpawned)
        {
            return;
        }
        bool done = fadeTimer.Update(Time.deltaTime);
        Color color = startColor;
        // Scaled from startColor, not the renderer's current colour, so the fade does not
        // compound: a start alpha of 0.8 at ratio 0.5 gives 0.4.
        color.a = startColor.a * (1f - Mathf.Clamp01(fadeTimer.Ratio));
        spriteRenderer.color = color;
        if (done)
        {
            Despawn();
        }
    }

    public override void OnDespawn()
    {
        spriteRenderer.sharedMaterial = defaultMaterial;
    }
}
