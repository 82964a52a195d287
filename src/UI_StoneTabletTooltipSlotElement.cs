/*
 * Draws one grid cell of the tablet tooltip. Initialize clears every overlay and the level text
 * and restores the frame sprite captured in Awake, then one setter turns on the marker or text for
 * a single criterion or effect.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UI_StoneTabletTooltipSlotElement : UIBase
{
    [Header("Lv Up and Down")]
    public TextMeshProUGUI levelText;
    public Image frameImage;
    Sprite normalSprite;

    [Header("Colorblind mode for tablet")]
    public Color positiveColor = Color.green;
    public Color positiveColor_Colorblind = new Color(15/255f, 147/255f, 255/255f, 1f);
    public Color negativeColor = Color.red;
    public Color negativeColor_Colorblind = new Color(248/255f, 244 /255f, 17/255f, 1f);

    [Header("Ignore Criteria")]
    public RectTransform ignoreCriteriaObject;

    [Header("Disable")]
    public RectTransform disableObject;

    [Header("Criteria")]
    public Image criteriaPlacedObject;
    public RectTransform criteriaCharmObject;
    public RectTransform criteriaAnyItemObject;

    protected override void Awake()
    {
        base.Awake();

        normalSprite = frameImage.sprite;
    }

    public void Initialize()
    {
        levelText.text = "";
        frameImage.sprite = normalSprite;
        ignoreCriteriaObject.gameObject.SetActive(false);
        disableObject.gameObject.SetActive(false);

        criteriaCharmObject.gameObject.SetActive(false);
        criteriaAnyItemObject.gameObject.SetActive(false);
        criteriaPlacedObject.gameObject.SetActive(false);
    }

    public void SetLevel(int level)
    {
        // Zero uses the positive format section, so 3 gives "+3", 0 gives "+0" in white, and -2
        // gives "-2".
        levelText.text = level.ToString("+0.#;-#.#");
        if (level == 0)
        {
            levelText.color = Color.white;
        }
        else if (level > 0)
        {
            // The positive and negative colors switch to their colorblind variants whenever the
            // ColorblindMode option is nonzero.
            int colorblindMode = OptionsBinding.Instance.Options.GetInt("ColorblindMode", 0);
            if (colorblindMode == 0)
            {
                levelText.color = positiveColor;
            }
            else
            {
                levelText.color = positiveColor_Colorblind;
            }
        }
        else
        {
            int colorblindMode = OptionsBinding.Instance.Options.GetInt("ColorblindMode", 0);
            if (colorblindMode == 0)
            {
                levelText.color = negativeColor;
            }
            else
            {
                levelText.color = negativeColor_Colorblind;
            }
        }
    }

    public void SetMultiplyLevel(int level)
    {
        levelText.color = Color.white;
        // A multiplier of 2 reads "*2", always in white regardless of sign.
        levelText.text = string.Format("*{0}", level);
    }

    public void IgnoreCriteria()
    {
        ignoreCriteriaObject.gameObject.SetActive(true);
    }
    public void DisableEffects()
    {
        disableObject.gameObject.SetActive(true);
    }

    public void Criteria_Charm()
    {
        criteriaCharmObject.gameObject.SetActive(true);
    }

    public void Criteria_AnyItem()
    {
        criteriaAnyItemObject.gameObject.SetActive(true);
    }

    /// <summary>
    /// A null icon keeps the previous size; otherwise the image takes the sprite's rect size in
    /// pixels.
    /// </summary>
    public void Criteria_Placed(Sprite icon)
    {
        criteriaPlacedObject.gameObject.SetActive(true);
        criteriaPlacedObject.sprite = icon;
        if (criteriaPlacedObject.sprite != null)
        {
            criteriaPlacedObject.rectTransform.sizeDelta = new Vector2(criteriaPlacedObject.sprite.rect.width, criteriaPlacedObject.sprite.rect.height);
        }
    }
}
