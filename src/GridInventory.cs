using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// The cell inventory of a unit, a safe or a shop. Cells are numbered row by row
/// (idx = y * Width + x) up to <see cref="CurrentInventoryStorage"/>; potions may also sit in the
/// eat storage row (y = <see cref="EStorageType.Eat"/>, x below <see cref="numberOfPotionStorage"/>).
/// Each item spawns its entity's resource prefab: charms are connected to the owning unit and their
/// levels come from the level matrices, which stone tablets, engravings, enchants and dungeon
/// temporary levels fill. Everything that changes items runs on the server.
/// </summary>
public class GridInventory : NetworkBehaviour
{
    /// <summary>
    /// While one is alive, items may be force-removed and changes do not refresh the charm effects;
    /// the last one disposed refreshes once.
    /// </summary>
    public class Permission : IDisposable
    {
        private GridInventory inventory;

        public Permission(GridInventory inventory)
        {
            this.inventory = inventory;
            if (inventory) inventory.permissionCount++;
        }

        public void Dispose()
        {
            if (!inventory) return;
            inventory.permissionCount--;
            if (inventory.permissionCount == 0 && inventory.refreshPending)
            {
                inventory.RefreshCharmEffects();
            }
            inventory = null;
        }
    }

    /// <summary>
    /// Extra drop weight for the items of one category (fruit skewer bonus).
    /// </summary>
    [Serializable]
    public struct ItemDropBonusData
    {
        public string categoryName;
        public int weight;
    }

    /// <summary>
    /// A stone tablet whose effect cells were fixed into the inventory; the tablet itself is gone.
    /// </summary>
    [Serializable]
    public class FixedEngraving
    {
        public int instanceID;
        public int entityID;
        public bool createdByExternalSystem;
        public List<StoneTablet.AdditionEffectData> effectRange = new List<StoneTablet.AdditionEffectData>();
    }

    /// <summary>
    /// Items that could not be placed; the list converts to a plain copy for reading.
    /// </summary>
    public class TemporaryItemList : SyncList<ItemMetadata>
    {
        public static implicit operator List<ItemMetadata>(TemporaryItemList list) => new List<ItemMetadata>(list);
    }

    public const int DefaultWidth = 6;
    /// <summary>The drop weight of an item before bonuses.</summary>
    public const int BaseItemDropWeight = 2;

    [Header("Size")]
    [SerializeField] private int width = DefaultWidth;
    [SyncVar(hook = nameof(HookInventoryStorage))] public int inventoryStorage = 18;
    [SyncVar(hook = nameof(HookNumberOfPotionStorage))] public int numberOfPotionStorage = 0;

    [Header("State")]
    [SyncVar] public int uniquePairCount = 0;
    [SyncVar] public int adaptiveItemDropBonus = 0;
    [SyncVar] public int dimensionPocket = 0;
    [SyncVar(hook = nameof(HookTabletEngravingCount))] public int tabletEngravingCount = 0;
    /// <summary>Charms are active while this is above 0 (a cell of disableMatrix overrides it).</summary>
    [SyncVar] public int globalActiveValue = 1;
    /// <summary>Below 0 (while a save is loading) no "item added" notification is sent.</summary>
    public int canBroadcast = 0;

    public readonly SyncDictionary<ItemPosition, NewItemOwnInstance> inventoryMatrix = new SyncDictionary<ItemPosition, NewItemOwnInstance>();
    public readonly SyncDictionary<ItemPosition, Charm_Basic> charms = new SyncDictionary<ItemPosition, Charm_Basic>();
    public readonly SyncDictionary<ItemPosition, StoneTablet> stoneTablets = new SyncDictionary<ItemPosition, StoneTablet>();
    public readonly SyncDictionary<ItemPosition, int> levelMatrix = new SyncDictionary<ItemPosition, int>();
    public readonly SyncDictionary<ItemPosition, int> multiplyLevelMatrix = new SyncDictionary<ItemPosition, int>();
    public readonly SyncDictionary<ItemPosition, int> maxLevelMatrix = new SyncDictionary<ItemPosition, int>();
    public readonly SyncDictionary<ItemPosition, int> disableMatrix = new SyncDictionary<ItemPosition, int>();
    public readonly SyncDictionary<ItemPosition, int> ignoreCriteriaMatrix = new SyncDictionary<ItemPosition, int>();
    public readonly SyncDictionary<ItemPosition, int> dungeonTempLevels = new SyncDictionary<ItemPosition, int>();
    public readonly SyncList<ItemPosition> mysticPositions = new SyncList<ItemPosition>();
    public readonly TemporaryItemList temporaryInventory = new TemporaryItemList();
    public readonly SyncList<StoneTablet> engravings = new SyncList<StoneTablet>();
    public readonly List<FixedEngraving> fixedEngravingsOnServer = new List<FixedEngraving>();
    public readonly SyncList<ItemDropBonusData> itemDropBonus = new SyncList<ItemDropBonusData>();
    /// <summary>Item count of each category held (set effects).</summary>
    public readonly SyncDictionary<string, int> currentAppliedSetEffect = new SyncDictionary<string, int>();
    public readonly SyncDictionary<string, ComboEffectBase> lastAppliedComboEffects = new SyncDictionary<string, ComboEffectBase>();

