/*
 * Runs an avatar's quick-slot item use over Mirror networking. Each input method runs its Local*
 * logic directly on the host, or forwards it through a Command from a client, so every state
 * change happens on the server. The server rebuilds the synced quick-slot table from the inventory
 * whenever the inventory reports an update. When a slot is used, it spawns a networked
 * wielded-item object. For potions, a timed state machine in Update slows movement while drinking.
 * Animation-event methods then consume the item, and client RPCs refresh the held sprite, the
 * animator flag and listeners of slot selection.
 */
using Cysharp.Threading.Tasks;
using System;
using UnityEngine;
using Mirror;
using UnityEngine.Events;
using FMODUnity;

public class ItemController : NetworkBehaviour, IAvatarStuckModule
{
    /// <summary>
    /// One entry of the synced table: idx is an inventory index that Inventory.IdxToPos turns back
    /// into a storage position, and entityId and quantity are copies taken when the table was
    /// built.
    /// </summary>
    public struct QuickSlot
    {
        public int idx;
        public int order;
        public int entityId;
        public int quantity;



        /// <summary>
        /// Sent to clients instead of a real slot whenever nothing is selected, so listeners
        /// receive -1 ids and zero quantity.
        /// </summary>
        public static readonly QuickSlot Disabled = new QuickSlot
        {
            idx = -1,
            order = -1,
            entityId = -1,
            quantity = 0
        };
    }

    // quick slot table을 만들어서 퀵슬롯 키 입력 => 모델의 아이템 인덱스 값 전달
    public readonly SyncList<QuickSlot> quickSlotTable = new SyncList<QuickSlot>();
    /// <summary>
    /// Index into quickSlotTable, or -1 for no selection; server code writes it, and each table
    /// rebuild pulls it back into range.
    /// </summary>
    [SyncVar]
    public int SelectedQuickSlotIdx = -1;

    [Header("Quick Slot")]
    public StudioEventEmitter selectQuickSlotEvent;

    [Header("Aim")]
    public bool changeControllerDirection = false;
    public Vector2 AimedPosition { get; private set; }

    [Header("Potion")]
    float potionDrinkingSlow = 0.4f;
    /// <summary>
    /// Window after a potion use starts in which releasing the key aborts it; the drink timer's
    /// length is overwritten per potion before state 1 uses it.
    /// </summary>
    Timer potionCancelTimer = new Timer(0.33f);
    Timer potionDrinkTimer = new Timer(0.5f);
    bool potionCancelRequest = false;
    /// <summary>
    /// -1 idle, 0 cancel window, 1 drinking with movement slowed, 2 finishing on the next server
    /// Update; the slow is added only on entering 1 and removed on leaving it, which CancelAction
    /// relies on.
    /// </summary>
    int potionDrinkState = -1;

    [Header("Shoulder")]
    public WeaponShoulder shoulder = null;
    public Transform itemContainer;
    public SpriteRenderer itemRenderer;


    [Header("Animation")]
    public Transform swingFxPoint;
    public Animator animator;
    public int throwingItemDamagePercent = 100;
    /// <summary>
    /// While either flag is set IsAttacking is true, which blocks new item use and makes CanSelect
    /// false.
    /// </summary>
    public NestedBoolean isActionAnimationRunning = NestedBoolean.Default;
    public NestedBoolean isThrowAnimationRunning = NestedBoolean.Default;
    bool isAnimationBinding = false;

    public Vector3 CenterPosition
    {
        get
        {
            // Offsets only vertically by the shoulder's height; the shoulder's x is not used.
            return transform.position + new Vector3(0f, shoulder.Position.y);
        }
    }



    [SyncVar]
    public WieldingItem currentWieldingItem;


    public bool IsAttacking => isActionAnimationRunning.IsTrue() || isThrowAnimationRunning.IsTrue();

    public bool CanSelect => !IsAttacking && Avatar.CanMove;

    public UnitAvatar Avatar { get; private set; }



