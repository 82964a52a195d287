/*
 * Fills the generic item tooltip from a NewItemOwnInstance or an ItemEntity: category, name in its
 * rarity colour, flavor text, icon, an optional identification cost and, for potions, an effect
 * list. Category and flavor text are hidden when the tooltip is attached to a world target. Extra
 * elements such as the price and the guides are switched on by separate calls after Open. OnClosed
 * clears the identify flag and hides them, so the next opening starts with them off; the throw
 * guide is hidden in OnOpened instead.
 */
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_ItemTooltip : UI_BaseTooltip
{
  [Header("Colors")]
  [SerializeField]
  Color effectTitleColor = new Color32(237, 177, 46, 255);

  [Header("Texts")]
  [SerializeField]
  TextMeshProUGUI categoryText;

  [SerializeField]
  LocalizedString effectString = new LocalizedString("UI_ItemTooltip_Effect");

  [SerializeField]
  TextMeshProUGUI nameText;

  [SerializeField]
  Image iconImage;

  [SerializeField]
  TextMeshProUGUI flavorText;

  [SerializeField]
  RectTransform identificationBG;

  [SerializeField]
  TextMeshProUGUI identificationCostText;
  [SerializeField]
  LocalizedString identificationCostString = new LocalizedString("UI_ItemTooltip_IdentificationCost");

  [SerializeField]
  TextMeshProUGUI effectText;

  [Header("Price")]
  [SerializeField]
  RectTransform priceWrapper;

  [SerializeField]
  TMP_Text priceText;

  [Header("Sephirite Select Guide")]
  [SerializeField]
  RectTransform sephiriteSelectGuide;

  [SerializeField]
  RectTransform interactionGuide;

  [Header("Throw Guide")]
  [SerializeField]
  RectTransform throwGuide;

  // Guide
  [Header("Trade Guide")]
  [SerializeField]
  RectTransform buyGuide;

  [SerializeField]
  RectTransform sellGuide;

  [SerializeField]
  LocalizedString maxStackEffectString = new LocalizedString("UI_ItemTooltip_Effect");

  /// <summary>
  /// Read during Open, so ShowIdentifyCost must be called before it; OnClosed clears it again.
  /// </summary>
  private bool showIdentifyCost = false;

  public void ShowIdentifyCost()
  {
    showIdentifyCost = true;
  }

  public override void Open(IUITooltipOpener target, RectTransform attached, Vector2 offset, ITooltip data)
  {
    base.Open(target, attached, offset, data);

    // Buy and sell guides are hidden on every open.
    sellGuide.gameObject.SetActive(false);
    buyGuide.gameObject.SetActive(false);

    ItemEntity entity = null;
    // Any other data type leaves entity null and all text fields untouched.
    if (data is NewItemOwnInstance instance)
    {
      entity = instance.Entity;
    }
    else if (data is ItemEntity tempEntity)
    {
      entity = tempEntity;
    }

    if (entity)
    {
      // The category shows only when no world target is attached; a type string X is displayed as
      // [X].
      if (attachedWorldTarget == false)
      {
        categoryText.gameObject.SetActive(true);
        var itemCategory = ItemDatabase.GetItemTypeString(entity.type);
        categoryText.text = $"[{itemCategory}]";
      }
      else
      {
        categoryText.gameObject.SetActive(false);
      }

      nameText.text = entity.Name;
      nameText.color = ItemDatabase.GetColorViaItemRarity(entity.rarity);
      if (flavorText)
      {
        if (attachedWorldTarget == false)
        {
          flavorText.gameObject.SetActive(true);
          flavorText.text = entity.Context;
        }
        else
        {
          flavorText.gameObject.SetActive(false);
        }
      }

      iconImage.sprite = entity.Icon;
      // Resizes the icon to the new sprite's preferred size.
      iconImage.rectTransform.sizeDelta = new Vector2(iconImage.preferredWidth, iconImage.preferredHeight);

      // The cost shows only for Identifiable items after ShowIdentifyCost was called; otherwise
      // the background is hidden, but the cost text keeps its old value.
      if (showIdentifyCost && entity.type == EItemType.Identifiable)
      {
        if (identificationBG)
        {
          identificationBG.gameObject.SetActive(true);
        }

        if (identificationCostText)
        {
          int itemIdentifyCost = ItemDatabase.GetIdentifyCost(entity);

          identificationCostText.text = itemIdentifyCost.ToString();
        }
      }
      else if (identificationBG)
      {
        identificationBG.gameObject.SetActive(false);
      }

      // Potions with a resource prefab list their effect, indented with TextMeshPro indent tags,
      // plus a max-stack line when the stack limit exceeds 1 and the entity asks for it.
      if (entity.type == EItemType.Potion && entity.resourcePrefab)
      {
        int maxStack = ItemDatabase.MaxStackCount(entity.type);

        PotionEffect effect = entity.resourcePrefab.GetComponent<PotionEffect>();

        effectText.gameObject.SetActive(true);
        StringBuilder sbEffect = new StringBuilder();

        sbEffect.AppendLine(
          KeywordDatabase.Convert(effect.GetEffectString("- <indent=6.6666>", "</indent>"), true, true));

        if (maxStack > 1 && entity.showMaxQuantity)
        {
          // The MAX token in the localized string is replaced by the stack count, for example 3.
          sbEffect.AppendLine($"- <indent=6.6666>{Loc.Convert(maxStackEffectString.ToString(), "MAX", maxStack.ToString(), true)}</indent>");
        }

        // Trim removes the trailing newline left by the last AppendLine.
        effectText.text = sbEffect.ToString().Trim();
      }
      else
      {
        effectText.gameObject.SetActive(false);
      }
    }
  }

  public override void OnClosed()
  {
    base.OnClosed();

    showIdentifyCost = false;

    sephiriteSelectGuide.gameObject.SetActive(false);

    priceWrapper.gameObject.SetActive(false);

    interactionGuide.gameObject.SetActive(false);
  }

  public void ActivateSephiriteSelectGuide()
  {
    sephiriteSelectGuide.gameObject.SetActive(true);
  }

  public void ActivateInteractionGuide()
  {
    interactionGuide.gameObject.SetActive(true);
  }

  public void ActivateBuyGuide()
  {
  }

  public void ActivateSellGuide()
  {
  }

  public override void OnOpened()
  {
    base.OnOpened();

    // Hidden on each open, so ActivateThrowGuide must be called after Open.
    throwGuide.gameObject.SetActive(false);
  }

  public void ActivateThrowGuide()
  {
    throwGuide.gameObject.SetActive(true);
  }

  /// <summary>
  /// The price stays visible until OnClosed hides its wrapper.
  /// </summary>
  public void ShowPrice(string price)
  {
    priceWrapper.gameObject.SetActive(true);

    priceText.text = price;
  }
}