    public event Action<NewItemOwnInstance> OnItemAddedForClient;
    public event Action<NewItemOwnInstance, ItemPosition> OnItemUpdatedForClient;
    public event Action<ItemPosition> OnItemRemovedForClient;
    public event Action OnItemUpdatedForServer;
    public event Action<ItemPosition> OnItemRemovedForServer;
    public event Action OnClear;
    public event Action<EItemIdentificationResult, Vector2Int, NewItemOwnInstance> OnItemIdentified;
    public event Action<string, int> OnComboEffectMessageReceivedClientside;
    public event Action OnCharmEffectRefreshedForClient;
    public event Action OnCharmEffectRefreshedForServer;
    public event Action<int, int> OnInventoryStorageChangedClientside;
    public event Action<int> OnPotionStorageCountChanged;
    public event Action<int> OnTabletEngravingCountChangedClientside;
    public event Action<StoneTablet, int> OnTabletRotatedClientside;
    public event Action<ItemPosition> OnUniquePairEnchantedClientside;
    public event Action CannotThrowItemEventClientsidce;

    /// <summary>Set by the UI: whether items may be picked up with the cursor right now.</summary>
    public bool IsPickable { get; set; } = true;
    /// <summary>The altar whose identify mode the inventory panel is in (no altar class stands in src/).</summary>
    public Component BindedAltarOfIdentify { get; set; }

    private const int MaxRefreshPasses = 4;
    private int permissionCount = 0;
    private bool refreshPending = false;
    private bool isRefreshing = false;
    private readonly Dictionary<int, Charm_Basic> uniqueEffects = new Dictionary<int, Charm_Basic>();
    private readonly List<StatusInstance> setEffectStatuses = new List<StatusInstance>();
    private UnitAvatar unitAvatar;

    public UnitAvatar UnitAvatar
    {
        get
        {
            if (!unitAvatar) unitAvatar = GetComponent<UnitAvatar>();
            return unitAvatar;
        }
    }

    /// <summary>Charms for a weapon type follow the wielded weapon: a weapon change refreshes the charms.</summary>
    private void Awake()
    {
        var weapons = GetComponent<WeaponControllerSimple>();
        if (weapons) weapons.OnWeaponEquippeedServerside += weapon => RefreshCharmEffects();
    }

    public byte Width => (byte)width;
    public int CurrentInventoryStorage => inventoryStorage;
    public byte Height => (byte)GetHeight(inventoryStorage);
    public int GetHeight(int storage) => (storage + width - 1) / width;

    public int NetworknumberOfPotionStorage
    {
        get => numberOfPotionStorage;
        set => GeneratedSyncVarSetter(value, ref numberOfPotionStorage, 2uL, HookNumberOfPotionStorage);
    }

    public int NetworkadaptiveItemDropBonus
    {
        get => adaptiveItemDropBonus;
        set => GeneratedSyncVarSetter(value, ref adaptiveItemDropBonus, 8uL, null);
    }

    public int NetworkinventoryStorage
    {
        get => inventoryStorage;
        set => GeneratedSyncVarSetter(value, ref inventoryStorage, 1uL, HookInventoryStorage);
    }

    public int NetworktabletEngravingCount
    {
        get => tabletEngravingCount;
        set => GeneratedSyncVarSetter(value, ref tabletEngravingCount, 16uL, HookTabletEngravingCount);
    }

    private void HookInventoryStorage(int oldValue, int newValue) => OnInventoryStorageChangedClientside?.Invoke(oldValue, newValue);
    private void HookNumberOfPotionStorage(int oldValue, int newValue) => OnPotionStorageCountChanged?.Invoke(newValue);
    private void HookTabletEngravingCount(int oldValue, int newValue) => OnTabletEngravingCountChangedClientside?.Invoke(newValue);

    #region Positions
    public static int PosToIdx(int x, int y, int width) => y * width + x;
    public static ItemPosition IdxToPos(int idx, int width) => new ItemPosition(idx % width, idx / width);
    public int PosToIdx(int x, int y) => PosToIdx(x, y, width);
    public int PosToIdx(ItemPosition pos) => PosToIdx(pos.x, pos.y, width);
    public ItemPosition IdxToPos(int idx) => IdxToPos(idx, width);

    private bool IsPotionCell(ItemPosition pos) => pos.y == (int)EStorageType.Eat && pos.x >= 0 && pos.x < numberOfPotionStorage;
    private bool IsGridCell(ItemPosition pos) => pos.x >= 0 && pos.x < width && pos.y >= 0 && PosToIdx(pos) < inventoryStorage;

    /// <summary>
    /// Whether the item may lie in the cell: grid cells take anything, the eat storage only potions.
    /// </summary>
    private bool IsValidCell(ItemPosition pos, ItemEntity entity)
    {
        if (IsGridCell(pos)) return true;
        return IsPotionCell(pos) && entity && entity.type == EItemType.Potion;
    }

    /// <summary>Empty cells the item may go to: the eat storage first for potions, then the grid from startIdx on.</summary>
    private IEnumerable<ItemPosition> FreeCells(ItemEntity entity, int startIdx = 0)
    {
        if (entity && entity.type == EItemType.Potion)
        {
            for (int x = 0; x < numberOfPotionStorage; x++)
            {
                var pos = new ItemPosition(x, (int)EStorageType.Eat);
                if (!inventoryMatrix.ContainsKey(pos)) yield return pos;
            }
        }
        for (int i = 0; i < inventoryStorage; i++)
        {
            var pos = IdxToPos((Mathf.Max(0, startIdx) + i) % Mathf.Max(1, inventoryStorage));
            if (!inventoryMatrix.ContainsKey(pos)) yield return pos;
        }
    }
    #endregion

    #region Queries
    public NewItemOwnInstance FindItem(ItemPosition pos)
    {
        return inventoryMatrix.TryGetValue(pos, out var item) ? item : null;
    }

    public NewItemOwnInstance FindItem(int x, int y) => FindItem(new ItemPosition(x, y));

