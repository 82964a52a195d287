/*
 * Parent layers for pooled UI objects; None is 0.
 */
using UnityEngine;

public enum EUIObjectPoolingParent
{
    None = 0,
    HUD,
    DynamicHUD,
    World, 
    AltWorld,
    GroundWorld,
}