    public override void OnStartServer()
    {
        base.OnStartServer();

        // Every inventory change on the server rebuilds the quick-slot table; OnStopServer removes
        // this handler again.
        Avatar.Inventory.OnItemUpdatedForServer += BuildQuickSlotOnServer;
    }

    public override void OnStopServer()
    {
        base.OnStopServer();

        Avatar.Inventory.OnItemUpdatedForServer -= BuildQuickSlotOnServer;
    }

    private void Awake()
    {
        // Cached here because OnStartServer and every input path dereference Avatar.
        Avatar = GetComponent<UnitAvatar>();
    }

    /// <summary>
    /// ServerCallback makes Update do nothing on pure clients, so the potion state machine and its
    /// move-speed changes run only on the server.
    /// </summary>
    [ServerCallback]
    void Update()
    {
        switch (potionDrinkState)
        {
            case 0:
                // State 0: when the cancel window ends, abort if the key was released during it,
                // otherwise begin drinking.
                if (potionCancelTimer.Update(Time.deltaTime))
                {
                    if (potionCancelRequest)
                    {
                        // Abort path leaves move speed alone because the slow is never applied in
                        // state 0.
                        RpcWieldItem(-1);
                        RpcDrinkPotionAnimation(false);
                        EndActionAnimation();
                        potionDrinkState = -1;

                        if (currentWieldingItem)
                        {
                            NetworkServer.Destroy(currentWieldingItem.gameObject);
                            currentWieldingItem = null;
                        }
                    }
                    else
                    {
                        // Example: a multiplier of 1.0 becomes 0.6 here and returns to 1.0 when
                        // state 1 ends or CancelAction runs during it.
                        Avatar.NetworkmoveSpeedMultiplier -= potionDrinkingSlow;

                        potionDrinkState = 1;

                        WieldingPotion potion = currentWieldingItem as WieldingPotion;
                        if (potion)
                        {
                            potion.StartDrink();
                            // Drink duration comes from the potion component; a wielded object
                            // that is not a potion falls back to one second.
                            potionDrinkTimer.time = potion.potionDrinkingTime;
                        }
                        else
                        {
                            potionDrinkTimer.time = 1f;
                        }
                    }
                }
                break;
            case 1:
                if (potionDrinkTimer.Update(Time.deltaTime))
                {
                    WieldingPotion potion = currentWieldingItem as WieldingPotion;
                    if (potion)
                        potion.StopDrink();

                    // Called directly when the timer ends, so the potion is applied and one is
                    // removed from the inventory at this point.
                    DrinkPotionAnimation();
                    potionDrinkState = 2;

                    Avatar.NetworkmoveSpeedMultiplier += potionDrinkingSlow;
                }
                break;
            case 2:
                // State 2 lasts one frame: it stops the drinking animation and, through
                // EndActionAnimation, destroys the wielded object and clears IsAttacking.
                RpcDrinkPotionAnimation(false);
                EndActionAnimation();
                potionDrinkState = -1;
                break;
        }
    }

    public void CancelAction()
    {
        if (isActionAnimationRunning.IsTrue())
        {
            isActionAnimationRunning.SetValue(false);
        }
        if (isThrowAnimationRunning.IsTrue())
        {
            isThrowAnimationRunning.SetValue(false);
        }
        if (isAnimationBinding)
        {
            animator.SetTrigger(AnimHashContainer.Instance.StuckHash);
            animator.ResetTrigger(AnimHashContainer.Instance.ThrowHash);
            animator.ResetTrigger(AnimHashContainer.Instance.UseScrollHash);
            animator.SetBool("IsPotionDrinking", false);
        }
        RpcWieldItem(-1);
        RpcDrinkPotionAnimation(false);
        // Only state 1 has the slow applied; restoring it in state 0 or 2 would leave the
        // multiplier 0.4 too high.
        if(potionDrinkState == 1)
        {
            Avatar.NetworkmoveSpeedMultiplier += potionDrinkingSlow;
            WieldingPotion potion = currentWieldingItem as WieldingPotion;
            if (potion)
                potion.StopDrink();
        }

        potionDrinkState = -1;
        potionCancelRequest = false;
        if (currentWieldingItem)
        {
            NetworkServer.Destroy(currentWieldingItem.gameObject);
            currentWieldingItem = null;
        }
    }

