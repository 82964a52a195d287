using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One kind of item (potion, charm, stone tablet, ...). The instances in inventories refer to it by <see cref="id"/>.
/// </summary>
[CreateAssetMenu(fileName = "New Item", menuName = "Item/Item")]
public class ItemEntity : ScriptableObject, ITooltip, IItemEntity
{
    public int id = -1;

    [Header("Text")]
    public LocalizedString aName = new LocalizedString("Item_0000_Name");
    public LocalizedString aFlavorText = new LocalizedString("Item_0000_FlavorText");

    [Header("Type")]
    public EItemType type = EItemType.Misc;
    public EItemRarity rarity = EItemRarity.Common;
    public EItemActiveType activeType = EItemActiveType.Default;
    /// <summary>
    /// The categories (set ids) the item belongs to; a dual item has two.
    /// </summary>
    public List<string> categories = new List<string>();
    public bool isDual = false;

    [Header("Graphics")]
    public Sprite icon;
    public Sprite iconInWorld;

    [Header("Behaviour")]
    /// <summary>
    /// The prefab spawned for the item in an inventory (a Charm_Basic, a StoneTablet, a PotionEffect, ...).
    /// </summary>
    public GameObject resourcePrefab;
    public int price = 10;
    public int identifyCost = 10;
    public bool cannotBeReward = false;
    public bool cannotThrow = false;
    public bool showMaxQuantity = false;

    public Sprite Icon => icon;
    /// <summary>
    /// The sprite of the item lying on the ground; the inventory icon when none is set.
    /// </summary>
    public Sprite IconInWorld => iconInWorld ? iconInWorld : icon;

    public string Name => aName.ToString();
    public string Context => aFlavorText.ToString();
    public int IEntityID => id;
}
