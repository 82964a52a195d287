/*
 * Delays destruction: a request only marks the bullet destroyed, and the server's Update runs the
 * base destroy with the stored force flag once destroyTimerAfterLostCollision, 2 seconds by
 * default, elapses.
 */
using UnityEngine;
using Cysharp.Threading.Tasks;
public class BulletDestroyModule_PhysicalProjectile : BulletDestroyModule
{
    public Timer destroyTimerAfterLostCollision = new Timer(2f);

    private void Update()
    {
        if (!Bullet.isServer)
            return;

        if (IsDestroyed)
        {
            if (destroyTimerAfterLostCollision.Update(Time.deltaTime))
            {
                base.OnDestroyRequestReceived(forceDestroy);
            }
        }
    }

    bool forceDestroy;
    public override void OnDestroyRequestReceived(bool forceDestroy)
    {
        this.forceDestroy = forceDestroy;
        IsDestroyed = true;
    }
}
