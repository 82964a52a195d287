/*
 * Adds a public layer-mask field to MeleeCollision, initialised to int.MinValue.
 */
using HeathenEngineering.SteamworksIntegration;
using Mirror;
using UnityEngine;

public abstract partial class MeleeCollision : ProjectileBase
{
    public int DetectedLayerMask = int.MinValue;
}
