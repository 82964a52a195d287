/*
 * Server-side handlers let a unit take items out of a safe, either one unit from a single cell or
 * every stack in the grid, and send a refusal reason back to clients. Each handler runs a fixed
 * series of checks against the unit's own Inventory: room in potion storage, connected unique
 * items already held, the enchant cap in unique pair mode, and finally general capacity through
 * CanAddItem. Refusals go through RestoreFailedItem, which receives the shared result tuple by
 * reference, and the later checks look at result.error before acting. On success the item is added
 * to Inventory first and only then removed from the safe with RequestDecreaseItem. A recorded
 * error ends in a RpcAcquireItemFromSafe call that turns the reason into a localized system
 * message.
 */
using UnityEngine;
using System;
using Mirror;
using XNode;
using Febucci.UI;
using FMODUnity;

public partial class UnitAvatar : CombatBehaviour, IRandomID
{
    /// <summary>
    /// Mirror command run on the server; with requiresAuthority false any client may call it on
    /// this avatar, not only its owner. It moves exactly one unit of the item at cell (x, y), and
    /// the result tuple's id and reason are only sent when error becomes true.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CmdAcquireItemFromSafe(Safe safe, sbyte x, sbyte y)
    {
        if (safe == null)
        {
            Debug.LogError("Safe is null");
            return;
        }

        (bool error, int errorItemEntityID, ItemAdditionCheckResult errorResult) result = (false, -1, ItemAdditionCheckResult.TypeMatchFail);

        // FindItem gives null for an empty cell, which ends the call with only a log and no
        // message to clients.
        NewItemOwnInstance newItemOwnInstance = safe.Inventory.FindItem(x, y);
        if (newItemOwnInstance == null)
        {
            Debug.LogError("Item is null");
            return;
        }

        ItemEntity entity = newItemOwnInstance.Entity;
        if (entity == null)
        {
            Debug.LogError("Entity is null");
            return;
        }

        // When this becomes true, the potion skips the Full and LimitQuantity checks further down.
        bool potionStorageCheck = false;

        //물약 창고 체크
        if (!result.error && newItemOwnInstance.Entity.type == EItemType.Potion && Inventory.numberOfPotionStorage > 0)
        {
            // Quantity 1 because only one unit is taken. Success or Success_Stack accepts the
            // potion, LimitQuantity refuses it, and any other result leaves the flag false so the
            // general checks decide.
            ItemAdditionCheckResult potionStorageCheckResult = Inventory.CanAddPotionStorage(entity, 1);
            if (potionStorageCheckResult == ItemAdditionCheckResult.Success || potionStorageCheckResult == ItemAdditionCheckResult.Success_Stack)
            {
                potionStorageCheck = true;
            }
            else if (potionStorageCheckResult == ItemAdditionCheckResult.LimitQuantity)
            {
                // Once this refusal is recorded, the connected unique, pair and capacity checks
                // below all see result.error and do nothing.
                RestoreFailedItem(newItemOwnInstance.Entity, potionStorageCheckResult, ref result);
            }
        }

        //이미 지니고 있던, 연결된 고유 아이템 체크
        if (!result.error && entity.resourcePrefab && entity.resourcePrefab.TryGetComponent<Charm_Basic>(out Charm_Basic charm) && charm && charm.connectedUniqueItems.Count > 0)
        {
            // The pickup is refused if the unit already holds any item listed in the charm's
            // connectedUniqueItems; the safe item's entity is what gets reported.
            foreach (ItemEntity connectedUniqueItem in charm.connectedUniqueItems)
            {
                if (Inventory.HasItem(connectedUniqueItem, out _, out _, out _))
                {
                    RestoreFailedItem(newItemOwnInstance.Entity, ItemAdditionCheckResult.HasConnectedUniqueItem, ref result);
                }
            }
        }

        // CanAddItem is evaluated even when an error is already set, because its result feeds both
        // the single-unique check and the capacity check below.
        ItemAdditionCheckResult defaultAdditionCheckResult = Inventory.CanAddItem(entity, 1);
        bool defaultAdditionCheck = false;
        if (!result.error)
        {
            //고유아이템 짝꿍 모드에서 짝꿍 구슬 있는지 체크
            if (Inventory.uniquePairCount <= 0)
            {
                if (defaultAdditionCheckResult == ItemAdditionCheckResult.HasSameUnique)
                {
                    RestoreFailedItem(newItemOwnInstance.Entity, defaultAdditionCheckResult, ref result);
                }
            }
            else
            {
                // In pair mode, when the unit already holds this entity, the held copy's enchant,
                // read as a string stat from DungeonManager, is compared to its charm's maxLevel.
                // Example: maxLevel 3 with stored enchant "3" refuses with UniquePairLevelOver,
                // while "2" sets defaultAdditionCheck and skips the capacity checks. A maxLevel of
                // 0 or less refuses; an enchant that fails to parse, or a held item without a
                // Charm, sets neither and falls through.
                if (Inventory.HasItem(entity, out sbyte x1, out sbyte y1, out _))
                {
                    NewItemOwnInstance foundItem = Inventory.FindItem(x1, y1);
                    if (foundItem != null && foundItem.Charm != null)
                    {
                        if (foundItem.Charm.maxLevel > 0)
                        {
                            if (int.TryParse(DungeonManager.Instance.GetGlobalItemStatValue(foundItem.InstanceID, StaticStatKeys.Enchant), out int foundEnchantValue))
                            {
                                if (foundEnchantValue >= foundItem.Charm.maxLevel)
                                {
                                    RestoreFailedItem(newItemOwnInstance.Entity, ItemAdditionCheckResult.UniquePairLevelOver, ref result);
                                }
                                else
                                {
                                    defaultAdditionCheck = true;
                                }
                            }
                        }
                        else
                        {
                            RestoreFailedItem(newItemOwnInstance.Entity, ItemAdditionCheckResult.UniquePairLevelOver, ref result);
                        }
                    }
                }
            }
        }

        // Capacity is only checked when neither the pair path nor potion storage accepted the
        // item; CanAddItem results other than Full and LimitQuantity do not block the pickup here.
        if (!result.error && !defaultAdditionCheck && !potionStorageCheck)
        {
            //풀, 1스택 체크
            if (defaultAdditionCheckResult == ItemAdditionCheckResult.Full)
            {
                RestoreFailedItem(newItemOwnInstance.Entity, defaultAdditionCheckResult, ref result);
            }
            if (defaultAdditionCheckResult == ItemAdditionCheckResult.LimitQuantity)
            {
                RestoreFailedItem(newItemOwnInstance.Entity, defaultAdditionCheckResult, ref result);
            }
        }

        // The new entry carries the safe item's InstanceID, and the safe is decreased by one only
        // after the add.
        if (!result.error)
        {
            Inventory.AddItem(new ItemMetadata(newItemOwnInstance.InstanceID, newItemOwnInstance.Entity.id, 1));
            safe.RequestDecreaseItem(x, y, 1);
        }
        else
        {
            // A refusal leaves the safe untouched and sends the recorded entity ID and reason to
            // clients.
            RpcAcquireItemFromSafe(result.errorItemEntityID, result.errorResult);
        }
    }

