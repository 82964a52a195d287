using HeathenEngineering.SteamworksIntegration;
using Mirror;
using UnityEngine;

/// <summary>
/// Base for melee hit areas; subclasses fill the given buffer and return how many colliders were
/// found.
/// </summary>
public abstract partial class MeleeCollision : ProjectileBase
{
    public int DetectedLayerMask = int.MinValue;
}
