/*
 * Shows one dye skin of a costume in the costume panel's skin row. Initialize stores the panel,
 * costume and skin, sizes both images to the skin sprite's pixel rect, and shows a price badge for
 * an unpurchased Purchase-type skin. The panel later calls SetEquipped and UpdatePurchased to
 * change its look, and OnClick hands the icon back to the panel's EquipSkin.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_CostumeSkinIcon : MonoBehaviour
{
    public Image icon;
    public CostumeEntity costume;
    public CostumeSkinEntity skin;

    UI_CostumePanel costumePanel;

    public GameObject equippedObject;
    public GameObject purchaseObject;
    public Image purchaseObjectImage;
    public TextMeshProUGUI purchasePriceText;

    public void Initialize(UI_CostumePanel costumePanel, CostumeEntity costume, CostumeSkinEntity skin)
    {
        this.costumePanel = costumePanel;
        this.costume = costume;
        this.skin = skin;

        icon.sprite = skin.icon;

        purchaseObjectImage.sprite = skin.icon;

        Vector2 imagesize;

        // Without a sprite both images are sized to zero.
        if(icon.sprite)
        {
            imagesize = new Vector2(skin.icon.rect.width, skin.icon.rect.height);

            RectTransform purchaseIconRecTransform = purchaseObjectImage.rectTransform;
            RectTransform iconRecTransform = icon.rectTransform;

            iconRecTransform.sizeDelta = imagesize;
            purchaseIconRecTransform.sizeDelta = imagesize;
        }
        else
        {
            imagesize = new Vector2(0f, 0f);

            RectTransform purchaseIconRecTransform = purchaseObjectImage.rectTransform;
            RectTransform iconRecTransform = icon.rectTransform;

            iconRecTransform.sizeDelta = imagesize;
            purchaseIconRecTransform.sizeDelta = imagesize;
        }

        if(skin.unlockType == CostumeSkinEntity.ECostumeUnlockType.Purchase)
        {
            // Reads the same save key that the panel's EquipSkin sets after a purchase.
            bool purchased = SaveManager.Current.GetBool("SkinPurchased_" + skin.skinID, false);
            if (purchased == true)
            {
                purchaseObject.SetActive(false);
            }
            else
            {
                purchaseObject.SetActive(true);
                purchasePriceText.text = skin.purchasePrice.ToString();
            }
        }
        else
        {
            purchaseObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only hides the badge; passing false leaves it as it is.
    /// </summary>
    public void UpdatePurchased(bool purchased)
    {
        if (purchased == true)
        {
            purchaseObject.SetActive(false);
        }

    }

    /// <summary>
    /// The equipped skin is drawn at scale 2 with its marker, the others at 1.5.
    /// </summary>
    public void SetEquipped(string equipped)
    {
        if (equipped == skin.skinID)
        {
            equippedObject.SetActive(true);
            this.icon.transform.localScale = new Vector3(2f, 2f, 2f);
        }
        else
        {
            equippedObject.SetActive(false);
            this.icon.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
        }
    }

    /// <summary>
    /// Does nothing unless Initialize has set a panel.
    /// </summary>
    public void OnClick()
    {
        if(costumePanel)
        {
            costumePanel.EquipSkin(this);
        }
    }
}
