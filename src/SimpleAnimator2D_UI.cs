using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays a plain list of sprites on a UI Image at a fixed fps. A non-looping animation
/// deactivates its object after the last frame, so callers re-activate it and call ResetAnimation to
/// replay it.
/// </summary>
public class SimpleAnimator2D_UI : MonoBehaviour
{
    public Image image;
    public Sprite[] sprites = new Sprite[0];
    public float fps = 20f;
    public bool loop = false;

    private int idx;
    private float frameTimer;

    private void Awake()
    {
        if (image == null)
        {
            image = GetComponent<Image>();
        }
    }

    private void OnEnable()
    {
        ResetAnimation();
    }

    /// <summary>Restarts from the first frame.</summary>
    public void ResetAnimation()
    {
        idx = 0;
        frameTimer = 0f;
        ShowFrame();
    }

    private void Update()
    {
        if (sprites.Length == 0 || fps <= 0f)
        {
            return;
        }
        frameTimer += Time.deltaTime * fps;
        while (frameTimer >= 1f)
        {
            frameTimer -= 1f;
            idx++;
            if (idx >= sprites.Length)
            {
                if (!loop)
                {
                    gameObject.SetActive(false);
                    return;
                }
                idx = 0;
            }
            ShowFrame();
        }
    }

    private void ShowFrame()
    {
        if (image != null && idx < sprites.Length)
        {
            image.sprite = sprites[idx];
        }
    }
}
