using System.Collections.Generic;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Shows the rewards of an opened sephirite (or of a level-up) beside the character panel. The
/// player takes one by placing it in the inventory; the sephirite is then used up, and the next
/// waiting level-up opens. A free reroll or a die draws the sephirite's rewards anew.
/// </summary>
public class UI_SephiriteRewardPanel : UIBase
{
    public RectTransform elementZone;
    public UI_SephiriteRewardElement elementPrefab;

    public LocalizedString inventorySlotFullMessage = new LocalizedString("SystemMessage_InventorySlotAlreadyFull");

    [Header("Reroll")]
    public GameObject rerollButton;
    public TextMeshProUGUI rerollButtonText;
    public LocalizedString rerollString = new LocalizedString("UI_SephiritePanel_RerollGuide");

    private readonly List<UI_SephiriteRewardElement> elements = new List<UI_SephiriteRewardElement>();

    private PlayerAvatar player;
    private Sephirite sephirite;
    private LevelController levelController;
    private UI_CharacterStatusPanel characterPanel;

    /// <summary>
    /// Opens with the sephirite's rewards for the player; levelController is set for a level-up.
    /// </summary>
    public void Open(PlayerAvatar player, Sephirite sephirite, LevelController levelController)
    {
        this.player = player;
        this.sephirite = sephirite;
        this.levelController = levelController;

        Open();
        Rebuild();

        // The inventory opens beside the rewards, to place them in.
        characterPanel = UIManager.Instance.GetElement<UI_CharacterStatusPanel>();
        if (characterPanel)
        {
            characterPanel.OnDrop -= HandleDrop;
            characterPanel.OnDrop += HandleDrop;
            if (!characterPanel.IsOpened)
            {
                characterPanel.ControlCombine(this, false);
                characterPanel.Open();
            }
        }
    }

    private void Update()
    {
        // Rewards generated on the server arrive after the panel opened; a reroll replaces them.
        if (sephirite && !ShowsRewards())
            Rebuild();

        UpdateRerollButton();
    }

    private bool ShowsRewards()
    {
        if (sephirite.Rewards.Count != elements.Count)
            return false;

        for (int i = 0; i < elements.Count; i++)
        {
            if (!elements[i] || !elements[i].reward.Equals(sephirite.Rewards[i]))
                return false;
        }

        return true;
    }

    /// <summary>
    /// The reroll button shows the dice left, and takes clicks while a free reroll or a die is left.
    /// </summary>
    private void UpdateRerollButton()
    {
        if (!rerollButton || !player || !sephirite)
            return;

        bool freeReroll = sephirite.freeRerolledCounter < player.GetCustomStatUnsafe("FREEITEMREROLL");
        rerollButton.GetComponent<UI_BratavexButton>().interactable = freeReroll || player.rerollDice > 0;
        rerollButtonText.text = Loc.Convert(rerollString.ToString(), "REROLL", player.rerollDice.ToString());
    }

    /// <summary>
    /// Reroll button: the sephirite draws new rewards, for a free reroll or a die (refused without).
    /// </summary>
    public void Reroll()
    {
        if (sephirite && player && !sephirite.isAcquired)
            sephirite.Reroll(player.gameObject);
    }

    private void Rebuild()
    {
        ClearElements();
        if (!sephirite)
            return;

        foreach (SephiriteRewardMetadata reward in sephirite.Rewards)
        {
            UI_SephiriteRewardElement element = Instantiate(elementPrefab, elementZone);
            element.Initialize(sephirite, reward);
            elements.Add(element);
        }

        if (elements.Count > 0)
        {
            defaultSelectable = elements[0].gameObject;
            if (IsControlEnabled)
                DoControlSelection(defaultSelectable);
        }
    }

    private void ClearElements()
    {
        foreach (UI_SephiriteRewardElement element in elements)
        {
            if (element)
                Destroy(element.gameObject);
        }

        elements.Clear();
    }

    /// <summary>
    /// A reward dragged with the mouse onto a free cell of the player's inventory is taken there
    /// (the potion row, y 100 and up, takes only potions).
    /// </summary>
    private void HandleDrop(UI_NewInventoryIcon icon, PointerEventData eventData)
    {
        UI_NewItemPicker picker = UIManager.Instance.GetElement<UI_NewItemPicker>();
        UI_SephiriteRewardElement held = picker.CurrentSephiriteReward;
        if (!IsOpened || !held || !player || icon.Inventory != player.Inventory)
            return;

        if (player.Inventory.FindItem(icon.X, icon.Y) != null)
            PrintInventorySlotAlreadyFullMsg();
        else if (icon.Y < 100 || ItemDatabase.FindItemById(held.reward.entityID).type == EItemType.Potion)
            AcquireSephiriteRewardByUIElement(held, new ItemPosition(icon.X, icon.Y), false);

        picker.PickSephiriteReward(null);
    }

    /// <summary>
    /// Takes the reward: it is put at the position, unless dressOnIdentify says it was already used
    /// on the spot (a tablet engraved into the inventory). The sephirite is used up. Only a reward
    /// still in the sephirite's list is taken (a reroll replaces them).
    /// </summary>
    public void AcquireSephiriteRewardByUIElement(UI_SephiriteRewardElement element, ItemPosition position, bool dressOnIdentify)
    {
        if (!element || !sephirite || !player || sephirite.isAcquired || !sephirite.Rewards.Contains(element.reward))
            return;

        // The inventory and the sephirite change on the server; the host's UI runs there.
        if (!NetworkServer.active)
        {
            Debug.LogWarning("Sephirite rewards are taken on the server only.");
            return;
        }

        if (!dressOnIdentify)
        {
            player.Inventory.AddItemAtPosition(new ItemMetadata(element.reward.instanceID, element.reward.entityID, 1), position, 0, true);
        }

        Sephirite used = sephirite;
        LevelController level = levelController;
        if (level)
            level.levelUpQueue.Remove(used);
        used.AcquireAndDestroy();

        Close();

        // The next waiting level-up opens at once.
        if (level && level.levelUpQueue.Count > 0)
            level.Open();
    }

    public void PrintInventorySlotAlreadyFullMsg()
    {
        UIManager.Instance.GetElement<UI_SystemMessage>().Open(inventorySlotFullMessage.ToString(), 3f);
    }

    /// <summary>
    /// Closes without taking a reward; the sephirite keeps its rewards and can be opened again.
    /// </summary>
    public void Skip()
    {
        Close();
    }

    public override void OnClosed()
    {
        base.OnClosed();

        if (characterPanel)
            characterPanel.OnDrop -= HandleDrop;

        ClearElements();
        player = null;
        sephirite = null;
        levelController = null;
    }
}
