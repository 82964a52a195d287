/*
 * Shows a tinted shadow sprite for hover, a fading flash and selection, ranked so that a weaker
 * state never replaces a stronger one. Each state shows the GameObject and sets the color, and
 * only Flash changes over time.
 */
using Febucci.UI;
using Febucci.UI.Core;
using System.Linq;
using UnityEngine;

public class SelectionShadow : MonoBehaviour
{
    /// <summary>
    /// Declaration order is the priority, None &lt; MouseEnter &lt; Flash &lt; Select, and the
    /// methods compare against it with &lt;.
    /// </summary>
    enum EActivateType
    {
        None,
        MouseEnter,
        Flash,
        Select,
    }

    public Sprite shadow16;
    public Sprite shadow32;

    public SpriteRenderer SpriteRenderer { get; private set; }

    EActivateType activateType = EActivateType.None;

    private void Awake()
    {
        SpriteRenderer = GetComponent<SpriteRenderer>();
    }

    private void Update()
    {
        // Alpha drops by GameTimeManager.UnscaledDeltaTime each frame until it reaches zero.
        if (activateType == EActivateType.Flash)
        {
            Color temp = SpriteRenderer.color;
            temp.a -= GameTimeManager.UnscaledDeltaTime;
            if (temp.a <= 0f)
            {
                // The object is hidden before the faded color is written back, so the stored alpha
                // is zero or less; the next Flash, Select or MouseEnter replaces it through
                // SetColor.
                TurnOffFlash();
            }
            SpriteRenderer.color = temp;
        }
    }

    public void Initialize(TopdownActorRenderingMetadata actor)
    {
        // Actors up to 0.625 wide get the small sprite, and wider ones get the large one.
        if (actor.size.x <= 0.625f)
        {
            SpriteRenderer.sprite = shadow16;
        }
        else
        {
            SpriteRenderer.sprite = shadow32;
        }
    }

    public void Select(Color color)
    {
        activateType = EActivateType.Select;
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
        SetColor(color);
    }

    /// <summary>
    /// Always hides, unlike TurnOffFlash and MouseExit, which leave a higher state alone.
    /// </summary>
    public void Deselect()
    {
        if (gameObject.activeSelf)
        {
            gameObject.SetActive(false);
        }

        activateType = EActivateType.None;
    }

    /// <summary>
    /// Ignored while selected; replaces a hover.
    /// </summary>
    public void TurnOnFlash(Color color)
    {
        if (activateType < EActivateType.Select)
        {
            activateType = EActivateType.Flash;
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
            SetColor(color);
        }
    }

    public void TurnOffFlash()
    {
        if (activateType < EActivateType.Select)
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
            activateType = EActivateType.None;
        }
    }

    /// <summary>
    /// Ignored while flashing or selected.
    /// </summary>
    public void MouseEnter(Color color)
    {
        if (activateType < EActivateType.Flash)
        {
            activateType = EActivateType.MouseEnter;
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
            SetColor(color);
        }
    }

    public void MouseExit()
    {
        if (activateType < EActivateType.Flash)
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
            activateType = EActivateType.None;
        }
    }

    void SetColor(Color color)
    {
        SpriteRenderer.color = color;
    }
}
