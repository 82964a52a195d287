/*
 * Fires burstRound bullets one after another, waiting burstIntervalMiliseconds between rounds.
 * InstantiateProjectile starts AAA and returns at once, so later bullets and their onCreateAttack
 * calls arrive after CreateAttack has finished. Every round uses the motionFrom, motionTo and
 * owner captured when the attack fired. With arcShot the rounds fan out around the aim angle;
 * otherwise every round flies toward motionTo.
 */
using System.Collections.Generic;
using UnityEngine;
using Cysharp.Threading.Tasks;

[CreateAssetMenu(fileName = "New Weapon Fire Data", menuName = "Weapon Fire Data (Bullet Burst)")]
public class NewWeaponFireData_BulletBurst : NewWeaponFireData
{
    [Header("Burst")]
    public int burstRound = 2;
    /// <summary>
    /// The wait happens only between rounds, never after the last one.
    /// </summary>
    public int burstIntervalMiliseconds = 200;

    [Header("부채꼴 분사")]
    public bool arcShot;
    /// <summary>
    /// Angle step between consecutive arc rounds, in degrees.
    /// </summary>
    public float arcShotIntervalAngle = 10f;

    [Header("Projectile Resource")]
    public GameObject bulletPrefab;


    protected override void InstantiateProjectile(EDamageFromType damageFromType, float damage, string damageId,
        bool canBeTransparentOnMultiplayer, UnitAvatar owner, Vector2 motionFrom, Vector2 motionTo,
        float height, List<CombatBehaviour> sharedTarget, System.Action<CombatBehaviour, DamageInstance, ProjectileBase> onAttack,
        float rangeBonus, EDamageElementalType elementalType, System.Action<int, ProjectileBase> onCreateAttack, float swingMultiplier, float finalDamageMultiplier)
    {
        // Forget detaches the task, so nothing here awaits it.
        AAA(burstRound, burstIntervalMiliseconds, damageFromType, damage, damageId, canBeTransparentOnMultiplayer,
            owner, motionFrom, motionTo, height, sharedTarget, onAttack, rangeBonus, elementalType, onCreateAttack, swingMultiplier, swingID, finalDamageMultiplier).Forget();
    }

    /// <summary>
    /// The burst count, interval and swingID arrive as parameters that shadow the fields of the
    /// same names.
    /// </summary>
    async UniTask AAA(int burstRound, int burstIntervalMiliseconds, EDamageFromType damageFromType, float damage, string damageId,
        bool canBeTransparentOnMultiplayer, UnitAvatar owner, Vector2 motionFrom, Vector2 motionTo,
        float height, List<CombatBehaviour> sharedTarget, System.Action<CombatBehaviour, DamageInstance, ProjectileBase> onAttack,
        float rangeBonus, EDamageElementalType elementalType, System.Action<int, ProjectileBase> onCreateAttack, float swingMultiplier, string swingID, float finalDamageMultiplier)
    {
        // Damage is computed once for the whole burst.
        float calculatedDamage = damage * damageMultiplier * finalDamageMultiplier;

        if (arcShot)
        {
            // Centers the fan on the aim angle. Aim 90, interval 10 and 3 rounds start at 90 - 10
            // * 2 / 2 = 80, giving 80, 90 and 100; a single round flies along the aim angle.
            float startAngle = BratavexUtility.GetAngle(motionTo, motionFrom) - arcShotIntervalAngle * (burstRound - 1) / 2f;

            for (int i = 0; i < burstRound; i++)
            {
                Vector2 dir = BratavexUtility.GetVector2FromAngle(startAngle);

                // Each arc bullet targets motionFrom plus five times dir, so the distance to
                // motionTo plays no part here.
                Bullet bullet = Bullet.Pool.Spawn(bulletPrefab,

                    (Vector3)motionFrom + new Vector3(0, 0, height),
                    canBeTransparentOnMultiplayer,
                    damageFromType,
                    damageId,
                    calculatedDamage, staggeringLevel, externalForcePower,

                    owner,

                    owner.GetHostileFactionLayers(damageFromType),
                    height,

                    motionFrom, motionFrom + dir * 5f, sharedTarget,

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

                // Every round is reported as index 0.
                onCreateAttack?.Invoke(0, bullet);

                if (i < burstRound - 1)
                {
                    await UniTask.Delay(burstIntervalMiliseconds);
                }

                // The angle advances after the wait, ready for the next round.
                startAngle += arcShotIntervalAngle;
            }
        }
        else
        {
            // Straight bursts use the passed type for source and hostile layers, like the
            // arc branch.
            for (int i = 0; i < burstRound; i++)
            {
                Bullet bullet = Bullet.Pool.Spawn(bulletPrefab,

                    (Vector3)motionFrom + new Vector3(0, 0, height),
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
                    true);

                bullet.swingMultiplier = swingMultiplier;
                bullet.swingId = swingID;

                if (elementalType == EDamageElementalType.Chaos)
                {
                    bullet.useChaosDamageColor = true;
                    bullet.chaosDamageColor = chaosDamageColor;
                }

                onCreateAttack?.Invoke(0, bullet);

                if (i < burstRound - 1)
                {
                    await UniTask.Delay(burstIntervalMiliseconds);
                }
            }
        }
    }

    /// <summary>
    /// Marks the spawn point with a sphere of radius 0.2.
    /// </summary>
    public override void DrawGizmos(Vector3 position)
    {
        Gizmos.DrawWireSphere(position, 0.2f);
    }
}
