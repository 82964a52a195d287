/*
 * Picks a shadow sprite by actor width, or takes a custom one, and fades it as the actor rises.
 * LateUpdate does nothing until Initialize has supplied the actor.
 */
using UnityEngine;

public class Shadow : MonoBehaviour
{
    private TopdownActorRenderingMetadata topdownActor;
    public Sprite shadow4;
    public Sprite shadow8;
    public Sprite shadow16;
    public Sprite shadow32;
    public Sprite shadow64;
    public SpriteRenderer SpriteRenderer { get; private set; }
    public float defaultAlpha = 1f;

    private void Awake()
    {
        SpriteRenderer = GetComponent<SpriteRenderer>();
    }

    private void LateUpdate()
    {
        if (topdownActor)
        {
            Color color = SpriteRenderer.color;
            float ypos = topdownActor.YPos;
            // Alpha stays at defaultAlpha up to height 4, then loses 0.15 per unit and is clamped
            // at 0; e.g. YPos 6 gives 0.7 × defaultAlpha, and the shadow disappears at about
            // 10.67.
            if (ypos <= 4)
            {
                color.a = defaultAlpha;
            }
            else
            {
                color.a = (1 - (ypos - 4) * 0.15f) * defaultAlpha;
                if (color.a < 0)
                {
                    color.a = 0;
                }
            }
            SpriteRenderer.color = color;
        }
    }

    public void Initialize(TopdownActorRenderingMetadata actor, bool createCustomShadow, Sprite customShadow)
    {
        topdownActor = actor;

        if (!createCustomShadow)
        {
            // Each width threshold selects the smallest sprite that fits, and anything wider than
            // 1.4 uses shadow64.
            if (actor.size.x <= 0.15625f)
            {
                SpriteRenderer.sprite = shadow4;
            }
            else if (actor.size.x <= 0.3125f)
            {
                SpriteRenderer.sprite = shadow8;
            }
            else if (actor.size.x <= 0.625f)
            {
                SpriteRenderer.sprite = shadow16;
            }
            else if (actor.size.x <= 1.4f)
            {
                SpriteRenderer.sprite = shadow32;
            }
            else
            {
                SpriteRenderer.sprite = shadow64;
            }
        }
        else
        {
            SpriteRenderer.sprite = customShadow;
        }
    }

    /// <summary>
    /// Only stores the value; LateUpdate applies it on the next frame, and only after an actor has
    /// been set.
    /// </summary>
    public void SetAlpha(float alpha)
    {
        defaultAlpha = alpha;
    }
}
