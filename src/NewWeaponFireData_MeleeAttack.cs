/*
 * Spawns one pooled MeleeCollision at motionFrom with the scaled damage, the owner's hostile
 * layers and the range bonus. It then copies the swing settings and any Chaos color onto it.
 * GetProjectileSize reads the size from the prefab's own MeleeCollision component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Weapon Fire Data", menuName = "Weapon Fire Data (Melee)")]
public class NewWeaponFireData_MeleeAttack : NewWeaponFireData
{
    [Header("Projectile Resource")]
    public GameObject projectilePrefab;
    /// <summary>
    /// Passed as the last spawn argument, where the bullet types always pass true.
    /// </summary>
    public bool showSwingFxOnMeleeCollision = true;

    protected override void InstantiateProjectile(EDamageFromType damageFromType, float damage, string damageId,
        bool canBeTransparentOnMultiplayer, UnitAvatar owner, Vector2 motionFrom, Vector2 motionTo,
        float height, List<CombatBehaviour> sharedTarget, Action<CombatBehaviour, DamageInstance, ProjectileBase> onAttack,
        float rangeBonus, EDamageElementalType elementalType, Action<int, ProjectileBase> onCreateAttack, float swingMultiplier, float finalDamageMultiplier) 
    {
        // Damage is damage times damageMultiplier times the MP multiplier, as in the bullet types.
        float calculatedDamage = damage * damageMultiplier * finalDamageMultiplier;

        // Unlike the bullets, the spawn position gets no z offset; height is passed separately.
        MeleeCollision meleeCollision = MeleeCollision.Pool.Spawn(projectilePrefab,
            (Vector3) motionFrom,
            canBeTransparentOnMultiplayer,
            damageFromType,
            damageId,
            calculatedDamage, staggeringLevel, externalForcePower,

            owner,

            owner.GetHostileFactionLayers(damageFromType),
            height,

            motionFrom, motionTo, sharedTarget,

            onAttack,
            rangeBonus,
            elementalType,
            showSwingFxOnMeleeCollision);

        
        meleeCollision.swingMultiplier = swingMultiplier;
        meleeCollision.swingId = swingID;

        if (elementalType == EDamageElementalType.Chaos)
        {
            meleeCollision.useChaosDamageColor = true;
            meleeCollision.chaosDamageColor = chaosDamageColor;
        }

        onCreateAttack?.Invoke(0, meleeCollision);
    }

    public override Vector2 GetProjectileSize(float angle)
    {
        // Reads the component straight from the prefab asset, so nothing is instantiated; without
        // a MeleeCollision the base returns Vector2.zero.
        MeleeCollision meleeCollision = projectilePrefab.GetComponent<MeleeCollision>();
              
        if (meleeCollision)
        {
            return meleeCollision.GetSize(angle);
        }

        return base.GetProjectileSize(angle);
    }
}
