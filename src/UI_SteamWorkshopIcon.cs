/*
 * One entry in a Workshop item list: SetItem fills the title, description, creator name and
 * preview from a Workshop item, and a click hands that item to the owning panel as the selected
 * mod. SetPanel must be called before the first click, because the click handler uses the stored
 * panel.
 */
using HeathenEngineering.SteamworksIntegration;
using HeathenEngineering.SteamworksIntegration.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_SteamWorkshopIcon : MonoBehaviour
{
    public TextMeshProUGUI titleText;
    public TextMeshProUGUI descriptionText;
    public TextMeshProUGUI creatorNameText;
    public Image modePreviewImage;

    private UI_SteamWorkshopPanel parentPanel;
    private WorkshopItem connectItem;

    private void Awake()
    {
        GetComponent<UI_BratavexButton>().onClick.AddListener(() => { parentPanel.SetSelectMod(connectItem); });
    }

    public void SetItem(WorkshopItem item)
    {
        connectItem = item;
        titleText.text = item.Title;
        descriptionText.text = item.Description;
        creatorNameText.text = item.Owner.Name;
        if (item.previewImage != null)
        {
            // The sprite covers the whole preview texture, pivoted at its center; with no preview,
            // the image keeps its previous sprite.
            Sprite sprite = Sprite.Create(item.previewImage,
                new Rect(0, 0, item.previewImage.width, item.previewImage.height), new Vector2(0.5f, 0.5f));
            modePreviewImage.sprite = sprite;
        }
    }

    public void SetPanel(UI_SteamWorkshopPanel panel)
    {
        parentPanel = panel;
    }
}
