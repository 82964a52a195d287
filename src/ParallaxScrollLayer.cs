using UnityEngine;

/// <summary>
/// A background layer behind the floor. It follows the camera by (1 - ratio), so a ratio of 0
/// stays fixed to the world at origin + offset and a ratio of 1 moves with the camera. A repeating
/// layer wraps by its sprite size on that axis so the picture always covers the view.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class ParallaxScrollLayer : MonoBehaviour
{
    private SpriteRenderer spriteRenderer;
    private Camera targetCamera;
    private Vector2 offset;
    private float ratio;
    private bool repeatX, repeatY;
    private Vector3 origin;

    private void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    /// <summary>Sets the layer's picture; without a sprite the layer is hidden.</summary>
    public void SetBackground(Camera camera, Sprite sprite = null, Vector2 offset = default, float ratio = 0f, bool repeatX = false, bool repeatY = false, Vector3 origin = default)
    {
        if (!spriteRenderer) spriteRenderer = GetComponent<SpriteRenderer>();
        targetCamera = camera;
        this.offset = offset;
        this.ratio = ratio;
        this.repeatX = repeatX;
        this.repeatY = repeatY;
        this.origin = origin;
        spriteRenderer.sprite = sprite;
        spriteRenderer.enabled = sprite != null;
        UpdatePosition();
    }

    private void LateUpdate()
    {
        UpdatePosition();
    }

    private void UpdatePosition()
    {
        if (!targetCamera || !spriteRenderer || !spriteRenderer.sprite) return;

        Vector3 cameraPos = targetCamera.transform.position;
        Vector3 pos = origin + (Vector3)offset + (cameraPos - origin) * ratio;
        Vector2 size = spriteRenderer.size;
        if (repeatX && size.x > 0f) pos.x += Mathf.RoundToInt((cameraPos.x - pos.x) / size.x) * size.x;
        if (repeatY && size.y > 0f) pos.y += Mathf.RoundToInt((cameraPos.y - pos.y) / size.y) * size.y;
        pos.z = transform.position.z;
        transform.position = pos;
    }
}
