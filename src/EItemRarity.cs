/*
 * Item rarity tiers with ascending values, Common at 0 to Legend at 3.
 */
using UnityEngine;

public enum EItemRarity
{
    Common = 0,
    Uncommon,
    Rare,
    Legend,
}