    /// <summary>
    /// Takes every stack in the safe at its full Quantity. Unlike the single-item handler, a
    /// refused cell is skipped with continue and the scan goes on, so one blocked item does not
    /// stop the rest. Only the first refusal is kept: every refusal site checks result.error first
    /// and skips RestoreFailedItem when one is already recorded.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CmdAcquireAllItemFromSafe(Safe safe)
    {
        if (safe == null)
        {
            Debug.LogError("Safe is null");
            return;
        }

        (bool error, int errorItemEntityID, ItemAdditionCheckResult errorResult) result = (false, -1, ItemAdditionCheckResult.TypeMatchFail);

        GridInventory safeInv = safe.Inventory;

        // The counters are sbyte to match FindItem and RequestDecreaseItem; cells are scanned with
        // x in the outer loop and y in the inner loop.
        for (sbyte x = 0; x < safeInv.Width; x++)
        {
            for (sbyte y = 0; y < safeInv.Height; y++)
            {
                NewItemOwnInstance newItemOwnInstance = safeInv.FindItem(x, y);

                if (newItemOwnInstance != null)
                {
                    ItemEntity entity = newItemOwnInstance.Entity;
                    if (entity == null)
                    {
                        Debug.LogError("Entity is null");
                        continue;
                    }

                    bool potionStorageCheck = false;

                    //물약 창고 체크
                    if (newItemOwnInstance.Entity.type == EItemType.Potion && Inventory.numberOfPotionStorage > 0)
                    {
                        // The whole stack's Quantity must fit in potion storage, not just one
                        // unit.
                        ItemAdditionCheckResult potionStorageCheckResult = Inventory.CanAddPotionStorage(entity, newItemOwnInstance.Quantity);
                        if (potionStorageCheckResult == ItemAdditionCheckResult.Success || potionStorageCheckResult == ItemAdditionCheckResult.Success_Stack)
                        {
                            potionStorageCheck = true;
                        }
                        else if (potionStorageCheckResult == ItemAdditionCheckResult.LimitQuantity)
                        {
                            if(result.error)
                            {
                                continue;
                            }

                            RestoreFailedItem(entity, potionStorageCheckResult, ref result);
                            continue;
                        }
                    }

                    //이미 지니고 있던, 연결된 고유 아이템 체크
                    if (entity.resourcePrefab && entity.resourcePrefab.TryGetComponent<Charm_Basic>(out Charm_Basic charm) && charm && charm.connectedUniqueItems.Count > 0)
                    {
                        bool hasConnectedUniqueItem = false;
                        foreach (ItemEntity connectedUniqueItem in charm.connectedUniqueItems)
                        {
                            if (Inventory.HasItem(connectedUniqueItem, out _, out _, out _))
                            {
                                hasConnectedUniqueItem = true;

                                if (result.error)
                                {
                                    break;
                                }

                                // Here the connected item already held is reported, so the message
                                // names that item rather than the one in the safe.
                                RestoreFailedItem(connectedUniqueItem, ItemAdditionCheckResult.HasConnectedUniqueItem, ref result);
                                break;
                            }
                        }

                        if (hasConnectedUniqueItem)
                        {
                            continue;
                        }
                    }

                    //고유아이템 짝꿍 모드에서 짝꿍 구슬 있는지 체크
                    if (Inventory.uniquePairCount > 0)
                    {
                        if (Inventory.HasItem(entity, out sbyte x1, out sbyte y1, out _))
                        {
                            NewItemOwnInstance foundItem = Inventory.FindItem(x1, y1);
                            if (foundItem != null && foundItem.Charm != null)
                            {
                                if (foundItem.Charm.maxLevel > 0)
                                {
                                    if (int.TryParse(DungeonManager.Instance.GetGlobalItemStatValue(foundItem.InstanceID, StaticStatKeys.Enchant), out int foundEnchantValue))
                                    {
                                        if (foundEnchantValue >= foundItem.Charm.maxLevel)
                                        {
                                            if (!result.error)
                                            {
                                                RestoreFailedItem(entity, ItemAdditionCheckResult.UniquePairLevelOver, ref result);
                                            }
                                            continue;
                                        }
                                    }
                                }
                                else
                                {
                                    if (result.error)
                                    {
                                        continue;
                                    }

                                    RestoreFailedItem(entity, ItemAdditionCheckResult.UniquePairLevelOver, ref result);
                                    continue;
                                }
                            }
                        }
                    }

                    // Checked with the full stack Quantity, matching the amount that will be added
                    // and removed below.
                    ItemAdditionCheckResult defaultAdditionCheckResult = Inventory.CanAddItem(newItemOwnInstance.Entity, newItemOwnInstance.Quantity);

                    // The stack is moved when potion storage accepted it, when CanAddItem returned
                    // Success or Success_Stack, or when it returned HasSameUnique in pair mode.
                    // Otherwise it stays in the safe; only HasSameUnique in single mode, Full and
                    // LimitQuantity record a reason, and any other result is skipped without one.
                    if (potionStorageCheck == false && defaultAdditionCheckResult != ItemAdditionCheckResult.Success && defaultAdditionCheckResult != ItemAdditionCheckResult.Success_Stack && (defaultAdditionCheckResult != ItemAdditionCheckResult.HasSameUnique || Inventory.uniquePairCount <= 0))
                    {
                        //단일구 모드에서 동일 아이템 체크
                        if (Inventory.uniquePairCount <= 0 && defaultAdditionCheckResult == ItemAdditionCheckResult.HasSameUnique)
                        {
                            if(result.error)
                            {
                                continue;
                            }

                            RestoreFailedItem(newItemOwnInstance.Entity, defaultAdditionCheckResult, ref result);
                        }

                        //풀, 1스택 체크
                        else if (defaultAdditionCheckResult == ItemAdditionCheckResult.Full)
                        {
                            if(result.error)
                            {
                                continue;
                            }

                            RestoreFailedItem(newItemOwnInstance.Entity, defaultAdditionCheckResult, ref result);
                        }
                        else if (defaultAdditionCheckResult == ItemAdditionCheckResult.LimitQuantity && !result.error)
                        {
                            RestoreFailedItem(newItemOwnInstance.Entity, defaultAdditionCheckResult, ref result);
                        }
                    }
                    else
                    {
						Inventory.AddItem(new ItemMetadata(newItemOwnInstance.InstanceID, newItemOwnInstance.EntityID, newItemOwnInstance.Quantity));
                        safe.RequestDecreaseItem(x, y, newItemOwnInstance.Quantity);
                    }
                }
            }
        }

        // One RPC goes out after the whole scan, carrying only the first refusal; stacks already
        // moved stay moved.
        if (result.error)
        {
            RpcAcquireItemFromSafe(result.errorItemEntityID, result.errorResult);
        }
    }

