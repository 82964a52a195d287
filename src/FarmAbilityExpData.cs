/*
 * Serializable pair of a farm ability id and its exp value.
 */
using Steamworks;
using UnityEngine;

[System.Serializable]
public struct FarmAbilityExpData
{
    public int id;
    public int exp;
}
