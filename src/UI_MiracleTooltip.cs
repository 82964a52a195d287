/*
 * Tooltip form of the miracle card. Open fills the icon, name, '#'-prefixed category tags and
 * effect text from a Miracle passed as tooltip data. It also shows one icon slot per entry in the
 * miracle's Items list. The "F to acquire" guide is hidden on every open and close, and appears
 * only when ActivateFGuide is called afterwards.
 */
using Febucci.UI;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_MiracleTooltip : UI_BaseTooltip
{
    public Image icon;
    public TextMeshProUGUI titleText;
    public TextMeshProUGUI categoryText;

    [Header("Colors")]
    [SerializeField] Color effectTitleColor = new Color32(237, 177, 46, 255);

    [Header("Effect")]
    [SerializeField] LocalizedString effectTextBoxTitleString = new LocalizedString("UI_CharmTooltip_Effect");
    public TextMeshProUGUI effectText;

    [Header("F to acquire Guide")]
    public GameObject fToAcquireGuide;

    [Header("Item Icons")]
    public RectTransform itemLabel;
    public RectTransform itemIconsZone;
    public UI_ItemIcon[] itemIcons = new UI_ItemIcon[3];

    public override void Open(IUITooltipOpener target, RectTransform attached, Vector2 offset, ITooltip data)
    {
        base.Open(target, attached, offset, data);

        Miracle miraclePrefab = data as Miracle;
        // If data is not a Miracle, 'as' yields null and the method stops after base.Open. The
        // fields then keep whatever the previous miracle put there.
        if(!miraclePrefab)
        {
            return;
        }

        icon.sprite = miraclePrefab.miracleImage;

        titleText.text = miraclePrefab.Name;

        StringBuilder sb = new StringBuilder();
        // The tag format matches the card's: space-separated, with raw ids for unknown categories.
        foreach (string categoryId in miraclePrefab.categories)
        {
            if (sb.Length > 0)
            {
                sb.Append(' ');
            }
            ItemCategoryEntity category = ItemDatabase.FindItemCategory(categoryId);
            if (category != null)
            {
                sb.Append(string.Format("#{0}", category.categoryName));
            }
            else
            {
                sb.Append("#" + categoryId);
            }
        }

        // Unlike the card, the category text stays active; a single space keeps it blank.
        if (sb.Length == 0)
        {
            categoryText.text = " ";
        }
        else
        {
            categoryText.text = sb.ToString();
        }

        effectText.text = miraclePrefab.GetEffectString();

        foreach (UI_ItemIcon itemIcon in itemIcons)
        {
            itemIcon.gameObject.SetActive(false);
        }

        bool existItem = false;
        if(miraclePrefab.Items != null)
        {
            // Slots are only switched on, and no item data is assigned here. Items.Count must not
            // exceed the itemIcons length.
            for(int i = 0; i < miraclePrefab.Items.Count; i++)
            {
                existItem = true;

                itemIcons[i].gameObject.SetActive(true);
            }
        }

        itemLabel.gameObject.SetActive(existItem);
        itemIconsZone.gameObject.SetActive(existItem);
    }

    public override void OnOpened()
    {
        base.OnOpened();

        fToAcquireGuide.SetActive(false);
    }

    public override void OnClosed()
    {
        base.OnClosed();

        fToAcquireGuide.SetActive(false);
    }

    public void ActivateFGuide()
    {
        fToAcquireGuide.SetActive(true);
    }
}
