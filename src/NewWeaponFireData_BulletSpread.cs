/*
 * Spawns a fan of bullets in a single call, one per betweenAngleDegrees step across spreadAngle,
 * centered on the aim angle. Each bullet aims at a point as far from motionFrom as motionTo is.
 * Bullets start at motionFrom without the z height offset the other bullet types add, and
 * onCreateAttack receives a rising index.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "BulletSpread_XXX", menuName = "Weapon Fire Data (Bullet Spread)")]
public class NewWeaponFireData_BulletSpread : NewWeaponFireData
{
    [Header("Spread Options")]
    public float spreadAngle = 360f;
    public float betweenAngleDegrees = 360f;

    [Header("Projectile Resource")]
    public GameObject bulletPrefab;

    protected override void InstantiateProjectile(EDamageFromType damageFromType, float damage, string damageId, 
        bool canBeTransparentOnMultiplayer, UnitAvatar owner, Vector2 motionFrom, Vector2 motionTo, 
        float height, List<CombatBehaviour> sharedTarget, System.Action<CombatBehaviour, 
        DamageInstance, ProjectileBase> onAttack, float rangeBonus, EDamageElementalType elementalType, 
        System.Action<int, ProjectileBase> onCreateAttack, float swingMultiplier, float finalDamageMultiplier)
    {
        float spreadHafAngle = spreadAngle * 0.5f;

        Vector2 deltaTemp = motionTo - motionFrom;
        float angle = BratavexUtility.GetAngle(motionTo, motionFrom);
        float distance = deltaTemp.magnitude;
        int projectileIndex = 0;

        float finalDamage = damage * damageMultiplier * finalDamageMultiplier;

        // Offsets run from -half up to, but not including, +half, so a spread of 90 with step 30
        // gives -45, -15 and 15. The step must be positive or the loop never ends, and a spread of
        // zero spawns nothing.
        for (float i = -spreadHafAngle; i < spreadHafAngle; i += betweenAngleDegrees)
        {
            Vector2 dir = BratavexUtility.GetVector2FromAngle(i + angle);

            Bullet bullet = Bullet.Pool.Spawn(bulletPrefab, 
                        (Vector3)motionFrom,
                        canBeTransparentOnMultiplayer,
                        damageFromType, 
                        damageId, 
                        finalDamage, staggeringLevel, externalForcePower, 
                        owner, 
                        owner.GetHostileFactionLayers(damageFromType),
                        height, 
                        motionFrom, motionFrom + dir * distance, 
                        sharedTarget, 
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


            // Indices count up from 0 in spawn order.
            onCreateAttack?.Invoke(projectileIndex++, bullet);
        }
    }

    public override void DrawGizmos(Vector3 position)
    {
        // Draws a full ring of markers one step apart and ignores spreadAngle.
        for (float i = 0f; i < 360; i += betweenAngleDegrees)
        {
            Vector3 dir = BratavexUtility.GetVector3FromAngle(i);
            Gizmos.DrawWireSphere(position + dir, 0.2f);
        }
    }
}
