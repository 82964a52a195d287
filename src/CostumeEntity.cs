using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A costume a player starts a run in: its stats, starting weapon and items, and how it is unlocked.
/// Skins refer to it by <see cref="id"/>.
/// </summary>
[CreateAssetMenu(fileName = "New Costume", menuName = "Costume/Costume")]
public class CostumeEntity : ScriptableObject
{
    public string id = "";
    public ECostumeUnlockType costumeType = ECostumeUnlockType.Default;
    /// <summary>Order within the same unlock type in the costume list.</summary>
    public int order = 0;

    [Header("Text")]
    public LocalizedString aName = new LocalizedString("Costume_0000_Name");
    public LocalizedString aFlavorText = new LocalizedString("Costume_0000_FlavorText");
    public Sprite icon;

    [Header("Start")]
    /// <summary>Status strings applied to the player while wearing it.</summary>
    public string[] stats = new string[0];
    public WeaponEntity defaultWeapon;
    public bool onlyCanUseDefaultWeapon = false;
    public List<ItemEntity> startingItems = new List<ItemEntity>();

    [Header("Clear")]
    /// <summary>Items unlocked for good once a run is cleared in this costume.</summary>
    public List<ItemEntity> clearUnlocks = new List<ItemEntity>();
}
