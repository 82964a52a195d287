/*
 * Minimap prop base whose subclasses supply a spawn point's id and position.
 */
using UnityEngine;

public abstract class AreaSpawnPointProp : AreaProp
{
    public abstract string SpawnPointId { get; }
    public abstract Vector3 SpawnPoint { get; }
}