    public NewItemOwnInstance FindItemByInstanceID(int instanceID)
    {
        foreach (var item in inventoryMatrix.Values)
        {
            if (item.InstanceID == instanceID) return item;
        }
        return null;
    }

    /// <summary>
    /// The first cell holding the entity (the one with most room first for stackables), with its quantity.
    /// </summary>
    public bool HasItem(ItemEntity entity, out sbyte x, out sbyte y, out sbyte quantity)
    {
        x = y = quantity = 0;
        NewItemOwnInstance found = null;
        if (entity)
        {
            foreach (var item in inventoryMatrix.Values)
            {
                if (item.EntityID == entity.id && (found == null || item.Quantity < found.Quantity)) found = item;
            }
        }
        if (found == null) return false;
        x = found.XIdx;
        y = found.YIdx;
        quantity = (sbyte)found.Quantity;
        return true;
    }

    public bool HasAnyItemOfType(EItemType type)
    {
        foreach (var item in inventoryMatrix.Values)
        {
            var entity = item.Entity;
            if (entity && entity.type == type) return true;
        }
        return false;
    }

    public bool IsEmpty() => inventoryMatrix.Count == 0;

    public int GetEmptySlotCount(EItemType type)
    {
        int count = 0;
        for (int i = 0; i < inventoryStorage; i++)
        {
            if (!inventoryMatrix.ContainsKey(IdxToPos(i))) count++;
        }
        if (type == EItemType.Potion)
        {
            for (int x = 0; x < numberOfPotionStorage; x++)
            {
                if (!inventoryMatrix.ContainsKey(new ItemPosition(x, (int)EStorageType.Eat))) count++;
            }
        }
        return count;
    }

    public int GetEnptyPotionStorageCount()
    {
        int count = 0;
        for (int x = 0; x < numberOfPotionStorage; x++)
        {
            if (!inventoryMatrix.ContainsKey(new ItemPosition(x, (int)EStorageType.Eat))) count++;
        }
        return count;
    }

    /// <summary>
    /// Whether quantity more of the entity fit: on a stack with room, in an empty cell, or why not.
    /// A second charm of a kind already held is refused as HasSameUnique when its effect is unique.
    /// </summary>
    public ItemAdditionCheckResult CanAddItem(ItemEntity entity, int quantity)
    {
        if (!entity) return ItemAdditionCheckResult.TypeMatchFail;
        bool has = HasItem(entity, out _, out _, out sbyte held);
        if (has && entity.type == EItemType.Charm && entity.resourcePrefab
            && entity.resourcePrefab.TryGetComponent(out Charm_Basic charm) && charm.isUniqueEffect) return ItemAdditionCheckResult.HasSameUnique;

        int maxStack = ItemDatabase.MaxStackCount(entity.type);
        if (has && maxStack > 1 && held + quantity <= maxStack) return ItemAdditionCheckResult.Success_Stack;
        foreach (var _ in FreeCells(entity)) return ItemAdditionCheckResult.Success;
        return has && maxStack > 1 ? ItemAdditionCheckResult.LimitQuantity : ItemAdditionCheckResult.Full;
    }

    /// <summary>
    /// The same check for the eat storage alone: LimitQuantity when the potion's stack there is full
    /// and no storage cell is free.
    /// </summary>
    public ItemAdditionCheckResult CanAddPotionStorage(ItemEntity entity, int quantity)
    {
        if (!entity || entity.type != EItemType.Potion || numberOfPotionStorage <= 0) return ItemAdditionCheckResult.TypeMatchFail;
        int maxStack = ItemDatabase.MaxStackCount(entity.type);
        bool hasStack = false;
        for (int x = 0; x < numberOfPotionStorage; x++)
        {
            var item = FindItem(x, (int)EStorageType.Eat);
            if (item == null) return ItemAdditionCheckResult.Success;
            if (item.EntityID != entity.id) continue;
            if (item.Quantity + quantity <= maxStack) return ItemAdditionCheckResult.Success_Stack;
            hasStack = true;
        }
        return hasStack ? ItemAdditionCheckResult.LimitQuantity : ItemAdditionCheckResult.Full;
    }
    #endregion

    #region Adding
    /// <summary>
    /// Puts the item on a stack with room, else in a free cell (eat storage first for potions, then
    /// the grid from oneXOneYIndex on). A charm already held enchants the held one instead while
    /// unique pairs are on. When nothing fits, mustSuccessAdd keeps it in the temporary inventory.
    /// </summary>
    public ItemAdditionResult AddItem(ItemMetadata metadata, int oneXOneYIndex = 0, bool mustSuccessAdd = false)
    {
        ItemEntity entity = ItemDatabase.FindItemById(metadata.entityID);
        if (!entity) return ItemAdditionResult.PermissionDenied;
        if (metadata.quantity <= 0) metadata.quantity = 1;

        if (entity.type == EItemType.Charm && uniquePairCount > 0 && HasItem(entity, out sbyte hx, out sbyte hy, out _))
        {
            EnchantUniquePair(FindItem(hx, hy));
            return ItemAdditionResult.Success;
        }

        int maxStack = ItemDatabase.MaxStackCount(entity.type);
        if (maxStack > 1)
        {
            foreach (var item in new List<NewItemOwnInstance>(inventoryMatrix.Values))
            {
                if (metadata.quantity <= 0) break;
                if (item.EntityID != entity.id || item.Quantity >= maxStack) continue;
                int moved = Mathf.Min(maxStack - item.Quantity, metadata.quantity);
                SetQuantity(item, item.Quantity + moved);
                metadata.quantity -= moved;
            }
            if (metadata.quantity <= 0) return ItemAdditionResult.Success;
        }

        foreach (var pos in FreeCells(entity, oneXOneYIndex))
        {
            PlaceItem(metadata, pos);
            return ItemAdditionResult.Success;
        }

        if (mustSuccessAdd)
        {
            temporaryInventory.Add(metadata);
        }
        return ItemAdditionResult.Full;
    }

