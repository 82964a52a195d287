/*
 * Pocket dimension cost kinds: sapphire unlock at 0, or buy.
 */
using UnityEngine;

public enum PocketDimensionCostType
{
    SapphireUnlock = 0,
    SapphireBuy,
}