    /// <summary>
    /// Input from a dead avatar is dropped here, before any Command is sent.
    /// </summary>
    public void UseItemKeyDown()
    {
        if (Avatar.IsDead)
            return;


        if (isServer)
        {
            LocalUseItemKeyDown();
        }
        else
        {
            CmdUseItemKeyDown();
        }
    }

    [Command]
    private void CmdUseItemKeyDown()
    {
        LocalUseItemKeyDown();
    }

    [Server]
    void LocalUseItemKeyDown()
    {
        // A second use is refused while a drink or throw is running, and nothing happens without a
        // selected slot.
        if (SelectedQuickSlotIdx == -1) { return; }
        if (IsAttacking) return;

        // The slot only stores an index, so the item is looked up again in the live inventory.
        ItemPosition itemPos = Avatar.Inventory.IdxToPos(quickSlotTable[SelectedQuickSlotIdx].idx);
        NewItemOwnInstance item = Avatar.Inventory.FindItem(itemPos);

        if (item == null)
            return;

        if(item.Entity.type == EItemType.Potion)
        {
            // A potion whose prefab carries a PotionEffect can refuse to be drunk; the effect
            // shows its own notice and nothing is spawned.
            if (item.Entity.resourcePrefab && item.Entity.resourcePrefab.TryGetComponent(out PotionEffect potion))
            {
                if (!potion.CanDrink())
                {
                    potion.NoticeCantDrink();
                    return;
                }
            }
        }
        // Parented under itemContainer with zeroed local position and rotation, then spawned for
        // clients; the SyncVar keeps the reference so later steps can consume and destroy it.
        GameObject newWieldingItem = Instantiate(item.Entity.resourcePrefab, itemContainer.transform);
        newWieldingItem.transform.localPosition = Vector3.zero;
        newWieldingItem.transform.localEulerAngles = Vector3.zero;

        NetworkServer.Spawn(newWieldingItem);

        currentWieldingItem = newWieldingItem.GetComponent<WieldingItem>();
        currentWieldingItem.NetworkController = this;
        currentWieldingItem.entityID = item.EntityID;
        RpcWieldItem(item.EntityID);


        // Only potions enter the timed state machine; other item types stay wielded for their
        // animation events to consume.
        if(item.Entity.type == EItemType.Potion)
        {
            BeginActionAnimation();
            RpcDrinkPotionAnimation(true);
            potionCancelRequest = false;
            potionDrinkState = 0;
        }
    }

    public void UseItemKeyUp()
    {
        if (isServer)
        {
            LocalUseItemKeyUp();
        }
        else
        {
            CmdUseItemKeyUp();
        }

    }

    [Command]
    private void CmdUseItemKeyUp()
    {
        LocalUseItemKeyUp();
    }

    [Server]
    void LocalUseItemKeyUp()
    {
        if (SelectedQuickSlotIdx == -1) { return; }

        // Releasing the key matters only during the cancel window; once drinking has begun it no
        // longer stops it.
        if (potionDrinkState == 0)
        {
            potionCancelRequest = true;
        }
    }

    [ClientRpc]
    void RpcWieldItem(int itemID)
    {
        Sprite icon = null;

        var item = ItemDatabase.FindItemById(itemID);

        if (item && item.resourcePrefab)
        {
            WieldingItem prefab = item.resourcePrefab.GetComponent<WieldingItem>();
            if (prefab)
            {
                icon = prefab.visual;
            }
        }

        itemRenderer.sprite = icon;
    }


    [ClientRpc]
    void RpcDrinkPotionAnimation(bool animValue)
    {
        animator.SetBool("IsPotionDrinking", animValue);
    }


