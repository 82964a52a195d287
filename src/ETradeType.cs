/*
 * Trade permissions: buy only at 0, sell only, or both.
 */
using UnityEngine;

public enum ETradeType
{
    BuyOnly = 0,
    SellOnly,
    BuyAndSell,
}