    /// <summary>
    /// Runs on every client observing this avatar, not only the one that sent the command, so each
    /// of them shows the message.
    /// </summary>
    [ClientRpc]
    private void RpcAcquireItemFromSafe(int errorItemEntityID, ItemAdditionCheckResult errorResult)
    {
        // Each client looks the entity ID up again to get the display name; an unknown ID only
        // logs and shows nothing.
        ItemEntity item = ItemDatabase.FindItemById(errorItemEntityID);
        if (item == null)
        {
            Debug.LogError($"Item is null : {errorItemEntityID}");
            return;
        }

        //아이템을 획득하지 못한 이유를 메시지로 표시
        LocalizationKeyValuePairEntity.Pair objectNamePair = null;
        // Each refusal reason maps to one system message key; any other reason, including the
        // tuple's starting TypeMatchFail, leaves objectNamePair null so nothing is shown.
        if (errorResult == ItemAdditionCheckResult.LimitQuantity)
        {
            objectNamePair = SwitchDatabase.GetDestinyPair(SwitchKeys.SystemMessage_ItemLimitQuantity);
        }
        else if (errorResult == ItemAdditionCheckResult.HasSameUnique)
        {
            objectNamePair = SwitchDatabase.GetDestinyPair(SwitchKeys.SystemMessage_UniqueEffectOverlapped);
        }
        else if (errorResult == ItemAdditionCheckResult.Full)
        {
            objectNamePair = SwitchDatabase.GetDestinyPair(SwitchKeys.SystemMessage_InventoryIsFull);
        }
        else if(errorResult == ItemAdditionCheckResult.UniquePairLevelOver)
        {
            objectNamePair = SwitchDatabase.GetDestinyPair(SwitchKeys.SystemMessage_UniquePairLevelOver);
        }
        else if (errorResult == ItemAdditionCheckResult.HasConnectedUniqueItem)
        {
            objectNamePair = SwitchDatabase.GetDestinyPair(SwitchKeys.SystemMessage_HasConnectedUniqueItem);
        }

        if (objectNamePair != null)
        {
            // Loc.Convert puts the item's name into the ITEMNAME placeholder of the message text,
            // and the message closes itself after 2 seconds.
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(Loc.Convert(objectNamePair.value.ToString(), LocalizationKeyDatabase.ITEMNAME, item.Name), autoCloseDelay: 2f, false);
        }
    }
}
