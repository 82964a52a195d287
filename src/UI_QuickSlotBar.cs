/*
 * Horizontal bar of quick-slot item icons tied to the player's ItemController. Connect subscribes
 * to the controller's selection event and its synced quick-slot list, and builds the icons.
 * Disconnect unsubscribes and empties the bar. A manual selection shows the bar, scrolls the
 * circular scroll rect to the matching icon, and restarts a 2.5-second timer that hides the bar
 * again.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.UI;

public partial class UI_QuickSlotBar : MonoBehaviour, IUIPlayerSettable
{
    public Transform iconsZone;
    public UI_QuickSlotElement prefab;

    public List<UI_QuickSlotElement> icons = new List<UI_QuickSlotElement>();

    private ItemController itemController;
    private UnitAvatar unitAvatar;
    private UI_CircularScrollRect scrollRect;

    public Timer disableTimer = new Timer(2.5f);    

    private void Awake()
    {
        scrollRect = GetComponent<UI_CircularScrollRect>();
    }

    private void Update()
    {
        // Update only runs while the bar is active, so the countdown starts from each manual show
        // and stops once the bar hides itself.
        if (disableTimer.Update(Time.deltaTime))
        {
            gameObject.SetActive(false);
        }
    }

    public void Connect(GameObject playerObject)
    {
        unitAvatar = playerObject.GetComponent<UnitAvatar>();
        itemController = playerObject.GetComponent<ItemController>();
        itemController.OnQuickSlotSelectedClientside += ShowBar;
        itemController.quickSlotTable.Callback += Rebuild;
        // Rebuild is called once per slot, and each call rebuilds the whole bar; this only runs
        // when the table is not empty.
        foreach (var slot in itemController.quickSlotTable)
        {
            Rebuild(0, 0, new ItemController.QuickSlot(), slot);
        }
    }

    public void Disconnect()
    {
        unitAvatar = null;
        itemController.quickSlotTable.Callback -= Rebuild;
        itemController.OnQuickSlotSelectedClientside -= ShowBar;
        // itemController is cleared before the final Rebuild, so that call only destroys the icons
        // and creates none.
        itemController = null;
        Rebuild(SyncList<ItemController.QuickSlot>.Operation.OP_CLEAR, 0, new ItemController.QuickSlot(), new ItemController.QuickSlot());
    }

    /// <summary>
    /// Callback of quickSlotTable: the elements are made again from the table, in its order; with no
    /// controller the bar is left empty.
    /// </summary>
    private void Rebuild(SyncList<ItemController.QuickSlot>.Operation op, int index, ItemController.QuickSlot oldSlot, ItemController.QuickSlot newSlot)
    {
        foreach (var icon in icons)
        {
            Destroy(icon.gameObject);
        }
        icons.Clear();

        if (itemController == null)
        {
            return;
        }

        foreach (var slot in itemController.quickSlotTable)
        {
            var icon = Instantiate(prefab, iconsZone);
            icon.Initialize(slot);
            icons.Add(icon);
        }
    }

    private void ShowBar(ItemController.QuickSlot slot, bool manually)
    {
        // An idx of -1 means nothing is selected, and the bar hides at once.
        if (slot.idx == -1)
        {
            gameObject.SetActive(false);
        }
        else
        {
            // Selections not made manually leave the bar and its timer as they are.
            if (manually)
            {
                disableTimer.SetTimer(0.0f);

                gameObject.SetActive(true);
                int displayIdx = -1;
                for(int i = 0; i < icons.Count; i++)
                {
                    // Matches by item index rather than table position. With no match, targetIdx
                    // is set to -1.
                    if (icons[i].itemIdx == slot.idx)
                    {
                        displayIdx = i;
                        break;
                    }
                }
                scrollRect.targetIdx = displayIdx;
            }
        }
    }
}