    public void SelectNextQuickSlot(int axis)
    {
        if (isServer)
        {
            LocalSelectNextQuickSlot(axis);
        }
        else
        {
            CmdSelectNextQuickSlot(axis);
        }

    }
    [Command]
    private void CmdSelectNextQuickSlot(int axis)
    {
        LocalSelectNextQuickSlot(axis);
    }

    [Server]
    void LocalSelectNextQuickSlot(int axis)
    {
        // With zero slots the selection becomes -1, and with one slot it is pinned to 0 regardless
        // of axis.
        if (quickSlotTable.Count == 0)
        {
            SelectedQuickSlotIdx = -1;
        }
        else if (quickSlotTable.Count == 1)
        {
            SelectedQuickSlotIdx = 0;
        }
        else
        {
            // Example with 3 slots: index 2 plus axis 1 gives 3 and wraps to 0; index 0 plus -1
            // gives -1 and wraps to 2.
            SelectedQuickSlotIdx += axis;
            if (SelectedQuickSlotIdx < 0)
            {
                SelectedQuickSlotIdx = quickSlotTable.Count - 1;
            }
            else if (SelectedQuickSlotIdx >= quickSlotTable.Count)
            {
                SelectedQuickSlotIdx = 0;
            }
        }

        if (SelectedQuickSlotIdx != -1)
        {
            // The change is flagged as manual, and the selection sound is requested only when
            // there is more than one slot to switch between.
            RpcSelectQuickSlot(quickSlotTable[SelectedQuickSlotIdx], true, quickSlotTable.Count > 1);
        }
        else
        {
            RpcSelectQuickSlot(QuickSlot.Disabled, false, false);
        }
    }

    /// <summary>
    /// Raised on every client; the bool is true for player-driven selection and false after a table
    /// rebuild.
    /// </summary>
    public event Action<QuickSlot, bool> OnQuickSlotSelectedClientside;

    [ClientRpc]
    void RpcSelectQuickSlot(QuickSlot slot, bool manual, bool sound)
    {
        OnQuickSlotSelectedClientside?.Invoke(slot, manual);

        // Only the owning client hears the selection sound.
        if (sound && isOwned && selectQuickSlotEvent)
        {
            selectQuickSlotEvent.Play();
        }
    }

    [Server]
    void BuildQuickSlotOnServer()
    {
        quickSlotTable.Clear();

        // 먹는 아이템 순회
        for (int i = 0; i < Avatar.Inventory.numberOfPotionStorage; i++)
        {
            NewItemOwnInstance item = Avatar.Inventory.FindItem(new ItemPosition(i, (int)EStorageType.Eat));
            if (item != null && ItemDatabase.IsAvailableInQuickSlot(item.Entity.type))
            {
                // Eat-storage entries store the index from PosToIdx, so every entry can be
                // resolved the same way with IdxToPos.
                quickSlotTable.Add(new QuickSlot
                {
                    idx = Avatar.Inventory.PosToIdx(new ItemPosition(i, (int)EStorageType.Eat)),
                    entityId = item.Entity.id,
                    quantity = item.Quantity,
                });
            }
        }


        // 장착 아이템 순회
        for (int i = 0; i < Avatar.Inventory.CurrentInventoryStorage; i++)
        {
            ItemPosition pos = Avatar.Inventory.IdxToPos(i);
            NewItemOwnInstance item = Avatar.Inventory.FindItem(pos);
            if (item != null && ItemDatabase.IsAvailableInQuickSlot(item.Entity.type))
            {
                // The main inventory loop already walks by index, so i is stored directly.
                quickSlotTable.Add(new QuickSlot
                {
                    idx = i,
                    entityId = item.Entity.id,
                    quantity = item.Quantity,
                });
            }
        }

        // Keeps the selection valid: it picks the first slot if none was selected and clamps to
        // the last if the table shrank. For example, index 4 with a table rebuilt to 3 entries
        // becomes 2.
        if (quickSlotTable.Count > 0)
        {
            if (SelectedQuickSlotIdx == -1)
            {
                SelectedQuickSlotIdx = 0;
            }
            else if (SelectedQuickSlotIdx >= quickSlotTable.Count)
            {
                SelectedQuickSlotIdx = quickSlotTable.Count - 1;
            }
        }
        else if (SelectedQuickSlotIdx != -1)
        {
            SelectedQuickSlotIdx = -1;
        }

        if (SelectedQuickSlotIdx != -1)
        {
            // Clients are told with manual false and no sound, since the change came from the
            // inventory.
            RpcSelectQuickSlot(quickSlotTable[SelectedQuickSlotIdx], false, false);
        }
        else
        {
            RpcSelectQuickSlot(QuickSlot.Disabled, false, false);
        }
    }

