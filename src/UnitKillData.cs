/*
 * Serializable record of a kill's faction name and damage source type.
 */
using UnityEngine;

[System.Serializable]
public struct UnitKillData
{
    public string factionName;
    public EDamageFromType fromType;
}
