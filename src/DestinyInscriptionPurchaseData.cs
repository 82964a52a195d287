/*
 * Serializable record of an id and how many times it was purchased.
 */
using UnityEngine;

[System.Serializable]
public struct DestinyInscriptionPurchaseData
{
    public int id;
    public int purchasedCount;
}
