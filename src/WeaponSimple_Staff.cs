/*
 * Server-side automatic fire with a magazine and reload. Holding attack sets isFiring and lowers
 * move speed by 0.4. On each fire-interval tick, Update spends one round, creates a swing and
 * sends an unreliable RPC for the visual effect. The isFiring checks keep the -0.4 and +0.4 speed
 * changes paired across button up and cancel.
 */
using Mirror;
using UnityEngine;

public class WeaponSimple_Staff : WeaponSimple
{
    [Header("Ammo & Reload")]
    public int ammoCount = 24;
    public int remainingAmmo = 24;
    public Timer reloadTimer = new Timer(2f);
    public Timer fireIntervalTimer = new Timer(0.08f);
    [Header("Fire Fx")]
    public GameObject basicAttackFx;

    // control internal
    bool isReloading;
    bool isFiring;

    void Update()
    {
        if (isServer)
        {
            if (isReloading)
            {
                // While reloading, the fire timer does not advance. The magazine refills when
                // reloadTimer.Update reports completion.
                if (reloadTimer.Update(Time.deltaTime))
                {
                    remainingAmmo = ammoCount;
                    isReloading = false;
                }
            }
            else
            {
                // Short-circuiting means the fire timer only ticks while firing.
                if (isFiring && fireIntervalTimer.Update(Time.deltaTime))
                {
                    if (remainingAmmo > 0)
                    {
                        remainingAmmo--;
                        Networkowner.SetAttackDirection(Networkowner.aimedPositionClientside);
                        Networkowner.CreateBasicAttackSwing(0);
                        RpcCreateBasicAttackFx(Networkowner.shoulder.swingPoint.position, Networkowner.attackDirection);
                    }
                    else
                    {
                        // Reload starts on the first tick after ammo runs out, so that tick fires
                        // nothing.
                        isReloading = true;
                    }
                }
            }
        }
    }

    public override void CancelWeaponAction()
    {
        base.CancelWeaponAction();

        if (isFiring)
        {
            
            isFiring = false;
            Networkowner.unitAvatar.NetworkmoveSpeedMultiplier += 0.4f;
        }
    }

    public override void AttackButtonDown(int dashAttack)
    {
        base.AttackButtonDown(dashAttack);
        if (!isFiring)
        {
            isFiring = true;
            Networkowner.unitAvatar.NetworkmoveSpeedMultiplier -= 0.4f;
        }
    }

    public override void AttackButtonUp()
    {
        base.AttackButtonUp();
        if (isFiring)
        {
            isFiring = false;
            Networkowner.unitAvatar.NetworkmoveSpeedMultiplier += 0.4f;
        }
    }

    /// <summary>
    /// The RPC only spawns a sprite effect, so a lost packet on the unreliable channel costs only
    /// the visual.
    /// </summary>
    [ClientRpc(channel = Channels.Unreliable)]
    void RpcCreateBasicAttackFx(Vector2 pos, Vector2 attackDirection)
    {
        if (basicAttackFx)
        {
            SpriteFx sFx = SpriteFx.Pool.Spawn(basicAttackFx, pos);
            sFx.SetRotation(new Vector3(0,0, BratavexUtility.GetAngleFromVector(attackDirection)));
        }
    }
    
}
