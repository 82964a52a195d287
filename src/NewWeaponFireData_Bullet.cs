/*
 * Spawns one pooled bullet from motionFrom, raised by height on z, toward motionTo, using the
 * owner's hostile faction layers. It then copies the swing settings and any Chaos color onto the
 * bullet.
 */
using Mirror;
using UnityEngine;

[CreateAssetMenu(fileName = "New Weapon Fire Data", menuName = "Weapon Fire Data (Bullet)")]
public class NewWeaponFireData_Bullet : NewWeaponFireData
{
    [Header("Projectile Resource")]
    public GameObject bulletPrefab;

    protected override void InstantiateProjectile(EDamageFromType damageFromType, float damage, string damageId,
        bool canBeTransparentOnMultiplayer, UnitAvatar owner, Vector2 motionFrom, Vector2 motionTo, 
        float height, System.Collections.Generic.List<CombatBehaviour> sharedTarget, 
        System.Action<CombatBehaviour, DamageInstance, ProjectileBase> onAttack, float rangeBonus, 
        EDamageElementalType elementalType, 
        System.Action<int, ProjectileBase> onCreateAttack, float swingMultiplier, float finalDamageMultiplier) 
    {
        // Damage 20 with damageMultiplier 1.5 and an MP multiplier of 1.6 gives 48.
        float finalDamage = damage * damageMultiplier * finalDamageMultiplier;

        // owner is dereferenced for its hostile layers, so it must be non-null here.
        Bullet bullet = Bullet.Pool.Spawn(bulletPrefab, 
            
            (Vector3) motionFrom + new Vector3(0, 0, height), 
            canBeTransparentOnMultiplayer, 
            damageFromType, 
            damageId, 
            finalDamage, staggeringLevel, externalForcePower, 
            
            owner, 
            
            owner.GetHostileFactionLayers(damageFromType),
            height, 
            
            motionFrom, motionTo, sharedTarget, 
            
            onAttack, 
            rangeBonus, 
            elementalType,
            true);

        bullet.swingMultiplier = swingMultiplier;
        bullet.swingId = swingID;

        if (elementalType == EDamageElementalType.Chaos)
        {
            bullet.useChaosDamageColor = true;
            bullet.chaosDamageColor = chaosDamageColor;
        }
        
        // The single bullet is always reported as index 0.
        onCreateAttack?.Invoke(0, bullet);
    }

    public override void DrawGizmos(Vector3 position)
    {
        // Marks the spawn point with a sphere of radius 0.2.
        Gizmos.DrawWireSphere(position, 0.2f);
    }
}