    /// <summary>
    /// Puts the item in the given cell when it is free (or holds a stack of it with room); otherwise
    /// adds it as <see cref="AddItem"/> does.
    /// </summary>
    public ItemAdditionResult AddItemAtPosition(ItemMetadata metadata, ItemPosition pos, int oneXOneYIndex = 0, bool mustSuccessAdd = false)
    {
        ItemEntity entity = ItemDatabase.FindItemById(metadata.entityID);
        if (entity && IsValidCell(pos, entity) && !(entity.type == EItemType.Charm && uniquePairCount > 0 && HasItem(entity, out _, out _, out _)))
        {
            var existing = FindItem(pos);
            if (existing == null)
            {
                PlaceItem(metadata, pos);
                return ItemAdditionResult.Success;
            }
            if (existing.EntityID == entity.id && existing.Quantity + metadata.quantity <= ItemDatabase.MaxStackCount(entity.type))
            {
                SetQuantity(existing, existing.Quantity + metadata.quantity);
                return ItemAdditionResult.Success;
            }
        }
        return AddItem(metadata, oneXOneYIndex, mustSuccessAdd);
    }

    public ItemAdditionResult AddItemAtPositionWithGenerateInstanceID(int seed, ItemMetadata metadata, ItemPosition pos)
    {
        metadata.instanceID = ItemDatabase.GenerateInstanceID(new System.Random(seed));
        return AddItemAtPosition(metadata, pos);
    }

    public void AddItems(ItemMetadata[] items)
    {
        using (new Permission(this))
        {
            foreach (var item in items) AddItem(item);
        }
    }

    /// <summary>
    /// Puts saved items back in their cells; broadcast false adds them without "item added" notifications.
    /// </summary>
    public void AddItems(ItemMetadataWithPosition[] items, bool broadcast)
    {
        if (!broadcast) canBroadcast--;
        try
        {
            using (new Permission(this))
            {
                foreach (var item in items) AddItemAtPosition(item.metadata, item.position, 0, true);
            }
        }
        finally
        {
            if (!broadcast) canBroadcast++;
        }
    }

    /// <summary>
    /// Adds the items with instance IDs drawn from one generator seeded with seed.
    /// </summary>
    public void AddItemsWithGenerateInstanceID(int seed, IEnumerable<ItemMetadata> items)
    {
        var random = new System.Random(seed);
        using (new Permission(this))
        {
            foreach (var item in items)
            {
                var metadata = item;
                metadata.instanceID = ItemDatabase.GenerateInstanceID(random);
                AddItem(metadata);
            }
        }
    }

    private void EnchantUniquePair(NewItemOwnInstance item)
    {
        Enchant(item.Position);
        OnUniquePairEnchantedClientside?.Invoke(item.Position);
    }

    /// <summary>
    /// Raises the enchant level of the item in the cell by one (kept per instance in the dungeon's item stats).
    /// </summary>
    [Command(requiresAuthority = false)]
    public void Enchant(ItemPosition pos)
    {
        var item = FindItem(pos);
        var dungeon = DungeonManager.Instance;
        if (item == null || !dungeon) return;
        int.TryParse(dungeon.GetGlobalItemStatValue(item.InstanceID, StaticStatKeys.Enchant), out int enchant);
        dungeon.globalItemStatTable[$"{item.InstanceID}_{StaticStatKeys.Enchant}"] = (enchant + 1).ToString();
        RefreshCharmEffects();
    }

    private void PlaceItem(ItemMetadata metadata, ItemPosition pos)
    {
        var item = new NewItemOwnInstance(metadata, pos);
        inventoryMatrix[pos] = item;
        SpawnResource(item);
        if (canBroadcast >= 0) OnItemAddedForClient?.Invoke(item);
        NotifyChanged(item, pos);
    }

    private void SetQuantity(NewItemOwnInstance item, int quantity)
    {
        item.Quantity = quantity;
        inventoryMatrix[item.Position] = item;
        NotifyChanged(item, item.Position);
    }

    private void NotifyChanged(NewItemOwnInstance item, ItemPosition pos)
    {
        OnItemUpdatedForClient?.Invoke(item, pos);
        OnItemUpdatedForServer?.Invoke();
        RefreshCharmEffects();
    }

    /// <summary>
    /// Spawns the entity's resource prefab for the item and connects what it carries.
    /// </summary>
    private void SpawnResource(NewItemOwnInstance item)
    {
        ItemEntity entity = item.Entity;
        if (!entity || !entity.resourcePrefab) return;

        GameObject go = Instantiate(entity.resourcePrefab, transform);
        item.Resource = go;
        if (NetworkServer.active && go.GetComponent<NetworkIdentity>()) NetworkServer.Spawn(go);
        AttachResource(item);
    }