    public void BeginThrowAnimation()
    {
        isThrowAnimationRunning.SetValue(true);
    }

    public void EndThrowAnimation()
    {
        isThrowAnimationRunning.SetValue(false);
    }

    // AnimationEvent from Throw
    public void ThrowAnimation()
    {
        Debug.Log("던지기");
        // The item is resolved from the slot selected when the event fires, then one is removed
        // from the inventory.
        ItemPosition itemPos = Avatar.Inventory.IdxToPos(quickSlotTable[SelectedQuickSlotIdx].idx);
        Avatar.Inventory.DecreaseItemQuantity(itemPos.x, itemPos.y, 1);
    }

    public void BeginActionAnimation()
    {
        isActionAnimationRunning.SetValue(true);
    }

    public void EndActionAnimation()
    {
        // Besides clearing the flag, destroys the networked wielded object; the potion state
        // machine ends through this call.
        isActionAnimationRunning.SetValue(false);
        if (currentWieldingItem)
        {
            NetworkServer.Destroy(currentWieldingItem.gameObject);
            currentWieldingItem = null;
        }
    }

    // AnimationEvent from DrinkPotion
    public void DrinkPotionAnimation()
    {
        // With no selection nothing is consumed and only the held sprite is cleared.
        if (SelectedQuickSlotIdx == -1)
        {
            RpcWieldItem(-1);
            return;
        }

        Debug.Log("마시기");
        WieldingPotion potionPrefab = currentWieldingItem as WieldingPotion;

        if (potionPrefab)
        {
            ItemPosition itemPos = Avatar.Inventory.IdxToPos(quickSlotTable[SelectedQuickSlotIdx].idx);
            NewItemOwnInstance item = Avatar.Inventory.FindItem(itemPos);
            if (item != null)
            {
                // The slot must still hold the same entity as the wielded object; if the selection
                // moved to another item meanwhile, nothing is consumed and an error is logged.
                if(item.EntityID == currentWieldingItem.entityID)
                {
                    potionPrefab.Drink(out bool used, item.InstanceID);
                    // Quantity drops by one only when the potion reports that it was actually
                    // used.
                    if (used)
                    {
                        Avatar.Inventory.DecreaseItemQuantity(itemPos.x, itemPos.y, 1);
                    }
                }
                else
                {
                    Debug.LogError("포션 마시기 취소 : 퀵슬롯이 변경됨");
                }
            }
        }
        RpcWieldItem(-1);
    }

    public void UseScrollAnimation()
    {
        Debug.Log("스크롤 사용하기");
        // Applies the wielded scroll at AimedPosition and consumes one, under the same same-entity
        // check as potions.
        WieldingScroll scrollPrefab = currentWieldingItem as WieldingScroll;
        if (scrollPrefab)
        {
            ItemPosition itemPos = Avatar.Inventory.IdxToPos(quickSlotTable[SelectedQuickSlotIdx].idx);
            NewItemOwnInstance item = Avatar.Inventory.FindItem(itemPos);
            if (item != null && item.EntityID == currentWieldingItem.entityID)
            {
                scrollPrefab.Use(AimedPosition);
                Avatar.Inventory.DecreaseItemQuantity(itemPos.x, itemPos.y, 1);
            }
        }
        // The wielded object is hidden here rather than destroyed; EndActionAnimation or
        // CancelAction destroys it later.
        if (currentWieldingItem)
            (currentWieldingItem as Component).gameObject.SetActive(false);
    }
}
