/*
 * Builds the list of miracle choice cards and drives the reroll button. Connect must run before
 * OnOpened and SetController. It caches the player avatar that OnOpened reads and the button
 * component that UpdateRerollText uses, and it subscribes to reroll count changes until
 * Disconnect. RequestReroll forwards to the selector given in SetController.
 */
using Febucci.UI;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_MiraclePanel : UIBase, IUIPlayerSettable
{
    [Header("UI Element")]
    public UI_MiracleElement prefab;
    public RectTransform iconZone;

    [Header("Miracle Obj")]
    MiracleController miracleController;
    MiracleSelector2 miracleSelector;
    List<UI_MiracleElement> icons = new List<UI_MiracleElement>();

    public RectTransform miracleTutorialImagePrefab;
    public RectTransform miracleTutorialTextPrefab;
    [Header("Miracle Tutorial")]
    public LocalizedString miracleTutorialTitle = new LocalizedString();

    [Header("Miracle Reroll")]
    public GameObject rerollButton;
    UI_BratavexButton button;
    public TextMeshProUGUI rerollButtonText;
    public LocalizedString rerollString = new("UI_SephiritePanel_RerollGuide");

    PlayerAvatar playerAvatar;
    public void Connect(GameObject playerObject)
    {
        playerAvatar = playerObject.GetComponent<PlayerAvatar>();
        playerAvatar.OnRerollDiceValueChangedClientside += UpdateRerollText;

        button = rerollButton.GetComponent<UI_BratavexButton>();
    }
    public void Disconnect()
    {
        playerAvatar.OnRerollDiceValueChangedClientside -= UpdateRerollText;
        playerAvatar = null;
    }

    public override void OnOpened()
    {
        base.OnOpened();

        UpdateRerollText(playerAvatar.rerollDice);
    }
    /// <summary>
    /// Each call destroys the previous cards and clears the list, so cards do not pile up across
    /// openings. It then creates one card per metadata entry.
    /// </summary>
    public void SetController(MiracleController miracleController, MiracleMetadata[] miracles, MiracleSelector2 miracleSelector)
    {
        foreach(UI_MiracleElement icon in icons)
        {
            Destroy(icon.gameObject);
        }
        icons.Clear();

        this.miracleController = miracleController;
        this.miracleSelector = miracleSelector;

        if(miracles != null)
        {
            foreach (MiracleMetadata miracle in miracles)
            {
                UI_MiracleElement element = Instantiate(prefab, iconZone);
                element.SetMiracle(miracleSelector, miracleController, miracle, miracle.instanceID);

                icons.Add(element);
            }
        }

        // The first card's button becomes the default selection and is selected at once. With no
        // miracles, the earlier default is kept.
        if (icons.Count > 0)
        {
            defaultSelectable = icons[0].button.gameObject;
            DoControlSelection(defaultSelectable);
        }

        // The avatar is cast with 'as', so a non-player avatar would give null here. The reroll
        // button shows if dice are held or can be held.
        var player = miracleController.UnitAvatar as PlayerAvatar;
        rerollButton.SetActive(player.maxRerollDice > 0 || player.rerollDice > 0);
    }

    /// <summary>
    /// The button is interactable only with at least one die, and the REROLL placeholder gets the
    /// count. For example, 0 gives a disabled button reading 0.
    /// </summary>
    void UpdateRerollText(int obj)
    {
        if(obj > 0)
        {
            button.interactable = true;
        }
        else
        {
            button.interactable = false;
        }

        rerollButtonText.text = Loc.Convert(rerollString.ToString(), "REROLL", obj.ToString());
    }

    public void RequestReroll()
    {
        miracleSelector.RequestReroll(miracleController);
    }
}