    private void AttachResource(NewItemOwnInstance item)
    {
        GameObject go = item.Resource;
        if (!go) return;
        var pos = item.Position;

        if (go.TryGetComponent(out Charm_Basic charm))
        {
            item.Charm = charm;
            charm.xIdx = item.XIdx;
            charm.yIdx = item.YIdx;
            charms[pos] = charm;
            if (UnitAvatar && !charm.NetworkAvatar) charm.Connect(UnitAvatar, item.InstanceID);
        }
        if (go.TryGetComponent(out StoneTablet tablet))
        {
            item.StoneTablet = tablet;
            tablet.NetworkentityID = item.EntityID;
            tablet.NetworkinstanceID = item.InstanceID;
            tablet.NetworkxIdx = item.XIdx;
            tablet.NetworkyIdx = item.YIdx;
            tablet.Connect(this);
            stoneTablets[pos] = tablet;
        }
        if (go.TryGetComponent(out IdentifiableItem identifiable))
        {
            identifiable.Connect(item, UnitAvatar, this);
        }
    }

    private void DetachResource(NewItemOwnInstance item, bool destroy)
    {
        var pos = item.Position;
        if (item.Charm)
        {
            if (charms.TryGetValue(pos, out var c) && c == item.Charm) charms.Remove(pos);
            if (destroy && item.Charm.NetworkAvatar) item.Charm.Disconnect();
        }
        if (item.StoneTablet)
        {
            if (stoneTablets.TryGetValue(pos, out var t) && t == item.StoneTablet) stoneTablets.Remove(pos);
            if (destroy) item.StoneTablet.Disconnect();
        }
        if (destroy && item.Resource)
        {
            if (NetworkServer.active && item.Resource.GetComponent<NetworkIdentity>()) NetworkServer.Destroy(item.Resource);
            else Destroy(item.Resource);
            item.Resource = null;
        }
    }
    #endregion

    #region Removing and moving
    public ItemDeletionResult DecreaseItemQuantity(int x, int y, int quantity)
    {
        var item = FindItem(x, y);
        if (item == null) return ItemDeletionResult.EmptySlot;
        if (item.Quantity < quantity) return ItemDeletionResult.NotEnoughQuantity;
        if (item.Quantity > quantity)
        {
            SetQuantity(item, item.Quantity - quantity);
        }
        else
        {
            RemoveItem(item);
        }
        return ItemDeletionResult.Success;
    }

    /// <summary>Removes the whole stack in the cell; allowed only while a <see cref="Permission"/> is alive.</summary>
    public ItemDeletionResult ForceRemoveItem(int x, int y)
    {
        if (permissionCount <= 0) return ItemDeletionResult.PermissionDenied;
        var item = FindItem(x, y);
        if (item == null) return ItemDeletionResult.EmptySlot;
        RemoveItem(item);
        return ItemDeletionResult.Success;
    }

    private void RemoveItem(NewItemOwnInstance item)
    {
        var pos = item.Position;
        DetachResource(item, true);
        inventoryMatrix.Remove(pos);
        OnItemUpdatedForClient?.Invoke(null, pos);
        OnItemRemovedForServer?.Invoke(pos);
        OnItemRemovedForClient?.Invoke(pos);
        OnItemUpdatedForServer?.Invoke();
        RefreshCharmEffects();
    }

    /// <summary>
    /// Empties the inventory: items, engravings, temporary items and every level matrix.
    /// </summary>
    public void ForceRemoveAll()
    {
        using (new Permission(this))
        {
            foreach (var item in new List<NewItemOwnInstance>(inventoryMatrix.Values)) RemoveItem(item);
            foreach (var tablet in engravings)
            {
                if (!tablet) continue;
                tablet.Disconnect();
                if (NetworkServer.active && tablet.GetComponent<NetworkIdentity>()) NetworkServer.Destroy(tablet.gameObject);
                else Destroy(tablet.gameObject);
            }
            engravings.Clear();
            fixedEngravingsOnServer.Clear();
            temporaryInventory.Clear();
            dungeonTempLevels.Clear();
            mysticPositions.Clear();
        }
        OnClear?.Invoke();
    }

    /// <summary>
    /// Exchanges the contents of two cells (either may be empty). Only potions go to the eat storage.
    /// </summary>
    public void Swap(int x1, int y1, int x2, int y2)
    {
        var a = new ItemPosition(x1, y1);
        var b = new ItemPosition(x2, y2);
        var itemA = FindItem(a);
        var itemB = FindItem(b);
        if (a == b || (itemA == null && itemB == null)) return;
        if ((itemA != null && !IsValidCell(b, itemA.Entity)) || (itemB != null && !IsValidCell(a, itemB.Entity))) return;

        if (itemA != null) { DetachResource(itemA, false); inventoryMatrix.Remove(a); }
        if (itemB != null) { DetachResource(itemB, false); inventoryMatrix.Remove(b); }
        using (new Permission(this))
        {
            MoveTo(itemA, b);
            MoveTo(itemB, a);
            if (itemB == null) { OnItemUpdatedForClient?.Invoke(null, a); OnItemRemovedForServer?.Invoke(a); OnItemRemovedForClient?.Invoke(a); }
            if (itemA == null) { OnItemUpdatedForClient?.Invoke(null, b); OnItemRemovedForServer?.Invoke(b); OnItemRemovedForClient?.Invoke(b); }
            OnItemUpdatedForServer?.Invoke();
            refreshPending = true;
        }
    }

    private void MoveTo(NewItemOwnInstance item, ItemPosition pos)
    {
        if (item == null) return;
        item.XIdx = pos.x;
        item.YIdx = pos.y;
        inventoryMatrix[pos] = item;
        AttachResource(item);
        OnItemUpdatedForClient?.Invoke(item, pos);
    }

