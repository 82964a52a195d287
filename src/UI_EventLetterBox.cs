/*
 * Animates a pair of letterbox bars. Open resets the bars to zero height, and Update then fades
 * the group in while both bars grow to 35 units. Close only clears IsOpened, after which Update
 * fades the group out and deactivates the object once alpha reaches zero.
 */
using UnityEngine;

public class UI_EventLetterBox : MonoBehaviour, IUIBase
{
    public CanvasGroup canvasGroup;

    public UnityEngine.UI.Image topImage;
    public UnityEngine.UI.Image bottomImage;

    float height = 0f;

    public bool IsOpened { get; private set; }

    public bool CanBeSearchedByTypeHash => true;

    void Update()
    {
        if (!IsOpened)
        {
            float alpha = canvasGroup.alpha;
            // At 3 per second, a fade-out from full alpha takes about a third of a second; the bar
            // heights are left as they are.
            alpha -= Time.deltaTime * 3f;
            canvasGroup.alpha = alpha;

            if (alpha <= 0f)
            {
                gameObject.SetActive(false);
                return;
            }
        }
        else
        {
            canvasGroup.alpha += Time.deltaTime * 2f;

            // At 60 units per second the bars reach the 35 cap in about 0.58 seconds, while alpha
            // at 2 per second is full after 0.5 seconds.
            height += Time.deltaTime * 60;

            if (height > 35)
            {
                height = 35;
            }

            topImage.rectTransform.sizeDelta = new Vector2(topImage.rectTransform.sizeDelta.x, height);
            bottomImage.rectTransform.sizeDelta = new Vector2(topImage.rectTransform.sizeDelta.x, height);
        }
    }

    public void SetRoot(UIRoot parent)
    {
    }

    public void Open()
    {
        if (!IsOpened)
        {
            IsOpened = true;
            this.gameObject.SetActive(true);
            canvasGroup.alpha = 0;
            height = 0;

            topImage.rectTransform.sizeDelta = new Vector2(topImage.rectTransform.sizeDelta.x, 0);
            bottomImage.rectTransform.sizeDelta = new Vector2(topImage.rectTransform.sizeDelta.x, 0);
        }
    }

    public void Close()
    {
        if (IsOpened)
        {
            IsOpened = false;
        }
    }
}
