using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Shows the rewards of an opened sephirite (or of a level-up) beside the character panel. The
/// player takes one by placing it in the inventory; the sephirite is then used up, and the next
/// waiting level-up opens.
/// </summary>
public class UI_SephiriteRewardPanel : UIBase
{
    public RectTransform elementZone;
    public UI_SephiriteRewardElement elementPrefab;

    public LocalizedString inventorySlotFullMessage = new LocalizedString("SystemMessage_InventorySlotAlreadyFull");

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
        // Rewards generated on the server arrive after the panel opened.
        if (sephirite && sephirite.Rewards.Count != elements.Count)
            Rebuild();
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
    /// on the spot (a tablet engraved into the inventory). The sephirite is used up.
    /// </summary>
    public void AcquireSephiriteRewardByUIElement(UI_SephiriteRewardElement element, ItemPosition position, bool dressOnIdentify)
    {
        if (!element || !sephirite || !player || sephirite.isAcquired)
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