    /// <summary>
    /// Replaces an identifiable item by the item it turns out to be, same cell and instance, for the
    /// identify cost of the owner's money.
    /// </summary>
    public IdentifyResult Identify(NewItemOwnInstance item, ItemEntity reward)
    {
        if (item == null || FindItem(item.Position) != item) return IdentifyResult.ItemNotFound;
        var entity = item.Entity;
        if (!entity || entity.type != EItemType.Identifiable || !reward) return IdentifyResult.NotIdentifiable;

        var origin = new Vector2Int(item.XIdx, item.YIdx);
        int cost = ItemDatabase.GetIdentifyCost(entity);
        if (UnitAvatar && cost > 0)
        {
            if (!UnitAvatar.HasMoney(cost))
            {
                OnItemIdentified?.Invoke(EItemIdentificationResult.NotEnoughMoney, origin, item);
                return IdentifyResult.NotEnoughMoney;
            }
            UnitAvatar.SubMoney(cost);
        }

        var pos = item.Position;
        using (new Permission(this))
        {
            RemoveItem(item);
            PlaceItem(new ItemMetadata(item.InstanceID, reward.id, 1), pos);
        }
        OnItemIdentified?.Invoke(EItemIdentificationResult.Success, origin, FindItem(pos));
        return IdentifyResult.Success;
    }

    /// <summary>
    /// The click on an item: a stone tablet turns a quarter, an identifiable item is identified.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void DoClickAction(ItemPosition pos)
    {
        var item = FindItem(pos);
        if (item == null) return;
        if (item.StoneTablet)
        {
            item.StoneTablet.Rotate();
        }
        else if (item.Resource && item.Resource.TryGetComponent(out IdentifiableItem identifiable))
        {
            identifiable.Identify();
        }
    }

    /// <summary>
    /// Drops every item of the temporary inventory on the ground at position.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CmdThrowAllTempStorage(Vector3 position)
    {
        var prefab = Resources.Load<GameObject>("LootableItem");
        foreach (var metadata in new List<ItemMetadata>(temporaryInventory))
        {
            var entity = ItemDatabase.FindItemById(metadata.entityID);
            if (entity && entity.cannotThrow)
            {
                CannotThrowItemEventClientsidce?.Invoke();
                continue;
            }
            temporaryInventory.Remove(metadata);
            if (!prefab) continue;
            var go = Instantiate(prefab, position, Quaternion.identity);
            go.GetComponent<Item>().Initialize(metadata.instanceID, metadata.entityID, (sbyte)metadata.quantity);
            NetworkServer.Spawn(go);
        }
    }

    /// <summary>
    /// Moves an item of the temporary inventory into the free cell (x, y), turned by rotation quarter
    /// turns when it is a stone tablet. An occupied or invalid cell leaves the item where it was.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CmdTempStorageToInventory(int instanceID, int x, int y, int rotation)
    {
        for (int i = 0; i < temporaryInventory.Count; i++)
        {
            var metadata = temporaryInventory[i];
            if (metadata.instanceID != instanceID) continue;
            var pos = new ItemPosition(x, y);
            if (FindItem(pos) != null || !IsValidCell(pos, metadata.Entity)) return;
            temporaryInventory.RemoveAt(i);
            PlaceItem(metadata, pos);
            if (stoneTablets.TryGetValue(pos, out var tablet) && tablet)
            {
                tablet.Networkrotation = rotation;
                SendMessageTabletRotated(tablet, rotation);
            }
            return;
        }
    }

    /// <summary>
    /// Keeps only the items the player brought into the run (bound to playerIdx) and removes the rest.
    /// </summary>
    public void RestockStartingItem(int playerIdx)
    {
        var dungeon = DungeonManager.Instance;
        using (new Permission(this))
        {
            foreach (var item in new List<NewItemOwnInstance>(inventoryMatrix.Values))
            {
                bool bound = dungeon && dungeon.GetGlobalItemStatValue(item.InstanceID, "OwnPlayer") == playerIdx.ToString();
                if (!bound) RemoveItem(item);
            }
            temporaryInventory.Clear();
        }
    }

    public void AddStorage(int count)
    {
        NetworkinventoryStorage = inventoryStorage + count;
        RefreshCharmEffects();
    }
    #endregion

    #region Levels, tablets and engravings
    public void AddDungeonTempLevel(ItemPosition pos, int level)
    {
        dungeonTempLevels[pos] = dungeonTempLevels.GetValueOrDefault(pos) + level;
        RefreshCharmEffects();
    }

    public void ClearDungeonTempLevels()
    {
        dungeonTempLevels.Clear();
        RefreshCharmEffects();
    }

    /// <summary>Re-sends the cell to the clients so its icon is redrawn.</summary>
    public void UpdatePing(ItemPosition pos)
    {
        OnItemUpdatedForClient?.Invoke(FindItem(pos), pos);
    }

    /// <summary>A tablet turned: its cells change, so the effects are applied again.</summary>
    public void SendMessageTabletRotated(StoneTablet tablet, int rotation)
    {
        OnTabletRotatedClientside?.Invoke(tablet, rotation);
        RefreshCharmEffects();
    }

    /// <summary>
    /// Engraves a stone tablet into the inventory: it applies its effect from its cell and rotation
    /// without taking the cell.
    /// </summary>
    public void AddEngravingOnServer(int entityID, int instanceID, int rotation, sbyte x, sbyte y)
    {
        var entity = ItemDatabase.FindItemById(entityID);
        if (!entity || !entity.resourcePrefab) return;
        var go = Instantiate(entity.resourcePrefab, transform);
        if (!go.TryGetComponent(out StoneTablet tablet))
        {
            Destroy(go);
            return;
        }
        if (NetworkServer.active && go.GetComponent<NetworkIdentity>()) NetworkServer.Spawn(go);
        tablet.NetworkentityID = entityID;
        tablet.NetworkinstanceID = instanceID;
        tablet.Networkrotation = rotation;
        tablet.NetworkxIdx = x;
        tablet.NetworkyIdx = y;
        tablet.Connect(this);
        engravings.Add(tablet);
        RefreshCharmEffects();
    }

