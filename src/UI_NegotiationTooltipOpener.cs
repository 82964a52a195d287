/*
 * Shows the shop's negotiation tooltip when the bar is selected or the pointer enters it, and
 * clears Showing when it is deselected, left or disabled. Initialize must supply both the shop and
 * buyer avatars first; their Negotiation custom stats are read afresh on each showing and fill the
 * keywords of the body text, along with the buy and sell ratios that ItemDatabase computes from
 * the pair.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Opens the common tooltip on the shop's negotiation bar: the Negotiation of the shop and of the
/// buyer, and the buy and sell price ratios they make.
/// </summary>
public class UI_NegotiationTooltipOpener : UIBase, IUITooltipOpener, ISelectHandler, IDeselectHandler,
    IPointerEnterHandler, IPointerExitHandler
{
    public LocalizedString tooltipName = new LocalizedString("UI_ShopPanel_Negotiation");

    /// <summary>
    /// Body text with the keywords SHOP, BUYER, BUYRATIO and SELLRATIO.
    /// </summary>
    public LocalizedString tooltipContext = new LocalizedString("UI_ShopPanel_NegotiationContext");

    public Vector2 offset = Vector2.zero;

    private UnitAvatar shopCharacter;
    private UnitAvatar buyerCharacter;

    /// <summary>
    /// Only set to false in this class, on deselect, pointer exit and disable.
    /// </summary>
    public bool Showing { get; set; }
    public UI_BaseTooltip LastTooltip { get; set; }

    public void Initialize(UnitAvatar shopCharacter, UnitAvatar buyerCharacter)
    {
        this.shopCharacter = shopCharacter;
        this.buyerCharacter = buyerCharacter;
    }

    private void OnDisable()
    {
        Showing = false;
    }

    public void OnSelect(BaseEventData eventData)
    {
        ShowTooltip();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        Showing = false;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        ShowTooltip();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Showing = false;
    }

    private void ShowTooltip()
    {
        // Before Initialize, or after either avatar is destroyed, no tooltip opens.
        if (!shopCharacter || !buyerCharacter)
            return;

        int shop = shopCharacter.GetCustomStat(ECustomStat.Negotiation);
        int buyer = buyerCharacter.GetCustomStat(ECustomStat.Negotiation);

        // The ratios use the P1 format, so a ratio of 0.95 is written as 95.0 with the current
        // culture's percent sign.
        string context = tooltipContext.ToString().Convert(
            new Loc.KeywordValue("SHOP", shop.ToString()),
            new Loc.KeywordValue("BUYER", buyer.ToString()),
            new Loc.KeywordValue("BUYRATIO", $"{ItemDatabase.GetNegoRatio(shop, buyer):P1}"),
            new Loc.KeywordValue("SELLRATIO", $"{ItemDatabase.GetNegoSellRatio(shop, buyer):P1}"));

        UIManager.Instance.GetElement<UI_CommonTooltip>().Open(this, rectTransform, offset, new SimpleTooltipObject(tooltipName.ToString(), context));
    }
}
