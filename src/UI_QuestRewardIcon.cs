/*
 * Icon for one quest reward. Initialize picks the sprite by reward type, either the gold sprite or
 * the item's or weapon's own icon, and sizes the image to its preferred size. On selection it
 * opens a tooltip matched to the reward; deselecting or disabling clears Showing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UI_QuestRewardIcon : MonoBehaviour, IUITooltipOpener, ISelectHandler, IDeselectHandler
{
    public LocalizedString goldString = new LocalizedString("Gold");
    /// <summary>
    /// Cached in Awake and used as the anchor for every tooltip this icon opens.
    /// </summary>
    private RectTransform rectTransform;
    public Image iconImage;

    public bool Showing
    {
        get; set;
    }

    public UI_BaseTooltip LastTooltip { get; set; }

    [Header("Gold")]
    public Sprite goldSprite;

    private QuestReward reward;

    private void Awake()
    {
        rectTransform = transform as RectTransform;
    }

    private void OnDisable()
    {
        Showing = false;
    }

    public void Initialize(QuestReward reward)
    {
        this.reward = reward;
        switch (reward.type)
        {
            case QuestReward.Type.Gold:
                iconImage.sprite = goldSprite;
                break;
            case QuestReward.Type.Item:
                iconImage.sprite = reward.itemValue.icon;
                break;
            case QuestReward.Type.Weapon:
                iconImage.sprite = reward.weaponValue.icon;
                break;
        }

        // Uses the image's preferred size, which follows the chosen sprite, so each reward shows
        // at its native size.
        iconImage.rectTransform.sizeDelta = new Vector2(iconImage.preferredWidth, iconImage.preferredHeight);
    }

    public void OnSelect(BaseEventData eventData)
    {
        // Selecting the icon before Initialize has run opens nothing.
        if (reward != null)
        {
            switch (reward.type)
            {
                case QuestReward.Type.Gold:
                    // The amount is shown with a G suffix; a goldValue of 150 reads "150G".
                    var tooltipObject = new SimpleTooltipObject(goldString.ToString(), reward.goldValue.ToString() + "G");
                    UIManager.Instance.GetElement<UI_CommonTooltip>().Open(this, rectTransform, Vector2.zero, tooltipObject);
                    break;
                case QuestReward.Type.Item:
                    var itemEntity = reward.itemValue;
                    // Charms and stone tablets each get their own tooltip type; every other item
                    // type uses the general item tooltip.
                    if (itemEntity.type == EItemType.Charm)
                    {
                        UIManager.Instance.GetElement<UI_CharmTooltip>().Open(this, rectTransform, Vector2.zero, itemEntity);
                    }
                    else if(itemEntity.type == EItemType.StoneTablet)
                    {
                        UIManager.Instance.GetElement<UI_StoneTabletTooltip>().Open(this, rectTransform, Vector2.zero, itemEntity);
                    }
                    else
                    {
                        UIManager.Instance.GetElement<UI_ItemTooltip>().Open(this, rectTransform, Vector2.zero, itemEntity);
                    }
                    break;
                case QuestReward.Type.Weapon:
                    // Weapon rewards open no tooltip.
                    break;
            }
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        Showing = false;
    }
}