    public void LoadFixedEngravingOnServer(int entityID, int instanceID, List<StoneTablet.AdditionEffectData> effects)
    {
        fixedEngravingsOnServer.Add(new FixedEngraving
        {
            entityID = entityID,
            instanceID = instanceID,
            effectRange = new List<StoneTablet.AdditionEffectData>(effects),
        });
        RefreshCharmEffects();
    }

    /// <summary>
    /// Fixes the effect cells of a tablet in the inventory into an engraving (uses one engraving
    /// charge) and removes the tablet.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CmdCreateFixedEngravingFromInventory(StoneTablet tablet)
    {
        if (!tablet || tabletEngravingCount <= 0) return;
        var item = FindItemByInstanceID(tablet.instanceID);
        if (item == null) return;
        var effects = new List<StoneTablet.AdditionEffectData>(tablet.EffectRange);
        NetworktabletEngravingCount = tabletEngravingCount - 1;
        using (new Permission(this))
        {
            RemoveItem(item);
            LoadFixedEngravingOnServer(tablet.entityID, tablet.instanceID, effects);
        }
    }

    /// <summary>
    /// Fixes the effect cells a tablet that is not in the inventory (a reward) would have at (x, y)
    /// with the rotation (uses one engraving charge).
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CmdCreateFixedEngravingFromExternalItem(int entityID, int instanceID, int rotation, int x, int y)
    {
        var entity = ItemDatabase.FindItemById(entityID);
        if (tabletEngravingCount <= 0 || !entity || !entity.resourcePrefab) return;
        var tablet = entity.resourcePrefab.GetComponent<StoneTablet>();
        if (!tablet) return;
        var effects = new List<StoneTablet.AdditionEffectData>();
        foreach (var metadata in StoneTablet.ParseQuery(tablet.query, Width, Height, CurrentInventoryStorage, new ItemPosition(x, y), rotation, out _))
        {
            effects.Add(new StoneTablet.AdditionEffectData(metadata));
        }
        NetworktabletEngravingCount = tabletEngravingCount - 1;
        LoadFixedEngravingOnServer(entityID, instanceID, effects);
    }

    private static void AddTo(SyncDictionary<ItemPosition, int> matrix, ItemPosition pos, int value)
    {
        matrix[pos] = matrix.GetValueOrDefault(pos) + value;
    }

    private void ApplyFixedEffect(StoneTablet.AdditionEffectData effect)
    {
        switch (effect.effectType)
        {
            case StoneTablet.EffectType.IncreaseConstLevel: AddTo(levelMatrix, effect.position, effect.levelParam); break;
            case StoneTablet.EffectType.MultiplyConstLevel: AddTo(multiplyLevelMatrix, effect.position, effect.levelParam); break;
            case StoneTablet.EffectType.Disable: AddTo(disableMatrix, effect.position, 1); break;
            case StoneTablet.EffectType.IgnoreCriteria: AddTo(ignoreCriteriaMatrix, effect.position, 1); break;
        }
    }
    #endregion

    #region Unique effects, drop weights, combos
    /// <summary>Only one charm of an entity may hold its unique effect; false when another does.</summary>
    public bool RegisterUniqueEffect(Charm_Basic charm)
    {
        var item = FindItem(charm.xIdx, charm.yIdx);
        if (item == null) return false;
        if (uniqueEffects.TryGetValue(item.EntityID, out var holder) && holder && holder != charm) return false;
        uniqueEffects[item.EntityID] = charm;
        return true;
    }

    public void RemoveUniqueEffect(Charm_Basic charm)
    {
        foreach (var pair in new List<KeyValuePair<int, Charm_Basic>>(uniqueEffects))
        {
            if (pair.Value == charm) uniqueEffects.Remove(pair.Key);
        }
    }

    public bool TryGetUniqueEffect(ItemEntity entity, out Charm_Basic charm)
    {
        charm = null;
        return entity && uniqueEffects.TryGetValue(entity.id, out charm) && charm;
    }

    public void AddItemDropWeight(ItemDropBonusData bonus)
    {
        itemDropBonus.Add(bonus);
    }

    public void ClearItemDropBonus()
    {
        itemDropBonus.Clear();
    }

    /// <summary>
    /// The weight of an item among rewards: the base, plus each bonus of its categories, plus the
    /// adaptive bonus for each of its categories the inventory already holds.
    /// </summary>
    public int GetItemDropWeight(ItemEntity entity)
    {
        int weight = BaseItemDropWeight;
        if (!entity) return weight;
        foreach (var bonus in itemDropBonus)
        {
            if (entity.categories.Contains(bonus.categoryName)) weight += bonus.weight;
        }
        foreach (var category in entity.categories)
        {
            if (currentAppliedSetEffect.GetValueOrDefault(category) > 0) weight += adaptiveItemDropBonus;
        }
        return Mathf.Max(0, weight);
    }

    public ComboEffectBase FindComboEffect(string categoryName)
    {
        return lastAppliedComboEffects.TryGetValue(categoryName, out var combo) ? combo : null;
    }
    #endregion

