/*
 * Pairs an integer instance id with a string id.
 */
using UnityEngine;

public struct MiracleMetadata
{
    public int instanceID;
    public string id;
}
