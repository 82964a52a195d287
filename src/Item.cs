/*
 * Handles a dropped item that a player picks up by interacting with it. The server keeps each
 * spawned instance in a static list for bulk or per-ID despawning, and Initialize must run on the
 * server before pickup works. A pickup goes through Acquire to the server, where charm rules are
 * checked, the item is added to the inventory and the object is despawned. Clients set the world
 * icon, hide bound items from non-owners, add a map icon by type and make the icon bob.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;


public class Item : NetworkBehaviour
{
    Timer activeTimer = new Timer(0.75f);
    /// <summary>
    /// Server-side registry filled in OnStartServer; entries whose objects were already destroyed
    /// stay until cleared and test false.
    /// </summary>
    public static List<Item> managedItemInstances = new List<Item>();

    public GameObject spawnFxPrefab;
    public SpriteRenderer iconRenderer;

    float radiusForFloating;

    [SyncVar(hook = nameof(HandleEntityChanged))]
    public int itemEntityID;
    /// <summary>
    /// Assigning through this property uses Mirror's generated setter with dirty bit 1 and
    /// HandleEntityChanged as the hook; Initialize sets the entity ID this way while the other
    /// fields are set directly.
    /// </summary>
    public int NetworkitemEntityID { get => itemEntityID; set => GeneratedSyncVarSetter(value, ref itemEntityID, 1uL, HandleEntityChanged); }
    [SyncVar]
    public int itemInstanceID = -1;
    [SyncVar]
    public sbyte itemQuantity;
    [SyncVar]
    public bool isBound;

    bool hasInstance;
    public FMODUnity.StudioEventEmitter dropSoundEvent;
    bool isApplicationQuitting;
    Interactable interactable;

    public static void ClearItemInstances()
    {
        for(int i = 0; i < managedItemInstances.Count; i++)
        {
            if (managedItemInstances[i])
                NetworkServer.Destroy(managedItemInstances[i].gameObject);
        }

        managedItemInstances.Clear();
    }

    public static void DestroyItemInstance(int instanceId)
    {
        // Walks backwards so RemoveAt doesn't shift entries not yet visited; every entry with a
        // matching ID is removed, not only the first.
        for (int i = managedItemInstances.Count - 1; i >= 0; i--)
        {
            if (managedItemInstances[i] && managedItemInstances[i].itemInstanceID == instanceId)
            {
                NetworkServer.Destroy(managedItemInstances[i].gameObject);
                managedItemInstances.RemoveAt(i);
            }
        }
    }

    private void Awake()
    {
        interactable = GetComponent<Interactable>();
        interactable.OnInteraction += HandleInteraction;
    }
    private void Start()
    {
        if(dropSoundEvent)
            dropSoundEvent.Play();
    }
    protected virtual void OnDestroy()
    {
        interactable.OnInteraction -= HandleInteraction;
        // After OnApplicationQuit has run, the map icon is left alone.
        if(isApplicationQuitting)
            return;

        if (UIManager.Instance)
        {
            UIManager.Instance.GetElement<UI_MapPanel>().RemoveIcon(transform);
        }
    }

    void OnApplicationQuit()
    {
        isApplicationQuitting = true;
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        managedItemInstances.Add(this);
    }

    public override void OnStartClient()
    {
        base.OnStartClient();

        if (spawnFxPrefab)
        {
            SpriteFx fx = SpriteFx.Pool.Spawn(spawnFxPrefab, transform.position, null);
            fx.SetBodyYPos(0.25f);
        }

        var itemEntity = ItemDatabase.FindItemById(itemEntityID);
        if(itemEntity)
        {
            iconRenderer.sprite = itemEntity.IconInWorld;
        }

        // A bound item is invisible to everyone but its owner and gets no map icon for them.
        if(isBound && !isOwned)
        {
            iconRenderer.enabled = false;
        }
        else
        {
            iconRenderer.enabled = true;
            if(itemEntity && UIManager.Instance)
            {
                if(itemEntity.type == EItemType.Potion)
                {
                    UIManager.Instance.GetElement<UI_MapPanel>().AddIcon(transform, "Item_Potion");
                }
                else if(itemEntity.type == EItemType.Charm)
                {
                    UIManager.Instance.GetElement<UI_MapPanel>().AddIcon(transform, "Item_Charm");
                }
                else if(itemEntity.type == EItemType.StoneTablet)
                {
                    UIManager.Instance.GetElement<UI_MapPanel>().AddIcon(transform, "Item_StoneTablet");
                }
            }
        }
    }
    private void Update()
    {
        Vector3 localPos = iconRenderer.transform.localPosition;

        radiusForFloating += Time.deltaTime * 2.75f;
        // Eases the icon toward a target height of 0.25 plus a sine swing of 0.1. For example, at
        // y 0, phase 0 and deltaTime 0.02, the target is 0.25 and the icon rises 0.25 × 2 × 0.02 =
        // 0.01.
        float difference = ((0.25f + Mathf.Sin(radiusForFloating) * 0.1f)- localPos.y) * 2 * Time.deltaTime;

        localPos.y += difference;
        iconRenderer.transform.localPosition = localPos;
    }
    public void Initialize(int instanceID, int entityID, sbyte quantity)
    {
        itemInstanceID = instanceID;
        NetworkitemEntityID = entityID;
        itemQuantity = quantity;

        // LocalAcquire returns early until this is set, so only an initialized server instance can
        // be picked up.
        hasInstance = true;
    }
    void HandleInteraction(GameObject actor)
    {
        Acquire(actor.GetComponent<GridInventory>());
    }
    public void Acquire(GridInventory inventory)
    {
        // Non-owners can't take a bound item; this runs on the calling side before any command is
        // sent.
        if (isBound && !isOwned)
            return;

        if(!isServer)
            CmdAcquire(inventory);
        else
            LocalAcquire(inventory);
    }
    /// <summary>
    /// requiresAuthority is false, so any client, not only the object's owner, can request the
    /// pickup.
    /// </summary>
    [Command(requiresAuthority = false)]
    void CmdAcquire(GridInventory inventory)
    {
        LocalAcquire(inventory);
    }
    void LocalAcquire(GridInventory inventory)
    {
        if(!hasInstance)
            return;

        ItemEntity meta = ItemDatabase.FindItemById(itemEntityID);
        //부적 중복 검사
        if (meta.type == EItemType.Charm)
        {
            //유일 효과 부적일 경우 동일한 부적이 인벤토리에 없을 경우에만 획득 가능

            if (inventory.uniquePairCount <= 0)
            {
                // When uniquePairCount is zero or below, a unique-effect charm is refused if the
                // same charm is already held; other charms pass.
                if (meta.resourcePrefab.GetComponent<Charm_Basic>().isUniqueEffect)
                {
                    if (inventory.HasItem(meta, out _, out _, out _))
                    {
                        Debug.LogError("AddItem 실패 : 이미 동일한 고유효과 아이템을 가지고 있음");
                        return;
                    }
                }
            }
            else
            {
                // Otherwise a charm already held is taken only while the held copy's Enchant stat
                // is below its maxLevel. A maxLevel of 0 or less refuses, and an Enchant value
                // that fails to parse lets it through.
                if (inventory.HasItem(meta, out sbyte invenX, out sbyte invenY, out _))
                {
                    var inventoryItem = inventory.FindItem(invenX, invenY);
                    if (inventoryItem is not null && inventoryItem.Charm != null)
                    {
                        //최대 레벨 체크
                        if (inventoryItem.Charm.maxLevel > 0)
                        {
                            if (int.TryParse(DungeonManager.Instance.GetGlobalItemStatValue(inventoryItem.InstanceID, "Enchant"), out int charmLevel)
                                && charmLevel >= inventoryItem.Charm.maxLevel)
                            {
                                Debug.LogError("AddItem 실패 : 아이템의 레벨을 더 이상 올릴 수 없음");
                                return;
                            }
                        }
                        else
                        {
                            Debug.LogError("AddItem 실패 : 아이템의 레벨을 더 이상 올릴 수 없음");
                            return;
                        }
                    }
                }
            }
        }

        inventory.AddItem(new ItemMetadata(itemInstanceID, itemEntityID, itemQuantity), oneXOneYIndex: 0, mustSuccessAdd: true);
        // Clearing hasInstance makes any further LocalAcquire on this object return early.
        NetworkServer.Destroy(gameObject);
        hasInstance = false;
    }
    void HandleEntityChanged(int oldValue, int newValue)
    {
        ItemEntity itemEntity = ItemDatabase.FindItemById(newValue);
        iconRenderer.sprite = itemEntity.IconInWorld;
    }
}
