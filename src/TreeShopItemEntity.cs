using UnityEngine;

/// <summary>
/// A node of the destiny tree shop, bought with sapphires up to <see cref="maxQuantity"/> times at
/// <see cref="priceByQuantity"/>; buying unlocks <see cref="nextConnections"/>. The purchase count is
/// saved as "TreeShopItem_{id}_PurchasedCount".
/// </summary>
[CreateAssetMenu(fileName = "New TreeShopItem", menuName = "TreeShop/Item")]
public class TreeShopItemEntity : ScriptableObject
{
    public enum EGroup
    {
        Default = 0,
        Starting,
        Hidden,
        Boss,
        Auto,
    }

    public enum EBehaviour
    {
        Status = 0,
        PassivePoint,
        DestinyChange,
        DestinyQuest,
        UnlockItem,
    }

    public int id = -1;
    public bool isEnabled = true;
    public EGroup group = EGroup.Default;
    public EBehaviour behaviour = EBehaviour.Status;

    [Header("Text")]
    public LocalizedString aName = new LocalizedString("TreeShopItem_0000_Name");
    public LocalizedString aDescription = new LocalizedString("TreeShopItem_0000_Description");
    public LocalizedString anUnlockDescription = new LocalizedString("TreeShopItem_0000_UnlockDescription");
    public Sprite icon;

    [Header("Purchase")]
    public int maxQuantity = 1;
    public int[] priceByQuantity = new int[] { 1 };
    public TreeShopItemEntity[] nextConnections = new TreeShopItemEntity[0];
    /// <summary>The save flag that reveals a Hidden node.</summary>
    public string hiddenKey = "";
    /// <summary>The node can be bought only while this destiny switch has the target value.</summary>
    public string relatedDestinySwitch = "";
    public bool relatedDestinySwitchTargetValue = true;
    public LocalizedString relatedDestinySwitchText = new LocalizedString("");
    /// <summary>An Auto node counts as bought when this destiny switch is on (or when it is empty).</summary>
    public string autoSwitchName = "";

    [Header("Effect")]
    /// <summary>"STATUS/value" per purchase: the first purchasedCount entries apply.</summary>
    public string[] statusByLevel = new string[0];
    public bool showStatus = true;
    /// <summary>The item entity ids an UnlockItem node unlocks.</summary>
    public int[] items = new int[0];

    [Header("Tutorial")]
    public bool hasTutorial = false;
    public LocalizedString tutorialTitle = new LocalizedString("");
    public RectTransform[] tutorialImagePrefab = new RectTransform[0];
    public RectTransform[] tutorialTextPrefab = new RectTransform[0];
}
