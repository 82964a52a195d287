/*
 * Main event kinds a floor can hold; None is 0, Unknown 1, then the specific events.
 */
using UnityEngine;

public enum EFloorMainEventType
{
    None = 0,
    Unknown,
    Money,
    EXP,
    HP,
    Merchant,
    Miracle,
    Charm,
    StoneTablet,
    Enchant,
    RandomEncounter,
    Anvil,
    Dice,
    Sapphire,
    MaxHP,
    InventoryStorage,
}
