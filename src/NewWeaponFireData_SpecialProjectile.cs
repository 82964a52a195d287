/*
 * Creates a new, non-pooled projectile with GameObject.Instantiate and replicates it with Mirror.
 * The prefab's ProjectileBase is spawned, initialized and given its swing settings before
 * NetworkServer.Spawn. It is then finalized, tagged with the prefab name and reported as index 0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu (fileName = "New Weapon Fire Data", menuName = "Weapon Fire Data (Special Projectile)")]
public class NewWeaponFireData_SpecialProjectile : NewWeaponFireData
{
    [Header("Projectile Resource")]
    public GameObject projectilePrefab;
    public bool showSwingFxOnProjectile = true;

    protected override void InstantiateProjectile(EDamageFromType damageFromType, float damage, string damageId,
        bool canBeTransparentOnMultiplayer, UnitAvatar owner, Vector2 motionFrom, Vector2 motionTo,
        float height, List<CombatBehaviour> sharedTarget, Action<CombatBehaviour, DamageInstance, ProjectileBase> onAttack,
        float rangeBonus, EDamageElementalType elementalType, Action<int, ProjectileBase> onCreateAttack, float swingMultiplier, float finalDamageMultiplier) 
    {
        float calculatedDamage = damage * damageMultiplier * finalDamageMultiplier;

        GameObject projrectileGo = GameObject.Instantiate(projectilePrefab, 
            
            (Vector3) motionFrom, Quaternion.identity);

        // The prefab must carry a ProjectileBase, since the result is used directly.
        ProjectileBase projectile = projrectileGo.GetComponent<ProjectileBase>();
        
        projectile.OnSpawn();

        projectile.Initialize(canBeTransparentOnMultiplayer, damageFromType, damageId,
            calculatedDamage, staggeringLevel, externalForcePower, 

            owner, 
            
            owner.GetHostileFactionLayers(damageFromType), 
                
            height,
            
            motionFrom, motionTo, sharedTarget,

            onAttack,
            rangeBonus,
            elementalType);

        // showSwingFx is assigned directly here, while the pooled types pass it to Spawn.
        projectile.showSwingFx = showSwingFxOnProjectile;
        projectile.swingMultiplier = swingMultiplier;
        projectile.swingId = swingID;

        if (elementalType == EDamageElementalType.Chaos)
        {
            projectile.useChaosDamageColor = true;
            projectile.chaosDamageColor = chaosDamageColor;
        }

        // All settings are applied before NetworkServer.Spawn, so the state Mirror sends with the
        // spawn already reflects Initialize; OnSpawnFinalized runs only after the object is
        // networked.
        Mirror.NetworkServer.Spawn(projrectileGo);

        projectile.OnSpawnFinalized();

        projectile.spawnedPrefabName = projectilePrefab.name;

        onCreateAttack?.Invoke(0, projectile);
    }

    public override Vector2 GetProjectileSize(float angle)
    {
        // Same lookup as the melee asset: only a MeleeCollision on the prefab supplies a size,
        // otherwise the result is Vector2.zero.
        MeleeCollision meleeCollision = projectilePrefab.GetComponent<MeleeCollision>();

        if (meleeCollision)
        {
            return meleeCollision.GetSize(angle);
        }

        return base.GetProjectileSize(angle);
    }
}
