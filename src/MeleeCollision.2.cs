using HeathenEngineering.SteamworksIntegration;
using Mirror;
using UnityEngine;

/// <summary>
/// Base for melee hit areas; subclasses fill the given buffer and return how many colliders were
/// found.
/// </summary>
public abstract class MeleeCollision : ProjectileBase
{
    public int DetectedLayerMask = int.MinValue;

    protected abstract int CheckCollision(Collider2D[] hits);
    public virtual Vector2 GetSize(float degree)
    {
        return Vector2.zero;
    }

}
