/*
 * Shows the selected quick slot's item icon and quantity for a connected player, and opens potion
 * tutorial boxes. Connect subscribes to quick-slot selection, inventory updates and damage events
 * and seeds the icon; Disconnect unsubscribes and drops the references. SetQuickSlotIcon stores
 * currentItemEntity, which OpenUsePositionTutorial reads to pick between the two boxes. The damage
 * and inventory handlers open the use tutorial at 30% HP or less when a heal potion is held.
 * Inventory updates also open the general potion tutorial.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_CurrentQuickSlotHUD : UIBase, IUIPlayerSettable
{
    public Image iconImage;
    public TextMeshProUGUI quantityText;

    private ItemController itemController;
    private PlayerAvatar playerAvatar;

    public UI_QuickSlotTutorialBox tutorialBox;

    public UI_QuickSlotTutorialBox tutorialBox_UsePostion;

    /// <summary>
    /// Null when the slot is empty or the HUD is disconnected, which makes OpenUsePositionTutorial
    /// open the general box.
    /// </summary>
    private ItemEntity currentItemEntity;


    public void Connect(GameObject playerObject)
    {
        itemController = playerObject.GetComponent<ItemController>();
        itemController.OnQuickSlotSelectedClientside += SetQuickSlotIcon;
        playerAvatar = playerObject.GetComponent<PlayerAvatar>();
        playerAvatar.Inventory.OnItemUpdatedForClient += CheckPotionHistory;

        playerAvatar.OnDamagedClientside += OnDamaged;
        // Clamps the selected index into range, e.g. index 5 with 3 slots shows slot 2; an empty
        // table clears the icon instead.
        if (itemController.quickSlotTable.Count > 0)
            SetQuickSlotIcon(itemController.quickSlotTable[Mathf.Clamp(itemController.SelectedQuickSlotIdx, 0, itemController.quickSlotTable.Count - 1)], false);
        else ClearQuickSlotIcon();
    }

    public void Disconnect()
    {
        itemController.OnQuickSlotSelectedClientside -= SetQuickSlotIcon;
        itemController = null;
        playerAvatar.Inventory.OnItemUpdatedForClient -= CheckPotionHistory;
        playerAvatar.OnDamagedClientside -= OnDamaged;
        playerAvatar = null;
        currentItemEntity = null;
    }

    /// <summary>
    /// A dead player gets both boxes closed; otherwise the check for a heal potion stops doing
    /// PotionEffect lookups once one is found.
    /// </summary>
    private void OnDamaged(DamageData data) {
        if (playerAvatar.HpRatio <= 0.3f) {
            if (playerAvatar.IsDead) {
                tutorialBox.Close();
                tutorialBox_UsePostion.Close();
            }
            else {
                int count = 0;
                foreach (var item in playerAvatar.Inventory.inventoryMatrix.Values) {
                    if (item != null) {
                        var itemEntity = ItemDatabase.FindItemById(item.EntityID);
                        if (itemEntity.type == EItemType.Potion 
                            && count < 1 && itemEntity.resourcePrefab.GetComponent<PotionEffect>().IsHealEffectPotion) count++; 
                    }
                }
                if (count >= 1) OpenUsePositionTutorial();
            }
        }
    }

    private void SetQuickSlotIcon(ItemController.QuickSlot slot, bool manually)
    {
        // An index of -1 marks an empty slot.
        if (slot.idx == -1)
        {
            ClearQuickSlotIcon();
            tutorialBox_UsePostion.Close();
            return;
        }
        itemController.Avatar.Inventory.IdxToPos(slot.idx);
        var item = ItemDatabase.FindItemById(slot.entityId);
        currentItemEntity = item;
        // At low HP with a heal potion selected, the use tutorial replaces the general box.
        if (playerAvatar.HpRatio <= 0.3f && item.resourcePrefab.GetComponent<PotionEffect>().IsHealEffectPotion) {
            tutorialBox_UsePostion.Open();
            if (tutorialBox.gameObject.activeSelf) tutorialBox.Close();
        }
        
        iconImage.gameObject.SetActive(true);
        iconImage.sprite = item.Icon;
        quantityText.gameObject.SetActive(true);
        quantityText.text = slot.quantity.ToString();
    }

    private void ClearQuickSlotIcon()
    {
        currentItemEntity = null;
        iconImage.gameObject.SetActive(false);
        iconImage.sprite = null;
        quantityText.gameObject.SetActive(false);
        quantityText.text = "";
    }

    /// <summary>
    /// count holds every potion and drives the general tutorial; healCount stops at one and drives
    /// the low-HP use tutorial.
    /// </summary>
    private void CheckPotionHistory(NewItemOwnInstance item, ItemPosition pos) {
        int count = 0;
        int healCount = 0;
        foreach (var potion in playerAvatar.Inventory.inventoryMatrix.Values) {
            if (potion != null) {
            var itemEntity = ItemDatabase.FindItemById(potion.EntityID);
            if (itemEntity.type == EItemType.Potion) {
                count++;
                if (healCount < 1 && itemEntity.resourcePrefab.GetComponent<PotionEffect>().IsHealEffectPotion) healCount++;
            }
            }
        }

        if (playerAvatar.HpRatio <= 0.3f && healCount >= 1) OpenUsePositionTutorial();

        // The general tutorial is skipped once the saved counter passes 2 or this run already
        // showed it, so counters 0, 1 and 2 pass and it shows in at most three runs.
        int potionSawCount = SaveManager.Current.GetInt("PotionTutorialSawCount", 0);

        if (potionSawCount > 2) return;

        if (SaveManager.CurrentRun.GetBool("PotionTutorialSaw", false)) return;

        // Two potions trigger it, and both flags are set at once so later updates in the run skip
        // it.
        if (count >= 2){
            tutorialBox.Open();

            SaveManager.CurrentRun.SetBool("PotionTutorialSaw", true);
            SaveManager.Current.SetInt("PotionTutorialSawCount", potionSawCount + 1);
        }
    }

    /// <summary>
    /// Each branch closes the other box, so only one of them stays open.
    /// </summary>
    public void OpenUsePositionTutorial() {
        bool isHealEffectPotion = false;
        if (currentItemEntity != null && currentItemEntity.resourcePrefab.GetComponent<PotionEffect>().IsHealEffectPotion) isHealEffectPotion = true;
        if (!isHealEffectPotion) {
            tutorialBox.Open(1);
            tutorialBox_UsePostion.Close();
        }
        else {
            tutorialBox_UsePostion.Open();
            tutorialBox.Close();
        }
        
    }
}