    #region Refresh
    /// <summary>
    /// Rebuilds the level matrices (dungeon temporary levels, enchants, fixed engravings, then the
    /// tablets), refreshes every charm, then the category sets and combo effects.
    /// </summary>
    private void RefreshCharmEffects()
    {
        if (permissionCount > 0 || isRefreshing || !NetworkServer.active)
        {
            refreshPending = true;
            return;
        }

        // A charm that changes the inventory while it is refreshed asks for another pass.
        isRefreshing = true;
        try
        {
            for (int pass = 0; pass < MaxRefreshPasses; pass++)
            {
                refreshPending = false;
                RefreshPass();
                if (!refreshPending) break;
            }
        }
        finally
        {
            isRefreshing = false;
        }

        OnCharmEffectRefreshedForServer?.Invoke();
        OnCharmEffectRefreshedForClient?.Invoke();
    }

    private void RefreshPass()
    {

        var tablets = new List<StoneTablet>(stoneTablets.Values);
        foreach (var tablet in engravings) if (tablet) tablets.Add(tablet);
        foreach (var tablet in tablets) if (tablet) tablet.RemoveEffect();

        levelMatrix.Clear();
        multiplyLevelMatrix.Clear();
        disableMatrix.Clear();
        ignoreCriteriaMatrix.Clear();
        maxLevelMatrix.Clear();
        foreach (var pair in dungeonTempLevels) AddTo(levelMatrix, pair.Key, pair.Value);
        var dungeon = DungeonManager.Instance;
        foreach (var item in inventoryMatrix.Values)
        {
            if (dungeon && int.TryParse(dungeon.GetGlobalItemStatValue(item.InstanceID, StaticStatKeys.Enchant), out int enchant) && enchant != 0)
            {
                AddTo(levelMatrix, item.Position, enchant);
            }
            if (item.Charm) maxLevelMatrix[item.Position] = item.Charm.maxLevel;
        }
        foreach (var engraving in fixedEngravingsOnServer)
        {
            foreach (var effect in engraving.effectRange) ApplyFixedEffect(effect);
        }
        foreach (var tablet in tablets) if (tablet) tablet.ApplyEffect();

        var activeCharms = new List<Charm_Basic>();
        foreach (var pair in charms)
        {
            var charm = pair.Value;
            if (!charm || !charm.NetworkAvatar) continue;
            if (IsGridCell(pair.Key)) charm.RefreshCharm();
            else charm.DisableEffect(charm.DisplayedLevel);
            activeCharms.Add(charm);
        }
        foreach (var charm in activeCharms) charm.OnPreSetEffectRefreshed();
        RefreshSetEffects();
        foreach (var charm in activeCharms) charm.OnCharmEffectRefreshed();
    }

    /// <summary>
    /// Counts the categories of the enabled charms, applies each category's set statuses for that
    /// count and enables its combo effect, telling the client when a new combo tier is reached.
    /// </summary>
    private void RefreshSetEffects()
    {
        var counts = new Dictionary<string, int>();
        foreach (var charm in charms.Values)
        {
            if (!charm || !charm.IsEffectEnabled) continue;
            foreach (var category in charm.GetItemCategory())
            {
                counts[category] = counts.GetValueOrDefault(category) + 1;
            }
        }

        foreach (var status in setEffectStatuses)
        {
            status.RemoveStatus();
            status.ClearTarget();
        }
        setEffectStatuses.Clear();

        foreach (var key in new List<string>(currentAppliedSetEffect.Keys))
        {
            if (!counts.ContainsKey(key)) currentAppliedSetEffect.Remove(key);
        }
        foreach (var pair in counts)
        {
            if (currentAppliedSetEffect.GetValueOrDefault(pair.Key, -1) != pair.Value) currentAppliedSetEffect[pair.Key] = pair.Value;
            var category = ItemDatabase.FindItemCategory(pair.Key);
            if (category == null || !UnitAvatar) continue;
            int target = ItemCategoryEntity.GetSetTargetByItemCount(category.setStatus, pair.Value);
            if (target >= 0 && !string.IsNullOrEmpty(category.setStatus[target].status))
            {
                var status = StatusDatabase.CreateStatusEntity(category.setStatus[target].status);
                status.SetTarget(UnitAvatar);
                status.ApplyStatus(false);
                setEffectStatuses.Add(status);
            }
        }

        foreach (var pair in new List<KeyValuePair<string, ComboEffectBase>>(lastAppliedComboEffects))
        {
            if (counts.ContainsKey(pair.Key) || !pair.Value) continue;
            // Its statuses come off now; the avatar stays set while the object lives out the frame.
            if (pair.Value.isEnabled) pair.Value.Disable();
            NetworkServer.Destroy(pair.Value.gameObject);
            lastAppliedComboEffects.Remove(pair.Key);
        }
        if (!UnitAvatar) return;
        foreach (var pair in counts)
        {
            var category = ItemDatabase.FindItemCategory(pair.Key);
            if (category == null || !category.comboEffectPrefab) continue;
            if (!lastAppliedComboEffects.TryGetValue(pair.Key, out var combo) || !combo)
            {
                var go = Instantiate(category.comboEffectPrefab, transform);
                combo = go.GetComponent<ComboEffectBase>();
                if (!combo) { Destroy(go); continue; }
                // The avatar is set before the spawn: the effect's start (a dark cloud's cloud) reads it.
                combo.SetAvatar(pair.Key, UnitAvatar);
                NetworkServer.Spawn(go);
                lastAppliedComboEffects[pair.Key] = combo;
            }
            if (combo.isEnabled && combo.comboCount == pair.Value) continue;
            if (combo.isEnabled) combo.Disable();
            if (combo.Enable(pair.Value, out _) == EComboEnableResult.Changed_NewEffectEnabled)
            {
                OnComboEffectMessageReceivedClientside?.Invoke(pair.Key, pair.Value);
            }
        }
    }
    #endregion
}
