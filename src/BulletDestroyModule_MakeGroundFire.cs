/*
 * On an unforced destroy with a positive radius, asks the owner's flame-ground component for a
 * 3-argument fire patch at the bullet, then always runs the base destroy.
 */
using UnityEngine;

public class BulletDestroyModule_MakeGroundFire : BulletDestroyModule
{
    [Header("Fire Ground")]
    public float explodeRadius = 0.5f;

    public override void OnDestroyRequestReceived(bool forceDestroy)
    {
        if(!forceDestroy)
        {
            if (explodeRadius > 0 && Bullet.NetworkOwner && Bullet.NetworkOwner.NetworkflameGround)
            {
                Bullet.NetworkOwner.NetworkflameGround.CreateFlameGround(transform.position, explodeRadius, 3);
            }
        }

        base.OnDestroyRequestReceived(forceDestroy);
    }
}
